/*
 * Matches strings ordinally ignoring case; null equals only null.
 */
using System;
using System.Collections.Generic;

namespace ElreVan.Collections.Generic
{
    /// <summary>Compares strings ignoring case (e-mail addresses, names).</summary>
    public class ElreVanIEqualityStringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            // Null gets hash 0 instead of reaching the framework comparer, which rejects it.
            return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
