using System.Collections.Generic;

namespace GingerEx
{
    /// <summary>
    /// The grammar of a report's input macros (ReportInputUI): "{Caption_type_option...}", the
    /// parts split on "_" (the caption, the input's type, then options of the type). A control
    /// is named ControlIDPrefix + the macro without braces and separators; a DateTimeEx value
    /// is "key~operator'date#logical~key~operator#date'".
    /// </summary>
    public static class InputMacro
    {
        public const string InputMacroBraceOpen = "{";
        public const string InputMacroBraceClose = "}";
        /// <summary>Marks an option that sets off another input (a custom report's list), and joins a condition's parts.</summary>
        public const string TriggerDelimiter = ":";
        /// <summary>Starts a file dialog's option of file types.</summary>
        public const string ListValueIndicator = "fltr:";
        /// <summary>Splits a refreshable input's macro into its options (a DB list: its target, text and value columns).</summary>
        public const string TagDelimiter = "_";
        public const string ControlIDPrefix = "xMacro_";
        public const string ControlIDPrefixDate = "dtpExControl_";
        /// <summary>Stores the parts a DateTimeEx input was given, to fill it again.</summary>
        public const string ValuePrefix = "Value_";
        /// <summary>Starts a query listing a target's text and value columns.</summary>
        public const string SqlQuery = "SELECT DISTINCT ";
        /// <summary>Macros that stand for the scope's transport servers and its Exchange server's address.</summary>
        public const string SqlOptionDBName = "{#TRANSPORT}";
        public const string MailStatDbIDs = "{#EXCHSERVER}";
        /// <summary>The DateTimeEx macros whose rows come first, in this order (as lower case).</summary>
        public const string MacroStartDateTimeEx = "start_datetimeex";
        public const string MacroEndDateTimeEx = "end_datetimeex";

        // The input types (the macro's second part, lower case).
        public const string InputMacroTypeDigit = "digit";
        public const string InputMacroTypeBool = "bool";
        public const string InputMacroTypeDDL = "ddl";
        public const string InputMacroTypeDateTimeEx = "datetimeex";
        public const string InputMacroTypeDatePicker = "date";
        public const string InputMacroTypString = "datetime";
        public const string InputMacroTypStringLine = "from";
        public const string InputMacroPeriod = "to";
        public const string InputMacroTypArgument = "argument";
        public const string InputMacroTypeDBArgument = "dbargument";
        public const string InputMacroTypStringRefresh = "folder";
        public const string InputMacroTypeDBDropdown = "file";
        /// <summary>The type of the browse inputs that open a file dialog (the others a folder dialog).</summary>
        public const string InputMacroType = "file";
        public const string InputMacroTypeAD = "adobject";
        public const string InputMacroTypArgumentRefresh = "adpath";
        public const string InputMacroTypMultiDBDropdown = "dblist";
        public const string InputMacroTypMultiDBSelect = "dbmultilist";
        public const string InputMacroTypePassword = "password";
        public const string InputMacroSectionLine = "section";

        /// <summary>
        /// The input macros of a custom report (one whose query is a marker such as "Custom"),
        /// found by its name: the macros of the query it keeps, in order.
        /// </summary>
        public static List<string> GetCustomReportInputs(string reportName)
        {
            GingerExReport report = GingerExReport.GetReportByName(reportName);
            return report == null ? new List<string>() : GingerExReport.GetReportInputs(report);
        }
    }

    /// <summary>The options of an input macro (ReportInputUI), each a prefix the option starts with.</summary>
    public static class CommandMacroProcessor
    {
        /// <summary>"iv:5" gives the input 5 (the value after the three characters).</summary>
        public const string InitialValueKeyMacro = "iv:";
        /// <summary>"wm:text" shows text in an empty box.</summary>
        public const string WatermarkKeyMacro = "wm:";
        /// <summary>"sources:a#b" lists a and b (the value after the eight characters).</summary>
        public const string SourceKeyMacro = "sources:";
        /// <summary>"cond#a#b": the object picker's conditions a and b.</summary>
        public const string ConditionKeyMacro = "cond";
        /// <summary>"note#text" shows text beside the input.</summary>
        public const string InstructionsKeyMacro = "note";
    }
}
