/*
 * Drives a multi-channel reader through the static OP710 calls, shows one power panel per channel,
 * and exports test results into an .xls template. Once the window has rendered, the device is
 * opened, the wavelength list is loaded, and a DispatcherTimer starts polling. Each tick reads
 * every enabled channel into power[] and shows it either raw or minus refPower[], depending on
 * mode. Test buttons copy power[] into the A-to-B or B-to-A arrays. The export rereads the
 * template, whose rows say which value goes into which cell, and saves a timestamped copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Docs.Excel;
using Microsoft.Win32;
using System.Windows.Ink;
using System.IO;

namespace OP710_RT
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// NUM_CHANNELS sizes every per-channel array and bounds every channel loop; ALL_CHANNELS
		/// (0) is the sentinel SetWavelength takes to mean every channel; READ_INTERVAL is the
		/// polling period in milliseconds.
		/// </summary>
		const int NUM_CHANNELS   = 24;
		const int ACTIVE_CHANNELS   = 24;
		const int ALL_CHANNELS   = 0;
		const int OPM_ABS        = 0;
		const int OPM_REL        = 1;
		const int READ_INTERVAL  = 300;

		/// <summary>
		/// Template layout: rows are scanned from TEMPLATE_START_ROW until an empty row, and the
		/// other constants are the column indexes holding the entry type, source channel, target
		/// column, target row and comment.
		/// </summary>
		const int TEMPLATE_START_ROW = 4;
		const int TEMPLATE_TYPE = 0;
		const int TEMPLATE_CHANNEL = 1;
		const int TEMPLATE_COL = 2;
		const int TEMPLATE_ROW = 3;
		const int TEMPLATE_COMMENT = 4;


		ExcelWorkbook xlsOutput;
		ExcelWorkbook xlsTemplate;

		/// <summary>
		/// A disabled channel is hidden, is skipped by ReadPower and the test table, and is
		/// exported as an empty cell.
		/// </summary>
		bool[]    channelEnabled                  = new bool[NUM_CHANNELS];
		/// <summary>
		/// Filled with "CH1".."CH24" in winMain_Loaded and matched against the Tag of the clicked
		/// toggle rectangle.
		/// </summary>
		string[]  channelTag                      = new string[NUM_CHANNELS];
		Border[]  displayGroup                    = new Border[NUM_CHANNELS];
		Label[]   dispPower                       = new Label[NUM_CHANNELS];
		Label[]   dispReference                   = new Label[NUM_CHANNELS];
		Label[]   wavelength                      = new Label[NUM_CHANNELS];
		Label[]   unit                            = new Label[NUM_CHANNELS];
		/// <summary>
		/// Reference snapshot subtracted from readings in OPM_REL mode; it starts at zero, so
		/// relative values equal absolute ones until a reference is taken.
		/// </summary>
		double[]  refPower                        = new double[NUM_CHANNELS];

		double[]  power                           = new double[NUM_CHANNELS];
		double[]  lastPower                       = new double[NUM_CHANNELS];
		/// <summary>
		/// Snapshots of power[] taken by btnTest_Click, one array per test direction chosen by the
		/// rbAB/rbBA radios.
		/// </summary>
		double[] powerAB                          = new double[NUM_CHANNELS];
		double[] powerBA                          = new double[NUM_CHANNELS];
		double temperature                        = 0;
		int[]     wIndex                          = new int[NUM_CHANNELS];
		int mode                                  = OPM_ABS;
		/// <summary>
		/// Number of decimals used in every "F" + precision format and in decimal.Round; the radio
		/// handlers set it to 2 or 3.
		/// </summary>
		int precision                             = 2;

		Microsoft.Win32.OpenFileDialog dlgOpenFile = new Microsoft.Win32.OpenFileDialog();
		Microsoft.Win32.SaveFileDialog dlgSaveFile = new Microsoft.Win32.SaveFileDialog();
		MeasurementsWindow measurements = new MeasurementsWindow();

		/// <summary>
		/// Polling timer; handlers that talk to the device stop it first and start it again
		/// afterwards.
		/// </summary>
		DispatcherTimer tmrReadPower = new DispatcherTimer();

		public MainWindow()
		{
			// The workbook licence is set in the constructor, before winMain_Loaded creates any
			// ExcelWorkbook.
			ExcelWorkbook.SetLicenseCode("YOUR-LICENSE-CODE");
			InitializeComponent();
		}

		///////////////////////////////////
		//
		//    Channel displays
		//
		///////////////////////////////////
		private void chToggle_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Searches for the channel whose tag equals the rectangle's Tag and flips its
			// visibility and enabled flag together (Tag "CH5" toggles index 4).
			Rectangle tgl = sender  as Rectangle;
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				if (channelTag[i] == tgl.Tag.ToString())
				{
					if (channelEnabled[i])
					{
						displayGroup[i].Visibility = Visibility.Hidden;
						channelEnabled[i] = false;
					}
					else
					{
						displayGroup[i].Visibility = Visibility.Visible;
						channelEnabled[i] = true;
					}
					
					break;
				}
			}
			
			
		}

		/// <summary>
		/// Copies the named XAML controls into the per-channel arrays so that later code can
		/// address channel i by index; array slot i holds the controls named CH(i+1).
		/// </summary>
		private void winMain_Loaded(object sender, RoutedEventArgs e)
		{
			xlsOutput = new ExcelWorkbook();
			xlsTemplate = new ExcelWorkbook();

			displayGroup[0] = gbDisplayCH1;
			displayGroup[1] = gbDisplayCH2;
			displayGroup[2] = gbDisplayCH3;
			displayGroup[3] = gbDisplayCH4;
			displayGroup[4] = gbDisplayCH5;
			displayGroup[5] = gbDisplayCH6;
			displayGroup[6] = gbDisplayCH7;
			displayGroup[7] = gbDisplayCH8;
			displayGroup[8] = gbDisplayCH9;
			displayGroup[9] = gbDisplayCH10;
			displayGroup[10] = gbDisplayCH11;
			displayGroup[11] = gbDisplayCH12;
			displayGroup[12] = gbDisplayCH13;
			displayGroup[13] = gbDisplayCH14;
			displayGroup[14] = gbDisplayCH15;
			displayGroup[15] = gbDisplayCH16;
			displayGroup[16] = gbDisplayCH17;
			displayGroup[17] = gbDisplayCH18;
			displayGroup[18] = gbDisplayCH19;
			displayGroup[19] = gbDisplayCH20;
			displayGroup[20] = gbDisplayCH21;
			displayGroup[21] = gbDisplayCH22;
			displayGroup[22] = gbDisplayCH23;
			displayGroup[23] = gbDisplayCH24;

			// Panels stay hidden until winMain_ContentRendered has finished setting up the device.
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				displayGroup[i].Visibility = Visibility.Hidden;
			}

			dispPower[0] = lblPowerCH1;
			dispPower[1] = lblPowerCH2;
			dispPower[2] = lblPowerCH3;
			dispPower[3] = lblPowerCH4;
			dispPower[4] = lblPowerCH5;
			dispPower[5] = lblPowerCH6;
			dispPower[6] = lblPowerCH7;
			dispPower[7] = lblPowerCH8;
			dispPower[8] = lblPowerCH9;
			dispPower[9] = lblPowerCH10;
			dispPower[10] = lblPowerCH11;
			dispPower[11] = lblPowerCH12;
			dispPower[12] = lblPowerCH13;
			dispPower[13] = lblPowerCH14;
			dispPower[14] = lblPowerCH15;
			dispPower[15] = lblPowerCH16;
			dispPower[16] = lblPowerCH17;
			dispPower[17] = lblPowerCH18;
			dispPower[18] = lblPowerCH19;
			dispPower[19] = lblPowerCH20;
			dispPower[20] = lblPowerCH21;
			dispPower[21] = lblPowerCH22;
			dispPower[22] = lblPowerCH23;
			dispPower[23] = lblPowerCH24;

			dispReference[0] = lblRefPowerCH1;
			dispReference[1] = lblRefPowerCH2;
			dispReference[2] = lblRefPowerCH3;
			dispReference[3] = lblRefPowerCH4;
			dispReference[4] = lblRefPowerCH5;
			dispReference[5] = lblRefPowerCH6;
			dispReference[6] = lblRefPowerCH7;
			dispReference[7] = lblRefPowerCH8;
			dispReference[8] = lblRefPowerCH9;
			dispReference[9] = lblRefPowerCH10;
			dispReference[10] = lblRefPowerCH11;
			dispReference[11] = lblRefPowerCH12;
			dispReference[12] = lblRefPowerCH13;
			dispReference[13] = lblRefPowerCH14;
			dispReference[14] = lblRefPowerCH15;
			dispReference[15] = lblRefPowerCH16;
			dispReference[16] = lblRefPowerCH17;
			dispReference[17] = lblRefPowerCH18;
			dispReference[18] = lblRefPowerCH19;
			dispReference[19] = lblRefPowerCH20;
			dispReference[20] = lblRefPowerCH21;
			dispReference[21] = lblRefPowerCH22;
			dispReference[22] = lblRefPowerCH23;
			dispReference[23] = lblRefPowerCH24;

			wavelength[0] = lblWavelengthCH1;
			wavelength[1] = lblWavelengthCH2;
			wavelength[2] = lblWavelengthCH3;
			wavelength[3] = lblWavelengthCH4;
			wavelength[4] = lblWavelengthCH5;
			wavelength[5] = lblWavelengthCH6;
			wavelength[6] = lblWavelengthCH7;
			wavelength[7] = lblWavelengthCH8;
			wavelength[8] = lblWavelengthCH9;
			wavelength[9] = lblWavelengthCH10;
			wavelength[10] = lblWavelengthCH11;
			wavelength[11] = lblWavelengthCH12;
			wavelength[12] = lblWavelengthCH13;
			wavelength[13] = lblWavelengthCH14;
			wavelength[14] = lblWavelengthCH15;
			wavelength[15] = lblWavelengthCH16;
			wavelength[16] = lblWavelengthCH17;
			wavelength[17] = lblWavelengthCH18;
			wavelength[18] = lblWavelengthCH19;
			wavelength[19] = lblWavelengthCH20;
			wavelength[20] = lblWavelengthCH21;
			wavelength[21] = lblWavelengthCH22;
			wavelength[22] = lblWavelengthCH23;
			wavelength[23] = lblWavelengthCH24;

			unit[0] = lblUnitCH1;
			unit[1] = lblUnitCH2;
			unit[2] = lblUnitCH3;
			unit[3] = lblUnitCH4;
			unit[4] = lblUnitCH5;
			unit[5] = lblUnitCH6;
			unit[6] = lblUnitCH7;
			unit[7] = lblUnitCH8;
			unit[8] = lblUnitCH9;
			unit[9] = lblUnitCH10;
			unit[10] = lblUnitCH11;
			unit[11] = lblUnitCH12;
			unit[12] = lblUnitCH13;
			unit[13] = lblUnitCH14;
			unit[14] = lblUnitCH15;
			unit[15] = lblUnitCH16;
			unit[16] = lblUnitCH17;
			unit[17] = lblUnitCH18;
			unit[18] = lblUnitCH19;
			unit[19] = lblUnitCH20;
			unit[20] = lblUnitCH21;
			unit[21] = lblUnitCH22;
			unit[22] = lblUnitCH23;
			unit[23] = lblUnitCH24;

			dlgOpenFile.DefaultExt = ".xls";
			dlgOpenFile.Filter = "Excel Files (.xls) | *.xls";

			dlgSaveFile.DefaultExt = ".xls";
			dlgSaveFile.Filter = "Excel Files (.xls) | *.xls";

			// These tags must match the toggle rectangles' Tag values for chToggle_MouseDown to
			// find a channel.
			for (int i = 0; i < NUM_CHANNELS; i++)
				channelTag[i] = "CH" + (i+1).ToString();

			for (int i = 0; i < NUM_CHANNELS; i++)
				channelEnabled[i] = true;

			for (int i = 0; i < NUM_CHANNELS; i++)
				wIndex[i] = 2;

			// Matches the initial OPM_ABS mode; btnModeToggle_Click and btnReferenceAll_Click swap
			// this text later.
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				dispReference[i].Content = "Absolute Power";
			}
		}

		/// <summary>
		/// The timer is stopped while the reads run and started again at the end, so ticks never
		/// overlap and the gap between reads is the read time plus READ_INTERVAL.
		/// </summary>
		private void tmrReadPower_Tick(object sender, EventArgs e)
		{
			tmrReadPower.Stop();
			ReadPower();

			OP710.GetTemperature(ref temperature, 1);
			lblTemperature.Content = "Temp: " + temperature.ToString("F1") + " C";

			tmrReadPower.Start();
		}

		///////////////////////////////////////////////
		//
		//     Power Display
		//
		///////////////////////////////////////////////
		private void ReadPower()
		{
			double p = 0;
			OP710.GetChannelBuffer();
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				if (channelEnabled[i])
				{
					OP710.ReadChannelBuffer(i + 1, ref p);
					power[i] = p;

					if (mode == OPM_ABS)
					{
						dispPower[i].Content = power[i].ToString("F" + precision);
					}
					else if (mode == OPM_REL)
					{
						dispPower[i].Content = (power[i] - refPower[i]).ToString("F" + precision);
					}
				}
			}
		}

		///////////////////////////////////////////////
		//
		//     Set Wavelength
		//
		///////////////////////////////////////////////
		private void SetWavelength(int channel, int wave)
		{
			tmrReadPower.Stop();

			if (channel == ALL_CHANNELS)
			{
				for (int i = 0; i < NUM_CHANNELS; i++)
				{
					OP710.SetActiveChannel(i + 1);
					OP710.SetWavelength(wave);
					wavelength[i].Content = wave.ToString() + " nm";
				}
			}
			else
			{
				if (channel > 0 && channel <= NUM_CHANNELS)
				{
					OP710.SetActiveChannel(channel);
					OP710.SetWavelength(wave);
				}
			}
			tmrReadPower.Start();
		}

		//////////////////////////////////////////
		//
		//      Button Events
		//
		//////////////////////////////////////////
		private void btnReadPower_Click(object sender, RoutedEventArgs e)
		{
			// A single read outside the timer; it uses the same mode and precision as the polling
			// path.
			ReadPower();
		}

		private void btnSetWavelength_Click(object sender, RoutedEventArgs e)
		{
			int wave;
			// Non-numeric combo text shows a message and leaves the device untouched.
			if (Int32.TryParse(comboWavelength.Text, out wave))
				SetWavelength(ALL_CHANNELS, wave);
			else
				MessageBox.Show("Value: " + comboWavelength.Text + " is not a valid Wavelength.");
		}

		private void btnRemoteON_Click(object sender, RoutedEventArgs e)
		{
			// Polling stops while remote mode changes and resumes only when another handler starts
			// the timer, for example btnStart_Click.
			tmrReadPower.Stop();
			OP710.RemoteMode(1);
		}

		private void btnRemoteOFF_Click(object sender, RoutedEventArgs e)
		{
			tmrReadPower.Stop();
			OP710.RemoteMode(0);
		}

		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			tmrReadPower.Start();
		}

		private void ReferenceCH(int channel)
		{
		}

		/// <summary>
		/// Takes the current reading of all channels as the reference, disabled ones included, and
		/// switches to relative mode. The reference label always uses three decimals, regardless of
		/// precision.
		/// </summary>
		private void btnReferenceAll_Click(object sender, RoutedEventArgs e)
		{
			tmrReadPower.Stop();
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				refPower[i] = power[i];
				dispReference[i].Content = "Ref: " + refPower[i].ToString("F3") + " dBm";
				unit[i].Content = "dB";
			}
			mode = OPM_REL;
			tmrReadPower.Start();
		}

		/// <summary>
		/// Only the labels and mode change here; refPower is kept, so switching back to relative
		/// reuses the last reference.
		/// </summary>
		private void btnModeToggle_Click(object sender, RoutedEventArgs e)
		{
			tmrReadPower.Stop();
			if (mode == OPM_ABS)
			{
				mode = OPM_REL;
				for (int i = 0; i < NUM_CHANNELS; i++)
				{
					dispReference[i].Content = "Ref: " + refPower[i].ToString("F3") + " dBm";
					unit[i].Content = "dB"; 
				}
			}
			else if (mode == OPM_REL)
			{
				mode = OPM_ABS;
				for (int i = 0; i < NUM_CHANNELS; i++)
				{
					dispReference[i].Content = "Absolute Power";
					unit[i].Content = "dBm";
				}
			}

			tmrReadPower.Start();

		}

		/// <summary>
		/// A double-click on a channel panel re-references only that channel, and only while in
		/// relative mode; panels are matched by control Name.
		/// </summary>
		private void gbDisplay_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border gb = sender as Border;
			if (e.ClickCount == 2)
			{

				for (int i = 0; i < NUM_CHANNELS; i++)
				{
					if (displayGroup[i].Name == gb.Name)
					{
						if (mode == OPM_REL)
						{
							refPower[i] = power[i];
							dispReference[i].Content = "Ref: " + refPower[i].ToString("F3") + " dBm";
						}
					}
				}
			}
		}

		////////////////////////////////////////////////////
		//
		//      Open and Read Template
		//
		///////////////////////////////////////////////////
		private void btnOpenTemplate_Click(object sender, RoutedEventArgs e)
		{
			if (dlgOpenFile.ShowDialog() != true)
				return;
			edTemplateFile.Text = dlgOpenFile.FileName;

			xlsTemplate = ExcelWorkbook.ReadXLS(edTemplateFile.Text);

			int row = TEMPLATE_START_ROW;
			int ch;
			while (!xlsTemplate.Worksheets[1].Rows[row].IsEmpty)
			{
				//check for int;
				string text = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_CHANNEL].Value.ToString();
				if (Int32.TryParse(text, out ch))
				{
					string type;
					type = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_TYPE].Value.ToString();
					if (type == "AB")
					{
					}
					else if (type == "BA")
					{ 
					}
					else if (type == "W")
						{ }
					else if (type == "F1")
					{
						// Convert.ToString gives "" for a null cell, so an empty comment falls
						// back to the default caption.
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField1.Content = type;
						}
						else
						{
							lblUserField1.Content = "User Field 1";
						}
					}
					else if (type == "F2")
					{
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField2.Content = type;
						}
						else
						{
							lblUserField2.Content = "User Field 2";
						}
					}
					else if (type == "F3")
					{
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField3.Content = type;
						}
						else
						{
							lblUserField3.Content = "User Field 3";
						}
					}
					else if (type == "F4")
					{
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField4.Content = type;
						}
						else
						{
							lblUserField4.Content = "User Field 4";
						}
					}
					else if (type == "F5")
					{
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField5.Content = type;
						}
						else
						{
							lblUserField5.Content = "User Field 5";
						}
					}
					else if (type == "F6")
					{
						type = Convert.ToString(xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COMMENT].Value);
						if (type != "")
						{
							lblUserField6.Content = type;
						}
						else
						{
							lblUserField6.Content = "User Field 6";
						}
					}
					else
					{
						MessageBox.Show("Value: " + type + " is not a valid Type.");
						break;
					}
				}
				else
				{
					MessageBox.Show("Value: " + text + " is not a valid Channel.");
					break;
				}
				row += 1;
			}

		}

		//////////////////////////////////////////
		//
		//     Get Power from buffers
		//
		//////////////////////////////////////////
		private void btnTest_Click(object sender, RoutedEventArgs e)
		{

			// Copies the latest reading of every channel into the direction chosen by the radios;
			// nothing is copied when neither radio is checked.
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				if (rbAB.IsChecked == true)
					powerAB[i] = power[i];
				else if (rbBA.IsChecked == true)
					powerBA[i] = power[i];
			}

			UpdateTestTable();
			
		}

		//////////////////////////////////////////
		//
		//      Write Test Results to file
		//
		//////////////////////////////////////////

		private void btnWriteXLS_Click(object sender, RoutedEventArgs e)
		{
			tmrReadPower.Stop();
			xlsTemplate = ExcelWorkbook.ReadXLS(edTemplateFile.Text);
			xlsOutput = xlsTemplate;
			int row = TEMPLATE_START_ROW;
			int col;
			int ch;
			int r;
			while (!xlsTemplate.Worksheets[1].Rows[row].IsEmpty)
			{
				//check for int;
				string text = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_CHANNEL].Value.ToString();
				if (Int32.TryParse(text, out ch))
				{
					string type;
					text = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_COL].Value.ToString();
					if (Int32.TryParse(text, out col))
					{
						text = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_ROW].Value.ToString();
						if (Int32.TryParse(text, out r))
						{
							type = xlsTemplate.Worksheets[1].Cells[row, TEMPLATE_TYPE].Value.ToString();
							if (type == "AB")
							{
								if (( ch > 0)&&(ch <= NUM_CHANNELS))
								{
									if (channelEnabled[ch - 1])
									{
										if (mode == OPM_ABS)
										{
											// The template gives 1-based positions and both are
											// reduced by one; a template row of 5 and column of 3
											// writes Cells[4, 2].
											xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = (powerAB[ch - 1]).ToString("F" + precision);
										}
										else if (mode == OPM_REL)
										{
											xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = (powerAB[ch - 1] - refPower[ch - 1]).ToString("F" + precision); ;
										}
									}
									else
									{
										// A disabled channel still clears its target cell, so no
										// template content remains there.
										xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = "";
									}
								}
								else
								{
									// AB and BA entries must name a channel from 1 to
									// NUM_CHANNELS; any other number stops the export at this row.
									MessageBox.Show("Channel: " + ch.ToString() + " is out of range (1-24)");
									break;
								}
							}
							else if (type == "BA")
							{
								if ((ch > 0) && (ch <= NUM_CHANNELS))
								{
									if (channelEnabled[ch - 1])
									{
										if (mode == OPM_ABS)
										{
											xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = (powerBA[ch - 1]).ToString("F" + precision);
										}
										else if (mode == OPM_REL)
										{
											xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = (powerBA[ch - 1] - refPower[ch - 1]).ToString("F" + precision); ;
										}
									}
									else
									{
										xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = "";
									}
								}
								else
								{
									MessageBox.Show("Channel: " + ch.ToString() + " is out of range (1-24)");
									break;
								}
							}
							else if (type == "W")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = comboWavelength.Text;
							}

							else if (type == "F1")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser1.Text;
							}
							else if (type == "F2")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser2.Text;
							}
							else if (type == "F3")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser3.Text;
							}
							else if (type == "F4")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser4.Text;
							}
							else if (type == "F5")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser5.Text;
							}
							else if (type == "F6")
							{
								xlsOutput.Worksheets[0].Cells[r - 1, col - 1].Value = edUser6.Text;
							}
							else
							{
								MessageBox.Show("Value: " + type + " is not a valid Type.");
								break;
							}
						}
						else
						{
							MessageBox.Show("Value: " + text + " is not a valid Row.");
							break;
						}
					}
					else
					{
						MessageBox.Show("Value: " + text + " is not a valid Column.");
						break;
					}
				}
				else
				{
					MessageBox.Show("Value: " + text + " is not a valid Channel.");
					break;
				}
				row += 1;
			}

			// The name is the output folder, the test name and a 14-digit timestamp to the second,
			// so two writes within the same second use the same name.
			xlsOutput.WriteXLS(edOutputFile.Text + "/" + edTestName.Text + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
			tmrReadPower.Start();
		}

		/// <summary>
		/// Builds a new row list for the enabled channels, rounding each value with decimal.Round
		/// to precision places after subtracting the reference in OPM_REL. With A-to-B -7.456,
		/// reference -3.2 and precision 2, the row shows -4.26.
		/// </summary>
		private void UpdateTestTable()
		{
			List<MeasurementRow> rows = new List<MeasurementRow>();
			decimal ab;
			decimal ba;
			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				if (channelEnabled[i])
				{
					if (mode == OPM_ABS)
					{
						ab = decimal.Round((decimal)(powerAB[i]), precision);
						ba = decimal.Round((decimal)(powerBA[i]), precision);
						rows.Add(new MeasurementRow()
						{
							ch = i + 1,
							powerAB = ab,
							powerBA = ba
						});
					}
					else if (mode == OPM_REL)
					{
						ab = decimal.Round((decimal)(powerAB[i]-refPower[i]), precision);
						ba = decimal.Round((decimal)(powerBA[i]-refPower[i]), precision);
						rows.Add(new MeasurementRow()
						{
							ch = i + 1,
							powerAB = ab,
							powerBA = ba
						});
					}
				}
			}

			// A new list is assigned each time, so the grid shows a snapshot that changes only
			// when this method runs again.
			measurements.gridPower.ItemsSource = rows;
		}

		private void btnViewTest_Click(object sender, RoutedEventArgs e)
		{
			UpdateTestTable();
			// Refreshes the table first, then shows the window only if it is not already visible.
			if ((measurements.Visibility != Visibility.Visible)) measurements.Show();
		}

		private void winMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The flag is set before Close so that it is already in place when the measurements
			// window handles its own closing.
			measurements.doClose = true;
			measurements.Close();
		}

		private void rbPrecision2_Click(object sender, RoutedEventArgs e)
		{
			if (rbPrecision2.IsChecked == true)
				precision = 2;
		}

		private void rbPrecision3_Click(object sender, RoutedEventArgs e)
		{
			if (rbPrecision3.IsChecked == true)
				precision = 3;
		}

		private void winMain_Initialized(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Device setup runs only after the window is first rendered: the device is opened, remote
		/// mode is switched on, and up to eight wavelengths are queried. Each result is stored at
		/// the index that NextWavelength reports back in cnt.
		/// </summary>
		private void winMain_ContentRendered(object sender, EventArgs e)
		{
			//Setup OP710.
			OP710.OpenDriver(0);
			OP710.RemoteMode(1);

			int wavelength = 0;
			int cnt = 0;
			int max = 8;
			int[] w = new int[8];
			for (int i = 0; i < 8; i++)
			{
				OP710.NextWavelength(ref wavelength, ref cnt, ref max);
				w[cnt] = wavelength;
			}
			comboWavelength.Items.Clear();
			// Only positive entries go into the combo; slots that were never filled stay at zero
			// and are skipped.
			for (int i = 0; i < 8; i++)
				if (w[i] > 0)
					comboWavelength.Items.Add(w[i].ToString());

			//Set default Wavelength
			SetWavelength(ALL_CHANNELS, w[0]);

			OP710.GetTemperature(ref temperature, 1);
			lblTemperature.Content = temperature.ToString("F1") + " C";

			// The Tick handler and interval are wired here before polling starts.
			tmrReadPower.Tick += tmrReadPower_Tick;
			tmrReadPower.Interval = new TimeSpan(0, 0, 0, 0, READ_INTERVAL);
			tmrReadPower.Start();

			for (int i = 0; i < NUM_CHANNELS; i++)
			{
				displayGroup[i].Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Splits the chosen save path into a folder and a test name without extension;
		/// btnWriteXLS_Click later rebuilds a timestamped name from these two.
		/// </summary>
		private void btnOpenOutput_Click(object sender, RoutedEventArgs e)
		{
			if (dlgSaveFile.ShowDialog() != true)
				return;
			edOutputFile.Text = System.IO.Path.GetDirectoryName(dlgSaveFile.FileName); ;
			edTestName.Text = System.IO.Path.GetFileNameWithoutExtension(dlgSaveFile.FileName); ;

			// Writing is enabled only when both parts are non-empty.
			if ((edTestName.Text != "") && (edOutputFile.Text != ""))
			{
				btnWriteXLS.IsEnabled = true;
			}
		}

	}
}
