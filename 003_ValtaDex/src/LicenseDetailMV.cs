/*
 * Carries one license's details as settable string properties, with no validation or parsing.
 */
namespace ValtaDex
{
    public class LicenseDetailMV
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseTerms { get; set; }
        public string AppliedScopes { get; set; }
        /// <summary>
        /// Dates are kept as text, so nothing here checks that ValidFrom precedes ValidTo.
        /// </summary>
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string Support { get; set; }
        public string LicenseStatus { get; set; }
    }
}
