namespace GingerEx
{
    /// <summary>Texts the desktop app's windows and actions share.</summary>
    public static class Constants
    {
        /// <summary>What the UPN window shows for the names of several users: each keeps its own.</summary>
        public const string KEEP = "Multiple Users";
        public const string UPN_DOMAIN_SEPERATOR = "@";

        /// <summary>The title of a plan's settings task, whose description holds the plan's custom fields (CustomFieldsConfig).</summary>
        public const string DescriptionSettingTaskTitle = "A4P Custom Fields";

        /// <summary>The report viewer's (ReportViewerWpf) row count before data, toolbar buttons and its note while no report is shown.</summary>
        public const string text_NoOfRecords = "Total Items : 0";
        public const string text_Actions = "Actions";
        public const string text_ImportCSVbutton = "Select from CSV";
        public const string text_ImportButton = "Import";
        public const string text_ReloadReport = "Please generate the report first, then try again.";
    }
}
