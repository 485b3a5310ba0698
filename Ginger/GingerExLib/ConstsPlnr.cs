using PlannerAddIn.BE;

namespace GingerExLib
{
    /// <summary>
    /// The names the Planner actions of the report page use (PlannerActionUtil): the actions as the
    /// report menus name them, the keys of PlannerManager's result rows, and the PlannerTask
    /// target's columns that an action changes before Planner confirms it.
    /// </summary>
    public static class ConstsPlnr
    {
        // Actions, as PlannerAction's menu names them.
        public const string Bucket = "Update Bucket";
        public const string Progress = "Update Percentile";
        public const string Assignment = "Update Member";
        public const string ChangeDueDate = "Update Due Date";
        public const string ChangeCategories = "Update Category";
        public const string DeleteTask = "Delete Task";
        public const string CommentTask = "Comment Task";
        public const string ViewHistory = "View History";

        // Result rows.
        public const string ActionResult = Constants_Headers.StatusHeader;
        public const string ResultTaskId = Constants_Headers.IdHeader;
        public const string ExtendedActionResult = Constants_Headers.DetailsHeader;
        /// <summary>Result keys with this prefix are not shown as columns.</summary>
        public const string ExtendedResultKeyPrefix = "Ext_";
        public const string ErrorResultPrefix = "Error";
        /// <summary>The ActionResult of the one result row an action that failed as a whole gives.</summary>
        public const string GeneralErrorGuid = "5b0e5f63-3c43-4b8e-9a55-2f0f7a1f0e01";

        // The PlannerTask target and its columns.
        public const string StoreTaskInfo = "PlannerTask";
        public const string TaskId = "TaskId";
        public const string TaskStartDate = "StartDateTime";
        public const string TaskDueDate = "DueDateTime";
        public const string BucketName = "BucketName";
        public const string TaskStatus = "PercentCompleted";
        public const string TaskStatus_Completed = "Completed";
        public const string TaskStatus_InProgress = "In progress";
        public const string TaskStatus_NotStarted = "Not started";
        public const string Assignees = "AssignedToTaskBoardFormat";
        public const string Categories = "Categories";
        public const string Delimiter = "\"";
        public const string SqlQueryEnd = ";";
    }
}
