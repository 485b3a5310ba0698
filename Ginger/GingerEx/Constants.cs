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

        public const string EMPTY = "";
        public const string COMMA = ",";
        public const string Comma = ",";
        public const string SINGLE_QUOTE = "'";
        public const string DOUBLE_QUOTE = "\"";
        public const string OpenRoundBracket = "(";
        /// <summary>Ends the list of values a query gives in one text.</summary>
        public const string CONSTRING = ";";

        // Message box titles and messages.
        public const string Information = "Information";
        public const string Warning = "Warning";
        public const string Error = "Error";
        public const string GingerExAddInName = "Ginger";
        public const string InValidMacro = "The action does not say where its objects are picked from.";
        public const string SelectSourceOrganisation = "Please select the organisation to pick the objects from.";
        public const string SelectDataScope = "Please select the scope to import the objects into.";
        public const string Msg_DataScope = "Please select a scope and at least one object.";
        public const string UnnecessaryImport = "The action needs no columns from a CSV file.";

        // The object picker's macro (ActionSource; see ActionProperties) and its menu texts.
        public const string OpenPickObjectsFromMacro = "PickObjectsFromMacro(";
        public const string EndMacro = ")";
        public const string MacroGetLoadedPages = "LoadedPages(";
        public const string MacroGetPageCount = "PageCount(";
        public const string Import = " from ";
        public const string CSV = "CSV";
        public const string Report = " from Report";
        public const string WorkItem = "Objects";
        public const string Objects = "Office 365 objects";
        public const string ADD = "Active Directory objects";
        public const string ExchangeMailBoxes = "Mailboxes";
        public const string Resources = "Resources";
        public const string OrganizationList = "Organizations";
        public const string Group = "Groups";
        public const string LifeCycle = "Life cycles";
        public const string LogState = "Log states";
        public const string CatchState = "Catch states";
        public const string Label = "Labels";

        // Inputs that the input window fills from the object itself, not from the user.
        public const string RDPNameUpdate = "RDPName";
        public const string eMailNameUpdate = "eMailName";

        // Licences: the licence windows' countries, and their queries on the licence targets
        // (a licence's plans joined by COMBINED_FEATURES_SEPERATOR; a user's licences as
        // "licence|plan,plan" joined by COMBINED_ENTITY_SEPERATOR).
        public const string ALL_COUNTRIES = "Keep usage location";
        public const string SUITABLE_COUNTRY = "Keep each user's usage location";
        public const string NAME = "Name";
        public const string PRODUCT_NAME = "ProductName";
        public const string COMPONENT = "Component";
        public const string PRIMARY_KEY = "UserPrincipalName";
        public const string EMAIL_DEFAULT = "PrimarySmtpAddress";
        public const string COMBINED_FEATURES_SEPERATOR = ",";
        public const string COMBINED_ENTITY_SEPERATOR = ";";
        public const string LIC_NAME_SEPERATOR = "|";
        public const string SNAPSHOT_QUERY = "SELECT [AccountSkuId] AS ProductName, [ServicePlans] AS Component FROM {0}";
        public const string LICENSE_DATA_SPECIFIC_USER = "SELECT [LicensePlans] AS Component FROM {0} WHERE [UserPrincipalName] = '{1}'";
        public const string LICENSE_DATA_SPECIFIC_USER_WITH_EMAIL = " OR [UserPrincipalName] = '{0}'";
        public const string LICENSE_DATA_SPECIFIC_USER_EXTENSION = " LIMIT 1";
        public const string LICENSE_ERROR = "No licence data was found for the user; refresh the data and try again.";

        // The report viewers.
        public const string NoRecords = "No of records: 0";
        public const string LastSyncDateTime = "Not synced yet !";
        public const string LastSyncOn = "Last synced time : ";
        public const string StatusStarting = "Starting...";
        public const string StatusGenerating = "Generating report...";
        public const string StatusDone = "Done";
        public const string LoadingRecords = "Loading records ";
        public const string OfTitle = " of ";
        /// <summary>The report the generation names when its data lacks columns.</summary>
        public const string MissingAtt = "Missing attributes";
        /// <summary>The object column of the actions whose objects can be imported from a CSV file.</summary>
        public const string EmailAddress = "EmailAddress";
        public const string Delete = "Delete";
        public const string Export = "Export";
        public const string BulkEditReportId = "BulkEdit";
        /// <summary>The column of a task row that holds its id.</summary>
        public const string LICENSEID = "TaskId";
        public const string PowershellDateFormat = "dd-MM-yyyy HH:mm:ss";
        public const string SharpPointDateFormat = "d/M/yyyy";
        public const string PowershellQueryFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
