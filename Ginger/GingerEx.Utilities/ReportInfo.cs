/*
 * A plain data holder of five string properties, each null until set, with no checks or behaviour.
 */
namespace GingerEx.Utilities
{
    /// <summary>A report chosen for a schedule.</summary>
    public class ReportInfo
    {
        public string Name { get; set; }
        public string ReportID { get; set; }
        public string ReportName { get; set; }
        public string Category { get; set; }
        public string Scope { get; set; }
    }
}
