using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GingerEx.Utilities
{
    /// <summary>
    /// A licence of the desktop app, as imported from its licence file, kept in LicenseDetails.json
    /// in the storage folder. Dates are written "d-MMM,yyyy" (e.g. "1-Jan,2025"). A Project licence
    /// applies to at most NumberOfDomains scopes (AppliedScopes); the others to every scope.
    /// </summary>
    public class LicenseDetail
    {
        private const string FileName = "LicenseDetails.json";
        public const string DateFormat = "d-MMM,yyyy";
        public const string ProjectLicenseType = "Project";
        public const string TrialLicenseType = "Trial";

        public string LicenseName { get; set; }
        public string MachineName { get; set; }
        public string LicenseType { get; set; }
        /// <summary>The licence's term, e.g. "30D" or "12M".</summary>
        public string Terms { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string SupportValidFrom { get; set; }
        public string SupportValidTo { get; set; }
        public string LicenseKey { get; set; }
        public int NumberOfDomains { get; set; }
        public List<string> AppliedScopes { get; set; } = new List<string>();

        [JsonIgnore]
        public string AppliedScopesStr => string.Join(", ", AppliedScopes);
        [JsonIgnore]
        public bool IsProductLicense => !string.IsNullOrEmpty(ValidFrom) && !string.IsNullOrEmpty(ValidTo);
        [JsonIgnore]
        public bool IsSupportLicense => !string.IsNullOrEmpty(SupportValidFrom) && !string.IsNullOrEmpty(SupportValidTo);
        [JsonIgnore]
        public bool IsTrialLicense => string.Equals(LicenseType, TrialLicenseType, StringComparison.OrdinalIgnoreCase);

        /// <summary>Valid, Expired or Not yet valid, by the licence's dates.</summary>
        [JsonIgnore]
        public string LicenseStatus
        {
            get
            {
                if (!IsProductLicense)
                {
                    return string.Empty;
                }
                DateTime today = DateTime.Today;
                return today < ParseDate(ValidFrom) ? "Not yet valid" : today > ParseDate(ValidTo) ? "Expired" : "Valid";
            }
        }

        public static DateTime ParseDate(string date)
        {
            return DateTime.ParseExact(date, DateFormat, CultureInfo.InvariantCulture);
        }

        public static List<LicenseDetail> Load()
        {
            lock (typeof(LicenseDetail))
            {
                return JsonStore.Load<LicenseDetail>(FileName);
            }
        }

        /// <summary>Adds the licence, or replaces the stored one of the same name.</summary>
        public static void Save(LicenseDetail license)
        {
            JsonStore.AddOrReplace(FileName, license, l => string.Equals(l.LicenseName, license.LicenseName, StringComparison.OrdinalIgnoreCase));
        }

        public static void RemoveLicense(string licenseName)
        {
            JsonStore.Remove<LicenseDetail>(FileName, l => string.Equals(l.LicenseName, licenseName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
