// Replacement for the Docs.Excel spreadsheet component, which no package registry serves: only the
// members that mainwindow.cs calls, with the reading and writing of .xls (BIFF8) files handed to NPOI's
// HSSF classes. Worksheet, row and column indexes are 0-based.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Docs.Excel
{
	public class ExcelWorkbook
	{
		readonly HSSFWorkbook workbook;

		public ExcelWorkbook() : this(new HSSFWorkbook())
		{
		}

		ExcelWorkbook(HSSFWorkbook workbook)
		{
			this.workbook = workbook;
			Worksheets = Enumerable.Range(0, workbook.NumberOfSheets).Select(i => new ExcelWorksheet(workbook.GetSheetAt(i))).ToList();
		}

		public List<ExcelWorksheet> Worksheets { get; }

		public static void SetLicenseCode(string code)
		{
			// This replacement has no licence of its own, so there is nothing to check.
		}

		public static ExcelWorkbook ReadXLS(string path)
		{
			using (FileStream stream = File.OpenRead(path))
				return new ExcelWorkbook(new HSSFWorkbook(stream));
		}

		public void WriteXLS(string path)
		{
			using (FileStream stream = File.Create(path))
				workbook.Write(stream);
		}
	}

	public class ExcelWorksheet
	{
		readonly ISheet sheet;

		public ExcelWorksheet(ISheet sheet)
		{
			this.sheet = sheet;
		}

		public ExcelCells Cells => new ExcelCells(sheet);

		public ExcelRows Rows => new ExcelRows(sheet);
	}

	public class ExcelCells
	{
		readonly ISheet sheet;

		public ExcelCells(ISheet sheet)
		{
			this.sheet = sheet;
		}

		public ExcelCell this[int row, int col] => new ExcelCell(sheet, row, col);
	}

	public class ExcelRows
	{
		readonly ISheet sheet;

		public ExcelRows(ISheet sheet)
		{
			this.sheet = sheet;
		}

		public ExcelRow this[int row] => new ExcelRow(sheet.GetRow(row));
	}

	public class ExcelRow
	{
		readonly IRow row;

		public ExcelRow(IRow row)
		{
			this.row = row;
		}

		/// <summary>True where the row is missing or all its cells are blank.</summary>
		public bool IsEmpty => row == null || row.Cells.All(cell => ExcelCell.Text(cell) == "");
	}

	public class ExcelCell
	{
		readonly ISheet sheet;
		readonly int row;
		readonly int col;

		public ExcelCell(ISheet sheet, int row, int col)
		{
			this.sheet = sheet;
			this.row = row;
			this.col = col;
		}

		/// <summary>
		/// Reads the cell's text as the sheet shows it ("" for a blank or missing cell); a write stores the
		/// string, creating the row and cell where they are missing.
		/// </summary>
		public string Value
		{
			get { return Text(sheet.GetRow(row)?.GetCell(col)); }
			set
			{
				IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
				(r.GetCell(col) ?? r.CreateCell(col)).SetCellValue(value);
			}
		}

		internal static string Text(ICell cell)
		{
			if (cell == null)
				return "";
			return new DataFormatter().FormatCellValue(cell, cell.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator());
		}
	}
}
