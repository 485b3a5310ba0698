namespace GingerEx
{
    /// <summary>A value given for one of a report's input macros.</summary>
    public class GExArgument
    {
        public string Macro { get; set; }
        public string Value { get; set; }
    }
}
