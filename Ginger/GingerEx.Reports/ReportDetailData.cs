using System.Data;

namespace GingerEx.Reports
{
    /// <summary>A report's rows.</summary>
    public class ReportDetailData
    {
        public DataTable Data { get; set; }
    }
}
