using System.Data;

namespace GingerEx.Reports
{
    /// <summary>A report's rows, with the report they were read for.</summary>
    public class ReportDetailData
    {
        public GingerExReport Report { get; set; }
        public DataTable Data { get; set; }
    }
}
