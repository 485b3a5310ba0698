using GingerEx.Reports;
using GingerEx.Settings;

namespace GingerEx.Utilities
{
    public class ReportOptions
    {
        /// <summary>Fetch fresh data before reading it.</summary>
        public bool IsSyncNow { get; set; }
        /// <summary>Run by the service: there is no screen to report progress to.</summary>
        public bool IsServiceSync { get; set; }
        /// <summary>Where a sync reports its progress (a screen), or null.</summary>
        public ReportCallBackInfo CallBackInfo { get; set; }

        /// <summary>Tells the screen, if any, how far the work is.</summary>
        internal void ReportProgress(string message)
        {
            CallBackInfo?.ReportUpdateDelegate?.Invoke(new ResultInfo { IsProgressMsg = true, Message = message });
        }
    }

    public delegate void ReportUpdateDelegate(ResultInfo resultInfo);

    /// <summary>The screen that a report's progress goes to, and its method that takes it.</summary>
    public class ReportCallBackInfo
    {
        public object ReportControl { get; set; }
        public ReportUpdateDelegate ReportUpdateDelegate { get; set; }
    }

    /// <summary>A progress message, or rows read so far (ItemNo of TotalItems).</summary>
    public class ResultInfo
    {
        public bool IsProgressMsg { get; set; }
        public string Message { get; set; }
        public ReportDetailData ReportData { get; set; }
        public ScopeConfig Scope { get; set; }
        public int ItemNo { get; set; }
        public int TotalItems { get; set; }
    }
}
