using ObjectPicker;
using System;

namespace GingerEx
{
    public static partial class Requester
    {
        /// <summary>
        /// The kinds of directory object an input macro names ("users", "Group", "contacts",
        /// "computers", "all" ...; any case, singular or plural); all kinds for another name.
        /// </summary>
        public static ScopeFilter GetScopeFilter(string objectKind)
        {
            string name = (objectKind ?? string.Empty).Trim();
            ScopeFilter filter;
            return Enum.TryParse(name, true, out filter) || Enum.TryParse(name + "s", true, out filter) ? filter : ScopeFilter.All;
        }
    }
}
