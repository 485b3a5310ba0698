namespace GingerEx.Utilities
{
    public class ReportOptions
    {
        /// <summary>Fetch fresh data before reading it.</summary>
        public bool IsSyncNow { get; set; }
        /// <summary>Run by the service: there is no screen to report progress to.</summary>
        public bool IsServiceSync { get; set; }
    }
}
