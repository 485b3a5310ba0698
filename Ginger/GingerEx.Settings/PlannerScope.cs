using PlannerAddIn.BE;
using PlannerLib.Consent;
using System.Collections.Generic;

namespace GingerEx.Settings
{
    /// <summary>The Planner scope of the signed-in account.</summary>
    public static class PlannerScope
    {
        /// <summary>The organisation and account of the stored sign-in, or null when no one is signed in.</summary>
        public static ScopeConfig GetCurrentScope()
        {
            O365AuthInfo loginInfo = GraphApi.LoginInfo;
            return loginInfo == null ? null : new ScopeConfig { OrganizationName = loginInfo.OrganizationName, Office365Account = loginInfo.Office365Account };
        }

        /// <summary>The Planner scopes: the signed-in account's, or none.</summary>
        public static List<ScopeConfig> Load()
        {
            ScopeConfig scope = GetCurrentScope();
            return scope == null ? new List<ScopeConfig>() : new List<ScopeConfig> { scope };
        }

        /// <summary>Signs in to Planner (the interactive sign-in) and keeps the sign-in.</summary>
        public static void LogintoPlanner()
        {
            GraphApi.LoginInfo = AuthenticationHelper.GetTokenForUser();
        }

        /// <summary>Forgets the stored sign-in.</summary>
        public static void SignOutPlanner()
        {
            O365AuthInfo.Save(null);
            GraphApi.LoginInfo = null;
        }

        /// <summary>Why the signed-in account may not use Planner (its licence), or empty when it may or no one is signed in.</summary>
        public static string CheckLicenseMessage()
        {
            ScopeConfig scope = GetCurrentScope();
            LicenseInfo licenseInfo;
            if (scope == null || ProductSetting.IsLicensedUser(scope.Office365Account, out licenseInfo, false))
            {
                return string.Empty;
            }
            return licenseInfo?.LicenseMessage ?? string.Empty;
        }
    }
}
