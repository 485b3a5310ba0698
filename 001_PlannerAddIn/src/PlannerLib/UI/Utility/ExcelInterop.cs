/*
 * Reads one worksheet of an Excel workbook into a list of row dictionaries keyed by header text.
 * GetDataFromExcel starts a new Excel instance through COM interop, opens the file, and asks
 * GetWorkSheet to pick a sheet by name, with several fallbacks. When variable resolution is
 * requested, GetVariableInputs collects the filled cells under columns whose header contains
 * "name". The user edits these in an InputUI dialog, and the values are written back into the
 * sheet before it is read. The first row supplies headers, later rows become DataTable rows, and
 * Common.GetDicCollectionData turns the table into the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using PlannerAddIn.BE;
using Excel = Microsoft.Office.Interop.Excel;

namespace PlannerLib.UI.Utility
{
    public class ExcelInterop
    {
        /// <summary>
        /// Returns one dictionary per data row, and through headers the first-row texts in column
        /// order. Excel is told to quit on the success path inside the second wait-cursor block and
        /// in the catch on failure.
        /// </summary>
        public static List<Dictionary<string, string>> GetDataFromExcel(string filePath, string sheetname, bool resolveVariables, out List<string> headers)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            headers = new List<string>();

            // Create COM Objects. 
            Excel.Application excelApplication = null;
            // Both COM objects are declared outside the try and stay null until assigned, so the
            // catch can close whichever one was created before a failure.
            Excel.Workbook excelWorkbook = null;
            DataTable dt = new DataTable();

            try
            {
                Excel.Worksheet excelWorksheet;
                using (new UIUtil.WaitCursor())
                {
                    excelApplication = new Excel.Application();
                    excelWorkbook = excelApplication.Workbooks.Open(filePath, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);     

                    excelWorksheet = GetWorkSheet(excelWorkbook, sheetname);
                }

                //Resolve variable fields in the sheet if required
                if (resolveVariables)
                {
                    List<InputDetail> inputs = GetVariableInputs(excelWorksheet, sheetname);
                    // The dialog appears only when at least one variable cell was found, and
                    // ShowDialog blocks until the user closes it.
                    if (inputs.Count > 0)
                    {
                        InputUI ui = new InputUI(inputs);
                        ui.ShowDialog();

                        foreach (InputDetail input in ui.InputDetails)
                        {
                            // Writing each value back into its own cell makes the read below
                            // return the user's values instead of those stored in the file.
                            excelWorksheet.Range[input.Excel_CellAddress, input.Excel_CellAddress].Value = input.Value;
                        }
                    }
                }
               
                using (new UIUtil.WaitCursor())
                {
                    // Get Row Count and Columns Count
                    int rowsCount = excelWorksheet.UsedRange.Rows.Count;
                    int columnsCount = excelWorksheet.UsedRange.Columns.Count;

                    // startRow becomes 2 only if the used range has at least one column, so the
                    // first row is taken as headers whenever there are columns.
                    var startRow = 1;

                    //Read columns
                    for (int j = 1; j <= columnsCount; j++)
                    {
                        string col = excelWorksheet.Cells[1, j].Text;
                        // Columns added by name are string-typed, and an exactly repeated header
                        // text makes Columns.Add throw, which is handled by the catch below.
                        dt.Columns.Add(col);
                        headers.Add(col);
                        startRow = 2;
                    }

                    //Read rows
                    for (int i = startRow; i <= rowsCount; i++)
                    {
                        DataRow dr = dt.Rows.Add();
                        int index = 0;
                        for (int j = 1; j <= columnsCount; j++)
                        {
                            Excel.Range cell = excelWorksheet.Cells[i, j];
                            // Cells are copied by position, so index equals j - 1 and each value
                            // lands in the column built from the header cell above it.
                            dr[index] = cell.Value;
                            index++;
                        }
                    }

                    // Cleanup and Close the Workbook
                    excelWorkbook.Saved = true;
                    // Saved was set to true just above, so Close discards the variable values
                    // written into the sheet instead of prompting to save them.
                    excelWorkbook.Close();
                    excelApplication.Quit();
                }

            }
            catch (Exception ex)
            {
                // The finally always rethrows the original exception, even if cleanup fails.
                try
                {
                    // Cleanup
                    if (excelWorkbook != null)
                    {
                        excelWorkbook.Saved = true;
                        excelWorkbook.Close();
                    }
                    if (excelApplication != null)
                    {
                        excelApplication.Quit();
                    }
                }
                finally
                {
                    throw ex;
                }
            }

            // Runs only after the try finished normally, since the catch always ends by throwing.
            return Common.GetDicCollectionData(dt);
            
        }
        //method to traverse through cells in the excel sheet and identify variable input fields and returns list of InputDetail
        private static List<InputDetail> GetVariableInputs(Excel.Worksheet ws, string sheetname)
        {
            // Marks each column whose header contains "name" in any casing. Then, scanning rows
            // top to bottom and cells left to right, it returns an InputDetail for every non-empty
            // cell in a marked column.
            List<InputDetail> inputDetails = new List<InputDetail>();
            using( new UIUtil.WaitCursor())
            {
                Dictionary<int, string> headerDic = new Dictionary<int, string>();
                    
                int endRow = ws.UsedRange.Rows.Count;
                int endColumn = ws.UsedRange.Columns.Count;

                //Read Header row
                var startRow = 1;
                for (int j = 1; j <= endColumn; j++)
                {
                    string header = ws.Cells[1, j].Text;
                    if (header.ToLower().Contains("name"))
                    {
                        headerDic[j] = header;
                    }
                    startRow = 2;
                }

                //Read Variable Input fields
                for (int i = startRow; i <= endRow; i++)
                {
                    for (int j = 1; j <= endColumn; j++)
                    {
                        Excel.Range cell = ws.Cells[i, j];
                        if (headerDic.ContainsKey(j))
                        {
                            if (cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString()))
                            {
                                // DateTime values become DATE, boxed int values become NUMBER, and
                                // everything else becomes TEXT.
                                string inputType = cell.Value is DateTime ? "DATE" : cell.Value is int ? "NUMBER" : "TEXT";
                                string addr = cell.Address.ToString();

                                // Id is the running count, so the first detail gets "0" and the
                                // next "1". For a header "Task Name*" and a cell at $C$5, the
                                // marker characters are stripped and Name becomes "Task Name -
                                // $C$5".
                                InputDetail detail = new InputDetail
                                {
                                    Id = inputDetails.Count.ToString(),
                                    Name = headerDic[j].Replace("*", "").Replace("YYYY-MM-DD", "").Replace("$","").Replace("#", "") + " - " + addr,
                                    Excel_CellAddress = addr,
                                    Value = cell.Value,
                                    Type = inputType
                                };
                                inputDetails.Add(detail);

                            }
                        }
                       
                    }
                }
            }
            return inputDetails;
        }

        //Traverse the worksheet and identifies the specified worksheet, if not specified 1st worksheet is returned
        private static Excel.Worksheet GetWorkSheet(Excel.Workbook workBook, string sheetname)
        {

            // The sheets are copied into a list so the lookups below can use LINQ. The lookups run
            // in order and stop at the first match.
            List<Excel.Worksheet> worksheets = new List<Excel.Worksheet>();

            foreach (Excel.Worksheet sheet in workBook.Worksheets)
            {
                worksheets.Add(sheet);
            }

            var worksheet = worksheets.FirstOrDefault(a => a.Name.Equals(sheetname));
            if (worksheet == null)
            {
                worksheet = worksheets.FirstOrDefault(a => a.Name.Equals(sheetname, StringComparison.OrdinalIgnoreCase));
                // Only an exact request for "All Tasks" gets the looser fallbacks. A sheet named
                // "all tasks (2)" would be picked by the contains test, and failing that, the
                // first sheet not named Export_Settings in any casing.
                if (worksheet == null && sheetname.Equals("All Tasks"))
                {
                    worksheet = worksheets.FirstOrDefault(a => a.Name.ToLower().Contains("all tasks"));
                    if (worksheet == null)
                    {
                        worksheet = worksheets.FirstOrDefault(a => !a.Name.Equals("Export_Settings", StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            if(worksheet == null)
            {
                // Reached whenever every lookup that applies finds nothing, including when the
                // workbook has no worksheets.
                throw new Exception("Worksheet not found - " + sheetname + ". Please make sure you are using valid worksheet name (i.e. case sensitive)");
            }
            return worksheet;
        }

    }
}
