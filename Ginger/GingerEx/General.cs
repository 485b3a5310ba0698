namespace GingerEx
{
    /// <summary>Names the import window and the reports share.</summary>
    public static class General
    {
        /// <summary>What a line break inside a value becomes in a printed report.</summary>
        public const string REPROT_NEW_LINE_REPLACE_CHAR = "; ";
        /// <summary>A JIRA report whose query holds this (an SQL comment) also gets the Gantt, share, calendar and scheduler buttons.</summary>
        public const string Jira_Report_GantChart_Query = "/*GanttChart*/";

        /// <summary>The fields of a work item of the task lists (their names as written).</summary>
        public static class TaskItem
        {
            public const string Dependency = "Dependency";
            public const string DevDescription = "DevDescription";
            public const string AOAppArea = "AOAppArea";
            public const string ParentId = "ParentId";
            public const string AlmId = "AlmId";
        }

        /// <summary>The task workbook the import reads: the sheet the Planner export writes (ExportForm).</summary>
        public static class TaskExcel
        {
            public const string ImportGingerExcel = "ImportGingerExcel";
            public const string DefaultSheetName = "TasksTemplate";
        }

        /// <summary>The Trello imports and the sheets of a Trello workbook.</summary>
        public static class TrelloExcel
        {
            public const string TrelloJsonImport = "TrelloJsonImport";
            public const string TrelloExcelImport = "TrelloExcelImport";
            public const string CardDetailsSheet = "Cards";
            public const string CardActivitiesSheet = "Checklists";
        }
    }
}
