using PlannerAddIn.BE;

namespace GingerEx.Utilities
{
    public static class LicenseUtil
    {
        /// <summary>Set by the service: the licence checks are those of the Planner module.</summary>
        public static bool IsPlannerModule;

        /// <summary>
        /// Whether the account holds a valid trial licence of the Planner product (checked as
        /// ProductSetting checks it, with the licence service).
        /// </summary>
        public static bool IsTrialLicense(string office365Account, bool showMessage)
        {
            LicenseInfo licenseInfo;
            return ProductSetting.IsLicensedUser(office365Account, out licenseInfo, showMessage) && licenseInfo.IsTrialLicense;
        }
    }
}
