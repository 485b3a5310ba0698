namespace GingerEx.Utilities
{
    /// <summary>The periods a report's dates can be chosen by (ReportInputUI).</summary>
    public static class Period
    {
        public const string Last24Hours = "Last 24 Hours";
        public const string Yesterday = "Yesterday";
        public const string Last7Days = "Last 7 Days";
        public const string LastWeek = "Last Week";
        public const string Last30Days = "Last 30 Days";
        public const string LastMonth = "Last Month";
    }

    /// <summary>What the report windows remember while the app runs: the period and the scope chosen last.</summary>
    public static class HeapInfo
    {
        public static string SelectedPeriod { get; set; } = string.Empty;
        public static string SelectedServer { get; set; } = string.Empty;
    }

    /// <summary>The columns of a user's row that an action changes (ActionSettingsUtil).</summary>
    public static class Headers
    {
        public const string UPN = "UserPrincipalName";
        public const string USERACCESS = "UserAccess";
        public const string USERTYPE = "UserType";
        public const string Primary_Address = "PrimarySmtpAddress";
    }
}
