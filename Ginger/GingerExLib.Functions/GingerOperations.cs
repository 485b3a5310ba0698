namespace GingerExLib.Functions
{
    /// <summary>Names the report viewer (ReportViewer) reads a selected row's fields by, as ReportViewerWpf does.</summary>
    public static class GingerOperations
    {
        /// <summary>Starts the name of a hidden report column: its value goes to actions by the name after it.</summary>
        public const string GINGER_GENERIC_PROPS_START = "Hidden.";
        /// <summary>The column a custom action's objects are known by.</summary>
        public const string gINGER_GENERIC_ID_COL = "Key";
        /// <summary>Enclose a column name in a custom action's input.</summary>
        public const string VE_START = "[";
        public const string VE_END = "]";
    }
}
