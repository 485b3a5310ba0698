namespace GingerEx.Utilities
{
    /// <summary>The separators of a report input macro's options and of the values a report input gives.</summary>
    public static class Delimiters
    {
        /// <summary>Between the entries of a macro option (e.g. a source list "Source: a#b") and of a multi-value input.</summary>
        public const string ParameterSeperator = "#";
        /// <summary>Between the values an input gives to the report (an SQL list's items, picked names).</summary>
        public const string ListSeperator = ",";
        /// <summary>Starts a macro option that lists file types.</summary>
        public const string TagPrefix = "Tag:";
    }

    /// <summary>The text of true in a boolean report input, lowercased.</summary>
    public static class BoolVal
    {
        public const string True = "true";
    }
}
