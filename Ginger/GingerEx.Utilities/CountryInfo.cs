using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GingerEx.Utilities
{
    /// <summary>A country a user's licences can be used in (a user's usage location), by its two-letter code.</summary>
    public class CountryInfo
    {
        public string CountryName { get; set; }
        public string CountryShortName { get; set; }

        /// <summary>The countries the system knows, by name.</summary>
        public static List<CountryInfo> Load()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new RegionInfo(c.Name)).Where(r => r.TwoLetterISORegionName.Length == 2)
                .GroupBy(r => r.TwoLetterISORegionName).Select(g => new CountryInfo { CountryName = g.First().EnglishName, CountryShortName = g.Key }).OrderBy(c => c.CountryName).ToList();
        }
    }
}
