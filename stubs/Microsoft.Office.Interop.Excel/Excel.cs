// Stand-in for Microsoft.Office.Interop.Excel: Excel cannot run here, so the members ExcelInterop
// calls (open a workbook, list its sheets, read the used range and cells, write a cell, close)
// are served from the file by ClosedXML.
using System.Collections;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }

        /// <summary>
        /// The body is empty here, so Excel is not closed, unlike Excel's Quit.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>
        /// Arguments other than Filename are ignored here, unlike Excel.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null,
            object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null, object Converter = null,
            object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            return new Workbook(new XLWorkbook(Filename));
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook _workbook;

        internal Workbook(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        public bool Saved { get; set; }

        public IEnumerable Worksheets => _workbook.Worksheets.Select(ws => new Worksheet(ws)).ToList();

        /// <summary>
        /// Nothing is saved and SaveChanges is ignored here, unlike Excel when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            _workbook.Dispose();
        }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name => _sheet.Name;

        /// <summary>From A1 to the last used row and column, as the code reads it.</summary>
        public Range UsedRange => new Range(_sheet.Range(1, 1, _sheet.LastRowUsed()?.RowNumber() ?? 1, _sheet.LastColumnUsed()?.ColumnNumber() ?? 1));

        public Range Cells => new Range(_sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));

        public Range Range => Cells;
    }

    public class Range
    {
        private readonly IXLRange _range;

        internal Range(IXLRange range)
        {
            _range = range;
        }

        public Range this[object row, object column]
        {
            get
            {
                if (row is string first)
                    return new Range(_range.Worksheet.Range(first + ":" + column));
                return new Range(_range.Cell((int)row, (int)column).AsRange());
            }
        }

        public Range Rows => this;

        public Range Columns => new Range(_range) { _columns = true };

        private bool _columns;

        /// <summary>
        /// Without Columns this counts rows; Excel's Range.Count counts cells.
        /// </summary>
        public int Count => _columns ? _range.ColumnCount() : _range.RowCount();

        public object Value
        {
            get
            {
                // Only the first cell is read; Excel gives a two-dimensional array for a range of
                // several cells.
                object value = _range.FirstCell().Value;
                return value is string s && s.Length == 0 ? null : value;
            }
            set { _range.Value = value; }
        }

        public string Text => _range.FirstCell().GetFormattedString();

        public string Address => _range.FirstCell().Address.ToStringFixed();
    }
}
