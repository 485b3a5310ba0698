namespace GingerEx
{
    /// <summary>
    /// The grammar of the input macros of the reports an action's objects are picked from
    /// (UserPicker): "{Caption_type_option...}", split on "_"; an action's input
    /// OpenProperty + "column,column" names the report columns each picked object carries.
    /// </summary>
    public static class ReportConstants
    {
        public const string OpenBrace = "{";
        public const string ClosedProperty = "}";
        /// <summary>The brace a control's name leaves out besides ClosedProperty.</summary>
        public const string ClosedBrace = "{";
        /// <summary>Starts an action's input naming the report columns of the objects it is given (21 characters).</summary>
        public const string OpenProperty = "ReportObjectsColumns:";
        public const string Colon = ":";
        public const string PipeSeperator = "|";
        public const string commandseperator = ",";
        public const string UnderScoreSeperator = "_";
        /// <summary>Starts a hidden column of a report (as in the report viewer): its value goes by the name after the prefix.</summary>
        public const string RealName = "Hidden.";
        /// <summary>Ends the query that fills a list from a target's view.</summary>
        public const string SQCommand = " ORDER BY 1";

        // Options: "iv:10" (initial value), "options:a|b" (a list's items, after eight characters), "tooltip:text" or "help:text".
        public const string InitialValueOption = "iv:";
        public const string ItemsOption = "options:";
        public const string ToolTipOption = "tooltip:";
        public const string HelpOption = "help:";

        // The input types (the macro's second part, lower case).
        public const string CntrDatetime = "datetime";
        public const string CntrBool = "bool";
        public const string CntrCombo = "combobox";
        public const string CntrDateFrom = "datefrom";
        public const string CntrDateAll = "dateall";
        public const string CntrDateXDaysAgo = "datexdaysago";
        public const string CntrDateTill = "datetill";
    }

    /// <summary>Names and query parts of the report inputs of the object picker (UserPicker).</summary>
    public static class RptObjInputConstants
    {
        public const string Prefix = "xMacro_";
        public const string BtnMacroDirectoryPath = "btnBrowse";
        public const string Tool_File = "tool_file";
        public const string SigleQurto = "'";
        public const string BraceOpen = "(";
        public const string BraceClosed = ")";
        public const string SelectFormat = "SELECT DISTINCT ";
        public const string From = " FROM ";
    }
}
