namespace PlannerLib.UI
{
    /// <summary>A variable cell of a workbook that the Input window asks for before the rows are read.</summary>
    public class InputDetail
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The kind of value, as the reader names it ("Number", "NUMBER", "Date", "DateTime" ...).</summary>
        public string Type { get; set; }
        public object Value { get; set; }
        public string Excel_CellAddress { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>The kinds of value InputUI offers an editor for; others get a text box.</summary>
    public static class IudConstants
    {
        public const string WHOLE_NUMBER = "Number";
        public const string DATE = "Date";
        public const string DATE_TIME = "DateTime";
    }

    /// <summary>Name prefixes of the Input window's editors.</summary>
    public static class StringsConstants
    {
        public const string inputName = "inputNumber_";
        public const string inputDateName = "inputDate_";
        public const string inputTextName = "inputText_";
    }
}
