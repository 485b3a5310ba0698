namespace GingerEx.Utilities
{
    public enum TimeFormat
    {
        Seconds,
        Minutes,
        Hours,
        Days,
        /// <summary>
        /// minute is a separate member from Minutes, with its own value.
        /// </summary>
        minute
    }
}
