namespace PlannerLib
{
    public static class PMConstants
    {
        public static class PMCustomField
        {
            /// <summary>
            /// The field types of a plan's custom field settings, as the task windows show them
            /// (the same names UcAddTask switches on).
            /// </summary>
            public static class Types
            {
                public const string BOOLEAN = "Boolean";
                public const string LABEL = "text";
                public const string MEMO = "textarea";
                public const string DATETIME = "date";
                public const string TIMESTAMP = "time";
                public const string INTEGER = "int";
                public const string DECIMAL = "float";
                public const string LINK = "assignee";
                public const string DROPDOWN = "select";
            }
        }
    }
}
