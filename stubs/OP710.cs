// Stand-in for the driver of the OP710 24-channel optical power meter, so that the program runs without
// the instrument. It keeps what the calls set and answers from it: its readings are worked out from each
// channel's number and wavelength with a small random flicker, not measured.
using System;
using System.Linq;

namespace OP710_RT
{
	public static class OP710
	{
		const int CHANNELS = 24;

		static readonly int[] wavelengths = { 850, 1300, 1310, 1550 };
		static readonly int[] channelWavelength = Enumerable.Repeat(wavelengths[0], CHANNELS).ToArray();
		static readonly double[] buffer = new double[CHANNELS];
		static readonly Random random = new Random();
		static bool open;
		static bool remote;
		static int nextWavelength;
		static int activeChannel = 1;

		public static void OpenDriver(int device)
		{
			open = true;
		}

		public static void RemoteMode(int on)
		{
			remote = on == 1;
		}

		/// <summary>Reports the next wavelength of the meter's list and its 0-based slot, starting over after the last.</summary>
		public static void NextWavelength(ref int wavelength, ref int index, ref int max)
		{
			index = nextWavelength;
			wavelength = wavelengths[nextWavelength];
			nextWavelength = (nextWavelength + 1) % wavelengths.Length;
		}

		/// <summary>Chooses the 1-based channel that SetWavelength sets.</summary>
		public static void SetActiveChannel(int channel)
		{
			activeChannel = channel;
		}

		public static void SetWavelength(int wavelength)
		{
			channelWavelength[activeChannel - 1] = wavelength;
		}

		public static void GetTemperature(ref double temperature, int device)
		{
			temperature = 25.0 + (random.NextDouble() - 0.5) * 0.2;
		}

		/// <summary>Takes one reading of all channels, in dBm, while the driver is open and in remote mode.</summary>
		public static void GetChannelBuffer()
		{
			if (!open || !remote)
				return;
			for (int i = 0; i < CHANNELS; i++)
				buffer[i] = -10.0 - 0.25 * (i + 1) + (channelWavelength[i] - 850) / 200.0 + (random.NextDouble() - 0.5) * 0.06;
		}

		/// <summary>Gives the 1-based channel's value from the last reading.</summary>
		public static void ReadChannelBuffer(int channel, ref double power)
		{
			power = buffer[channel - 1];
		}
	}
}
