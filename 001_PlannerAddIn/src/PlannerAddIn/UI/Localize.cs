namespace PlannerAddIn.UI
{
    /// <summary>The texts of the picker windows.</summary>
    public static class Localize
    {
        public const string str_SelectTask = "Select Bucket";
        public const string str_SelectAssignee = "Select Assignees";
        public const string str_SelectStatus = "Select Progress";
        public const string str_Export = "Export";
        public const string str_export = "export";
        /// <summary>{0} is the file type.</summary>
        public const string str_Import = "Import {0}";
        public const string str_import = "import";
        /// <summary>{0} is the list of plans, {1} what is done with the plan.</summary>
        public const string str_PickPlanFromAllOF = "Pick a plan from {0} to {1}";
        public const string str_MyPlans = "my plans";
        public const string str_SelectStartData = "Select Start and Due Dates";
        public const string str_SelectCategories = "Select Labels";
        public const string str_Error = "Error";
        public const string str_Info = "Information";
        public const string str_PleaseSelectData = "Please make a selection.";
        public const string str_NoNeed = "Not needed";
        public const string str_SelectADate = "Select a date";
    }

    public static class CurrentEnv
    {
        public const string CSV_EXT = "CSV";
    }

    public static class ResourceString
    {
        public const string AddInMsgTitle = "Planner";
    }
}
