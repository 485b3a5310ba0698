namespace PlannerLib
{
    public static class Utility
    {
        /// <summary>The name of the list of the user's own tasks, shown among the plans but no plan of its own.</summary>
        public const string DisplayName_UserTasks = "User Tasks";
    }
}
