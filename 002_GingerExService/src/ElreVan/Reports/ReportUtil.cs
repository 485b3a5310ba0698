/*
 * Turns a DataTable into a report file whose format follows the target path's extension. Export
 * first flattens every cell to text, with empty cells as empty strings. It then hands headers,
 * rows, title and description lines to one writer: GetHtml, WritePdf, WriteWord, or the CSV
 * branch, which also takes unknown or missing extensions. GetDataAsStream and ShowReport work as a
 * pair: the first serialises rows to XML with their schema, and the second reads that back into a
 * table, exports it as a temporary PDF and opens it.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ElreVan.Reports
{
    /// <summary>
    /// Writes report data to a file of the type its extension names: .csv, .html/.htm, .pdf,
    /// .docx/.doc (Word); any other extension gets CSV (Excel files are PlannerLib's
    /// ExcelHelper.ExportExcel). The name and the description lines head the HTML, PDF and Word files.
    /// </summary>
    public static class ReportUtil
    {
        /// <summary>
        /// The two delegates, which callers may leave null, are the export window's: the first is
        /// invoked as the export starts, the second once the file is being written and can no
        /// longer be cancelled.
        /// </summary>
        public static void Export(DataTable data, string filePath, string reportName, List<string> description, Delegate moveProgressBar, Delegate disableCancelButton)
        {
            // DynamicInvoke is called with no arguments, so either delegate must take no
            // parameters.
            moveProgressBar?.DynamicInvoke();
            List<DataColumn> columns = data.Columns.Cast<DataColumn>().ToList();
            // Every writer below works on this string grid, so DBNull cells become empty strings
            // here and nowhere else.
            List<string[]> rows = data.Rows.Cast<DataRow>().Select(row => columns.Select(c => row.IsNull(c) ? string.Empty : row[c].ToString()).ToArray()).ToList();
            string[] headers = columns.Select(c => c.ColumnName).ToArray();
            // A null description becomes an empty list so that every writer can iterate it without
            // a check.
            description = description ?? new List<string>();
            // Called before the switch, so the cancel button is disabled before any byte of the
            // file is written.
            disableCancelButton?.DynamicInvoke();
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".html":
                case ".htm":
                    File.WriteAllText(filePath, GetHtml(headers, rows, reportName, description), Encoding.UTF8);
                    break;
                case ".pdf":
                    WritePdf(filePath, headers, rows, reportName, description);
                    break;
                case ".docx":
                case ".doc":
                    WriteWord(filePath, headers, rows, reportName, description);
                    break;
                default:
                    // The header row goes first, then the data rows; each field is quoted only
                    // when GetCsvField finds it needs to be.
                    File.WriteAllLines(filePath, new[] { headers }.Concat(rows).Select(cells => string.Join(",", cells.Select(GetCsvField))), Encoding.UTF8);
                    break;
            }
        }

        /// <summary>The rows (column name to value) in the given columns' order, as a table in XML with its schema, for ShowReport.</summary>
        public static Stream GetDataAsStream(List<Dictionary<string, object>> rows, string[] columns)
        {
            DataTable data = new DataTable("Report");
            foreach (string column in columns)
            {
                data.Columns.Add(column);
            }
            foreach (Dictionary<string, object> row in rows)
            {
                // A column missing from a row's dictionary gets null, which the DataTable stores
                // as DBNull and Export later writes as an empty cell.
                data.Rows.Add(columns.Select(c => row.TryGetValue(c, out object value) ? value?.ToString() : null).ToArray<object>());
            }
            MemoryStream stream = new MemoryStream();
            // The schema travels with the data so that ReadXml in ShowReport can rebuild the
            // columns, even when there are no rows.
            data.WriteXml(stream, XmlWriteMode.WriteSchema);
            // The stream is rewound so that the reader starts at the first byte rather than at the
            // end of what was written.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Shows the rows of GetDataAsStream to print them: a PDF headed by the report's name, the
        /// header's lines and the number of records, opened in the system's viewer.
        /// </summary>
        public static void ShowReport(Stream data, string reportName, string header, int count)
        {
            DataTable table = new DataTable();
            table.ReadXml(data);
            // Characters that are not allowed in file names become underscores, so "Mail/Users"
            // gives "Mail_Users".
            string fileName = string.Concat(reportName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            // A timestamp to the second keeps repeated reports from reusing one temporary file.
            string filePath = Path.Combine(Path.GetTempPath(), fileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf");
            // Blank header lines are dropped and the count is appended, so a two-line header with
            // count 5 yields three description lines ending "5 record(s)".
            Export(table, filePath, reportName, header.Split('\n').Where(line => line.Trim().Length > 0).Concat(new[] { count + " record(s)" }).ToList(), null, null);
            System.Diagnostics.Process.Start(filePath);
        }

        private static string GetCsvField(string value)
        {
            // Only a comma, quote, CR or LF triggers quoting, and inner quotes are doubled: a,"b"
            // becomes "a,""b""".
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static string GetHtml(string[] headers, List<string[]> rows, string reportName, List<string> description)
        {
            // Every piece of text is HTML-encoded, and the utf-8 meta tag matches the
            // Encoding.UTF8 that Export writes with.
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(reportName) + "</title></head><body>");
            html.Append("<h2>" + WebUtility.HtmlEncode(reportName) + "</h2>");
            description.ForEach(line => html.Append("<p>" + WebUtility.HtmlEncode(line) + "</p>"));
            html.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr>" + string.Concat(headers.Select(h => "<th>" + WebUtility.HtmlEncode(h) + "</th>")) + "</tr>");
            rows.ForEach(cells => html.Append("<tr>" + string.Concat(cells.Select(c => "<td>" + WebUtility.HtmlEncode(c) + "</td>")) + "</tr>"));
            return html.Append("</table></body></html>").ToString();
        }

        /// <summary>Landscape A4 pages: the table's columns share the width, cell text is cut to fit.</summary>
        private static void WritePdf(string filePath, string[] headers, List<string[]> rows, string reportName, List<string> description)
        {
            // Fonts come from the system; where it has none that fit, PDFsharp's own fonts are used.
            if (GlobalFontSettings.FallbackFontResolver == null)
            {
                // The resolver is a process-wide setting, so it is installed only once and kept
                // for later exports.
                GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
            }
            // Both values are in points and drive every position on the page.
            const double margin = 30, lineHeight = 12;
            XFont titleFont = new XFont("Arial", 14, XFontStyleEx.Bold), headerFont = new XFont("Arial", 8, XFontStyleEx.Bold), font = new XFont("Arial", 8);
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = reportName;
                XGraphics graphics = null;
                double y = 0, columnWidth = 0;
                // Each page gets fresh graphics, and the earlier ones are disposed first; the
                // column width is recomputed from the page, and Math.Max keeps a table with no
                // headers from dividing by zero.
                Action newPage = () =>
                {
                    graphics?.Dispose();
                    PdfPage page = document.AddPage();
                    page.Orientation = PdfSharp.PageOrientation.Landscape;
                    graphics = XGraphics.FromPdfPage(page);
                    columnWidth = (page.Width.Point - 2 * margin) / Math.Max(headers.Length, 1);
                    y = margin;
                };
                Action<string[], XFont> drawRow = (cells, rowFont) =>
                {
                    for (int i = 0; i < cells.Length; i++)
                    {
                        string text = cells[i].Replace("\r", " ").Replace("\n", " ");
                        // Characters are dropped from the end until the text fits the column less
                        // 4 points, 2 of padding on each side; text that never fits ends up empty.
                        while (text.Length > 0 && graphics.MeasureString(text, rowFont).Width > columnWidth - 4)
                        {
                            text = text.Substring(0, text.Length - 1);
                        }
                        // Drawing at y + lineHeight - 3 places the baseline inside the 12-point
                        // row that starts at y.
                        graphics.DrawString(text, rowFont, XBrushes.Black, margin + i * columnWidth + 2, y + lineHeight - 3);
                    }
                    y += lineHeight;
                };
                newPage();
                graphics.DrawString(reportName ?? string.Empty, titleFont, XBrushes.Black, margin, y + 14);
                // This advances past the 14-point title, leaving space before the description
                // lines.
                y += 24;
                foreach (string line in description)
                {
                    graphics.DrawString(line, font, XBrushes.Black, margin, y + lineHeight - 3);
                    y += lineHeight;
                }
                // One empty line separates the description from the table.
                y += lineHeight;
                drawRow(headers, headerFont);
                foreach (string[] cells in rows)
                {
                    // The check runs before each data row, and a new page repeats the header row
                    // so that every page's columns stay labelled.
                    if (y + lineHeight > graphics.PageSize.Height - margin)
                    {
                        newPage();
                        drawRow(headers, headerFont);
                    }
                    drawRow(cells, font);
                }
                // The last page's graphics must be released before the document is saved.
                graphics.Dispose();
                document.Save(filePath);
            }
        }

        private static void WriteWord(string filePath, string[] headers, List<string[]> rows, string reportName, List<string> description)
        {
            using (WordprocessingDocument document = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document))
            {
                Func<string, bool, TableCell> cell = (text, bold) =>
                {
                    // Preserve keeps leading and trailing spaces in cell text, which Word would
                    // otherwise collapse.
                    Run run = new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
                    if (bold)
                    {
                        // PrependChild places the run properties ahead of the text, the order the
                        // Word schema expects.
                        run.PrependChild(new RunProperties(new Bold()));
                    }
                    return new TableCell(new Paragraph(run));
                };
                // OOXML measures border size in eighths of a point, so Size 4 is a half-point
                // line.
                Table table = new Table(new TableProperties(new TableBorders(
                    new TopBorder { Val = BorderValues.Single, Size = 4 }, new BottomBorder { Val = BorderValues.Single, Size = 4 },
                    new LeftBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })));
                table.Append(new TableRow(headers.Select(h => cell(h, true))));
                rows.ForEach(cells => table.Append(new TableRow(cells.Select(c => cell(c, false)))));
                // FontSize is in half-points, so 28 gives the same 14-point title as the PDF.
                Body body = new Body(new Paragraph(new Run(new RunProperties(new Bold(), new FontSize { Val = "28" }), new Text(reportName ?? string.Empty))));
                description.ForEach(line => body.Append(new Paragraph(new Run(new Text(line)))));
                // The empty paragraph makes the body end with a paragraph rather than with the
                // table.
                body.Append(table, new Paragraph());
                // The package is written out when the using block disposes the document.
                document.AddMainDocumentPart().Document = new Document(body);
            }
        }
    }
}
