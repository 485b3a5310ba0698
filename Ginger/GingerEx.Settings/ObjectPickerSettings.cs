using System.Collections.Generic;

namespace GingerEx.Settings
{
    /// <summary>What the object picker searches (a target's view, by SearchColumn) and gives back (ReturnColumn).</summary>
    public class ObjectPickerSettings
    {
        public string Target { get; set; }
        public string ReturnColumn { get; set; }
        public List<string> SearchColumn { get; set; } = new List<string>();
        public bool isMultiSelect { get; set; }
    }
}
