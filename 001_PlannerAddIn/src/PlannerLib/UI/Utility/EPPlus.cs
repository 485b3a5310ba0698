/*
 * Reads one worksheet of an Excel file through EPPlus into a DataTable whose columns come from the
 * first row, fills headers with that row's text, and passes the table to
 * Common.GetDicCollectionData for the returned list. When resolveVariables is set,
 * GetVariableInputs collects the data cells under headers containing "{{". An InputUI dialog lets
 * the user edit them, the edits are written back, and the sheet is recalculated before any row is
 * read. GetWorkSheet chooses the sheet, with fallbacks, or throws.
 */
using OfficeOpenXml;
using PlannerAddIn.BE;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;


namespace PlannerLib.UI.Utility
{
    public class EPPlus
    {
        /// <summary>
        /// Get Data In Excel
        /// </summary>
        public static List<Dictionary<string, string>> GetDataFromExcel(string filePath, string sheetname, bool resolveVariables, out List<string> headers)
        {
            var rdata = new List<Dictionary<string, string>>();
            headers = new List<string>();
            DataTable dtable = new DataTable();
            // The file is opened read-only and its stream is closed right after Load; the
            // worksheet is then used only inside this using block.
            using (OfficeOpenXml.ExcelPackage xlPackage = new OfficeOpenXml.ExcelPackage())
            {
                using (FileStream inputStream = File.OpenRead(filePath))
                {
                    xlPackage.Load(inputStream);
                }
                ExcelWorksheet workSheet = GetWorkSheet(xlPackage.Workbook, sheetname);
                // Variable edits are written into the cells before any row is read, and
                // workSheet.Calculate recomputes the formulas that depend on them; Calculate runs
                // even when no variable cell was found.
                if (resolveVariables)
                {
                    List<InputDetail> variableInputs = GetVariableInputs(workSheet, sheetname);
                    // InputUI is a window: asking for the values in a local function keeps window types
                    // out of this method, so a workbook without variables is read where WPF cannot load.
                    void AskForValues()
                    {
                    if (variableInputs.Count > 0)
                    {
                        InputUI inputUI = new InputUI(variableInputs);
                        inputUI.ShowDialog();

                        foreach (InputDetail input in inputUI.InputDetails)
                        {
                            // Each value goes back to the cell address that GetVariableInputs
                            // recorded for it.
                            workSheet.SetValue(input.Excel_CellAddress, input.Value);
                        }
                    }
                    }
                    AskForValues();
                    workSheet.Calculate();
                }
                bool first = true;
                int startcol = 0, endcol = 0;
                // Reading starts at row 1 whatever the used range's first row is, and the first
                // pass is taken as the header row.
                for (int rowNum = 1; rowNum <= workSheet.Dimension.End.Row; rowNum++)
                {
                    if (first)
                    {
                        // Every header cell adds a DataTable column and a headers entry; for a
                        // used range B1:D5, startcol is 2 and endcol is 4. DataTable rejects
                        // duplicate column names, so repeated header text throws here.
                        foreach (ExcelRangeBase wsRow in workSheet.Cells[rowNum, workSheet.Dimension.Start.Column, rowNum, workSheet.Dimension.End.Column])
                        {
                            dtable.Columns.Add(wsRow.Text);
                            headers.Add(wsRow.Text);
                            if (startcol == 0)
                            {
                                startcol = wsRow.Start.Column;
                            }
                            endcol = wsRow.End.Column;
                        }
                        first = false;
                        continue;
                    }

                    // colcount maps a sheet column to a table column: with startcol 2, column 2
                    // fills index 0 and column 4 fills index 2.
                    int colcount = 0;
                    var eachRow = dtable.Rows.Add();
                    for (int i = startcol; i <= endcol; i++)
                    {
                        ExcelRange cell = workSheet.Cells[rowNum, i, rowNum, i];
                        if (cell != null)
                        {
                            cell.Calculate();
                            // Text is the formatted display string, so dates and numbers arrive as
                            // they are shown in Excel.
                            eachRow[colcount] = cell.Text;
                        }
                        colcount++;
                    }
                }
            }
            return Common.GetDicCollectionData(dtable);
        }

        /// <summary>
        /// Every non-empty data cell below a header containing "{{" becomes one InputDetail. For
        /// example, header "{{#Amount}}" and cell C3 give Name "Amount_C3" and Excel_CellAddress
        /// "C3", and Id is the number of inputs found before it.
        /// </summary>
        private static List<InputDetail> GetVariableInputs(ExcelWorksheet ws, string sheetname)
        {
            List<InputDetail> inputs = new List<InputDetail>();
            bool first = true;
            int startcol = 0, endcol = 0;

            Dictionary<int, string> variableCol = new Dictionary<int, string>();
            for (int rowNum = 1; rowNum <= ws.Dimension.End.Row; rowNum++)
            {
                if (first)
                {
                    foreach (var wsRow in ws.Cells[rowNum, ws.Dimension.Start.Column, rowNum, ws.Dimension.End.Column])
                    {
                        if (startcol == 0) { startcol = wsRow.Start.Column; }
                        endcol = wsRow.End.Column;
                        if (wsRow.Value.ToString().ToLower().Contains("{{"))
                        {
                            variableCol[wsRow.Start.Column] = wsRow.Text.ToString();
                        }
                    }
                    first = false;
                    continue;
                }
                foreach (var wsRow in ws.Cells[rowNum, startcol, rowNum, endcol])
                {
                    if (variableCol.ContainsKey(wsRow.Start.Column))
                    {
                        if (wsRow.Value != null && !string.IsNullOrEmpty(wsRow.Value.ToString()))
                        {
                            // Only DateTime and int values get Date and Number; any other value
                            // type is offered as Text.
                            string type = wsRow.Value is System.DateTime ? "Date" : wsRow.Value is int ? "Number" : "Text";
                            string cellAddress = wsRow.Address;
                            InputDetail input = new InputDetail
                            {
                                Id = inputs.Count.ToString(),
                                Name = variableCol[wsRow.Start.Column].Replace("{{", "").Replace("}}", "").Replace("#", "").Replace("@", "") + "_" + cellAddress,
                                Excel_CellAddress = cellAddress,
                                Value = wsRow.Value,
                                Type = type
                            };
                            inputs.Add(input);
                        }
                    }
                }
            }
            return inputs;
        }
        /// <summary>
        /// Looks for an exact name first, then a case-insensitive match. Only for the exact name
        /// "all" does it fall back to the first sheet whose name contains "data", then to the first
        /// sheet not named uitildata. If nothing matches, it throws.
        /// </summary>
        private static ExcelWorksheet GetWorkSheet(ExcelWorkbook workBook, string sheetname)
        {
            var ws = workBook.Worksheets.FirstOrDefault(sheet => sheet.Name.Equals(sheetname));
            if (ws == null)
            {
                ws = workBook.Worksheets.FirstOrDefault(sheet => sheet.Name.Equals(sheetname, System.StringComparison.OrdinalIgnoreCase));
                if (ws == null && sheetname.Equals("all"))
                {
                    ws = workBook.Worksheets.FirstOrDefault(sheet => sheet.Name.ToLower().Contains("data"));
                    if (ws == null)
                    {
                        ws = workBook.Worksheets.FirstOrDefault(sheet => !sheet.Name.Equals("uitildata", System.StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            if (ws == null)
            {
                throw new System.Exception("WorkSheet " + sheetname + " doesn't exist");
            }
            return ws;

        }

    }
}
