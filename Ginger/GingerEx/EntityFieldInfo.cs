namespace GingerEx
{
    /// <summary>Names of the report columns and selected-object fields the report viewer reads.</summary>
    public static class EntityFieldInfo
    {
        /// <summary>The field of a selected object that holds its id (the value of the action's
        /// ObjectIDColumn); the action's confirmation list (MessageListModal) shows it.</summary>
        public const string Flag_key = "username";
        /// <summary>The task report's comment columns: showing one needs the tasks' comments synced.</summary>
        public const string Flag_description_col_name = "PlannerCommentsCount";
        public const string Flag_descriptionHdr_col_name = "TaskModifiedCommentRequired";
    }
}
