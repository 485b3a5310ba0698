using System.Data;

namespace GingerEx.Reports
{
    /// <summary>A report's rows, with the report they were read for.</summary>
    public class ReportDetailData
    {
        /// <summary>The line break inside a value, which exports may replace.</summary>
        public const string NewLineChar = "\n";
        /// <summary>Marks in a column name for a value shown as it is stored (left out of shown headers).</summary>
        public const string NoResolution = "[NR]";
        public const string NoResolutionWithPound = "#[NR]";

        public GingerExReport Report { get; set; }
        public DataTable Data { get; set; }
        /// <summary>Why the rows are limited (a trial), or null.</summary>
        public string LicenseMessage { get; set; }
    }
}
