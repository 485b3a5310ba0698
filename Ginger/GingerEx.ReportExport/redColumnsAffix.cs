namespace GingerEx.ReportExport
{
    /// <summary>The marks a report column's header carries when the column is mandatory (red) or recommended (black).</summary>
    public static class redColumnsAffix
    {
        public const string MANDATORY_AFFIX = "<span style='color:Red'>*</span>";
        public const string RECOMMENDED_AFFIX = "<span style='color:black'>*</span>";
    }
}
