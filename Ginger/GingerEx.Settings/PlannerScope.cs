using PlannerLib.Consent;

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
    }
}
