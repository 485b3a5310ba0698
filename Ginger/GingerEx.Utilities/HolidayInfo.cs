using System;

namespace GingerEx.Utilities
{
    /// <summary>A holiday of a holiday list read from a CSV file (the importer parses into Date).</summary>
    public class HolidayInfo
    {
        public DateTime Date;
        public DateTime? EndDate { get; set; }
        public string Holiday { get; set; }
    }
}
