namespace GingerEx.Utilities
{
    /// <summary>Captions of the planning reports' quick-action buttons (their action names are "WeekPlan" and "AssignToUser").</summary>
    public static class GlobalTexts
    {
        public const string WeekPlan = "Week Plan";
        public const string AssignToUser = "Assign To User";
    }
}
