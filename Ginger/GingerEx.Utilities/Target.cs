namespace GingerEx.Utilities
{
    /// <summary>The kinds of object that data is synced and reported for; each has its table.</summary>
    public enum Target
    {
        PlannerTask
    }
}
