/*
 * Reads one worksheet of a workbook into a list of rows keyed by header title, and writes a
 * DataTable into a copy of a bundled template. GetDataFromExcel picks the sheet with GetWorkSheet,
 * can let the user edit the values in "status" columns first (GetVariableInputs feeds the dialog),
 * then loads the rows into a DataTable that GetDicCollectionData turns into dictionaries. Both
 * export methods copy the template over the target, strip characters XML cannot hold with
 * ReplaceSpecialChars, put the table in a sheet named "Gantt" and give its date-only columns a
 * date format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using ClosedXML.Excel;
using log4net;
using PlannerAddIn.BE;

namespace PlannerLib.UI.Utility
{
	public class ExcelHelper
	{
		/// <summary>
		/// log4net logger named after this class; only ReplaceSpecialChars writes to it.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static List<Dictionary<string, string>> GetDataFromExcel(string filePath, string sheetname, bool resolveVariables, out List<string> headers)
		{
			headers = new List<string>();
			DataTable dt = new DataTable();
			using (XLWorkbook xLWorkbook = new XLWorkbook(filePath))
			{
				var worksheet = GetWorkSheet(xLWorkbook, sheetname);
				if (resolveVariables)
				{
					// Runs before the rows are read, so the values typed into the dialog are the
					// ones that reach the returned rows.
					var inputDetails = GetVariableInputs(worksheet, sheetname);
					// InputUI is a window: asking for the values in a local function keeps window types
					// out of this method, so a workbook without variables is read where WPF cannot load.
					void AskForValues()
					{
					if (inputDetails.Count > 0)
					{
						var inputs = new InputUI(inputDetails);
						inputs.ShowDialog();
						foreach (var input in inputs.InputDetails)
						{
							// Changes only the in-memory workbook; it is never saved here, so the
							// file on disk keeps its old values.
							worksheet.Cell(input.Excel_CellAddress).Value = input.Value;
						}
					}
					}
					AskForValues();
				}

				// The first row the worksheet yields is the header, and its first and last used
				// cells fix the column range read from every later row, so data outside that range
				// is ignored.
				bool headerFlag = true;
				int firstUsedColumn = 0;
				int lastLIStIndex = 0;
				var rowId = 0;
				foreach (IXLRow row in worksheet.Rows())
				{
					rowId++;
					if (headerFlag)
					{
						firstUsedColumn = row.FirstCellUsed().Address.ColumnNumber;
						lastLIStIndex = row.LastCellUsed().Address.ColumnNumber;
						foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
						{
							// DataTable column names must be unique, so two header cells with the
							// same text make this throw.
							dt.Columns.Add(cell.Value.ToString());
							headers.Add(cell.Value.ToString());
						}
						headerFlag = false;
					}
					else
					{
						dt.Rows.Add();
						var columnIdx = 0;
						foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
						{
							Object xcellValue = null;
							try
							{
								xcellValue = cell.Value;
							}
							catch (Exception ex)
							{
								var msg1 = ex.Message;
							}

							// Values are placed by position within the header's range, so the Nth
							// cell lands under the Nth header.
							dt.Rows[dt.Rows.Count - 1][columnIdx] = xcellValue;
							columnIdx++;
						}
					}
				}
			}

			// Each row becomes a dictionary with case-insensitive keys, so callers can look up
			// "start" or "Start" alike.
			return GetDicCollectionData(dt);
		}

		/// <summary>
		/// Builds one dialog entry for each non-empty cell in a column whose header contains
		/// "status" in any letter case; entries are numbered from 0 in reading order.
		/// </summary>
		private static List<InputDetail> GetVariableInputs(IXLWorksheet workSheet, string sheetname)
		{
			var inputDetails = new List<InputDetail>();
			bool headerFlag = true;
			int firstUsedColumn = 0;
			int lastLIStIndex = 0;
			int rowId = 0;
			var colId_ColTitle = new Dictionary<int, string>();
			foreach (IXLRow row in workSheet.Rows())
			{
				rowId++;
				if (headerFlag)
				{
					firstUsedColumn = row.FirstCellUsed().Address.ColumnNumber;
					lastLIStIndex = row.LastCellUsed().Address.ColumnNumber;
					var colId = 0;
					foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
					{
						if (cell.Value.ToString().ToLower().Contains("status"))
						{
							// Keyed by position within the used header range, matching columnIdx
							// in the data rows below.
							colId_ColTitle[colId] = cell.Value.ToString();
						}

						colId++;
					}
					headerFlag = false;
				}
				else
				{
					var columnIdx = 0;
					foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
					{
						if (colId_ColTitle.ContainsKey(columnIdx) && cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString()))
						{
							// Plain A1 address, e.g. column D of row 4 gives "D4".
							var cellRef = cell.Address.ColumnLetter + cell.Address.RowNumber.ToString();
							var variableInput = new InputDetail
							{
								Id = inputDetails.Count.ToString(),
								Name = colId_ColTitle[columnIdx].Replace("Step", "").Replace("Status", "").Replace("Variable", "").Replace("Osteps", "") + "_" + cellRef,
								Excel_CellAddress = cellRef,
								Value = cell.Value,
								Type = cell.DataType.ToString()
							};

							inputDetails.Add(variableInput);
						}

						columnIdx++;
					}
				}
			}

			return inputDetails;

		}

		/// <summary>
		/// Tries an exact name match, then a case-insensitive one; only when the caller asks for
		/// exactly "Default" does it fall back to the first sheet whose name contains "gantt", then
		/// to the first sheet not named DumpImportData.
		/// </summary>
		private static IXLWorksheet GetWorkSheet(XLWorkbook workBook, string sheetname)
		{
			IXLWorksheet workSheet = workBook.Worksheets.FirstOrDefault(ws => ws.Name.Equals(sheetname));

			if (workSheet == null)
			{
				workSheet = workBook.Worksheets.FirstOrDefault(ws => ws.Name.Equals(sheetname, StringComparison.OrdinalIgnoreCase));

				if (workSheet == null && sheetname.Equals("Default"))
				{
					workSheet = workBook.Worksheets.FirstOrDefault(ws => ws.Name.ToLower().Contains("gantt"));

					if (workSheet == null)
					{
						workSheet = workBook.Worksheets.FirstOrDefault(ws => !ws.Name.Equals("DumpImportData", StringComparison.OrdinalIgnoreCase));
					}

				}
			}

			if (workSheet == null)
			{
				// Raised when none of the lookups found a sheet, including every "Default" lookup
				// in a workbook whose only sheet is DumpImportData.
				throw new Exception("The Gantt Template does not have a worksheet with the name : " + sheetname + ". Please refer the template guidelines to name the worksheet");
			}

			return workSheet;
		}

		public static void ExportExcel(string filePath, DataTable report)
		{
			var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var templateFilePath = Path.Combine(currentDirectory, "Report_Export_Template.xlsx");

			// The template is read from the folder of the executing assembly and overwrites any
			// file already at filePath.
			File.Copy(templateFilePath, filePath, true);
			report = ReplaceSpecialChars(report);
			using (XLWorkbook xLWorkbook = new XLWorkbook(filePath))
			{
				xLWorkbook.Worksheets.Delete("Gantt");
				xLWorkbook.Worksheets.Delete("Report");
				// The new "Gantt" sheet replaces both the template's "Gantt" and "Report" sheets
				// and is moved to the front.
				var workSheet = xLWorkbook.Worksheets.Add(report, "Gantt");
				workSheet.Position = 0;
				UpdateDateOnlyColumnFormat(workSheet);
				xLWorkbook.Save();
			}
		}

		/// <summary>
		/// Same as ExportExcel, except the template's "Report" sheet is kept and the new "Gantt"
		/// sheet keeps its default position.
		/// </summary>
		public static void LoadGanttExcelAddInData(string filePath, DataTable report)
		{
			var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var templateFilePath = Path.Combine(currentDirectory, "Report_Export_Template.xlsx");

			File.Copy(templateFilePath, filePath, true);
			report = ReplaceSpecialChars(report);
			using (XLWorkbook xLWorkbook = new XLWorkbook(filePath))
			{
				xLWorkbook.Worksheets.Delete("Gantt");

				var workSheet2 = xLWorkbook.Worksheets.Add(report, "Gantt");

				UpdateDateOnlyColumnFormat(workSheet2);
				xLWorkbook.SaveAs(filePath);
			}
		}

		/// <summary>
		/// Uses the first row as the header; data cells in columns whose header title is in
		/// Common.DateOnlyColumns, compared case-insensitively, get the date format.
		/// </summary>
		public static void UpdateDateOnlyColumnFormat(IXLWorksheet workSheet)
		{
			bool headerFlag = true;
			int firstUsedColumn = 0;
			int lastLIStIndex = 0;
			int rowId = 0;
			var colId_ColTitle = new Dictionary<int, string>();
			foreach (IXLRow row in workSheet.Rows())
			{
				rowId++;
				if (headerFlag)
				{
					firstUsedColumn = row.FirstCellUsed().Address.ColumnNumber;
					lastLIStIndex = row.LastCellUsed().Address.ColumnNumber;
					var colId = 0;
					foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
					{
						if (Common.DateOnlyColumns.Contains(cell.Value.ToString().ToLower(), StringComparer.OrdinalIgnoreCase))
						{
							colId_ColTitle[colId] = cell.Value.ToString();
						}

						colId++;
					}
					headerFlag = false;
				}
				else
				{
					var columnIdx = 0;
					foreach (IXLCell cell in row.Cells(firstUsedColumn, lastLIStIndex))
					{
						if (colId_ColTitle.ContainsKey(columnIdx))
						{
							// Built-in Excel number format 14 is the short date format, so these
							// cells show only the date.
							cell.Style.DateFormat.NumberFormatId = 14;
						}
						columnIdx++;
					}
				}
			}
		}

		internal static List<Dictionary<string, string>> GetDicCollectionData(DataTable dt)
		{
			List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
			DataColumnCollection columns = dt.Columns;
			foreach (DataRow row in dt.Rows)
			{
				var res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (DataColumn column in columns)
				{
					// A DBNull cell gives an empty string, so blank cells come out as "" rather
					// than null.
					res.Add(column.ColumnName, row[column]?.ToString());
				}

				results.Add(res);
			}

			return results;
		}

	    /// <summary>
	    /// Edits the rows of the given table in place and returns that same instance; an exception
	    /// is logged, and the rows already processed stay changed.
	    /// </summary>
	    public static DataTable ReplaceSpecialChars(DataTable dt)
	    {
	        try
	        {
	            foreach (DataRow dr in dt.Rows)
	            {
	                for (int i = 0; i < dt.Columns.Count; i++)
	                {
	                    // Only string-typed columns are cleaned; other types are left as they are.
	                    if (dt.Columns[i].DataType == typeof(string))
	                    {
	                        if (!dr.IsNull(i))
	                        {
	                            dr[i] = ReplaceHexadecimalSymbols((string)dr[i]);
	                        }
	                    }
	                }
	            }
	        }
	        catch (Exception ex)
	        {
	            Log.Error(ex);
	        }
	        return dt;
	    }

	    static string ReplaceHexadecimalSymbols(string txt)
	    {
			if (txt == null)
			{
	            return null;
			}

	        var builder = new StringBuilder();
	        foreach (var c in txt)
			{
				if (XmlConvert.IsXmlChar(c))
				{
	                builder.Append(c);
				}
			}
	        
	        return builder.ToString();
	    }
	}
}
