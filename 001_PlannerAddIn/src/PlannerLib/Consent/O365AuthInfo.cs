using System;
using Newtonsoft.Json;
using PlannerAddIn.BE;

namespace PlannerLib.Consent
{
    /// <summary>
    /// The signed-in Office 365 account and its Graph tokens. The sign-in is kept as
    /// PM_SignIn.json in Common.GetStoragePath(), so the service and a later start of the desktop
    /// app use the account the user last signed in with.
    /// </summary>
    public class O365AuthInfo
    {
        public string Office365Account { get; set; }
        public string OrganizationName { get; set; }
        public string TenantName { get; set; }
        public string DisplayName { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>When the access token expires, in UTC.</summary>
        public DateTime ValidTo { get; set; }

        /// <summary>The organisation's Planner web address (appSettings key "PlannerWebAddress").</summary>
        [JsonIgnore]
        public string UrlPrefix => Common.GetSetting("PlannerWebAddress", "https://tasks.office.com/") + OrganizationName + "/Home/";

        /// <summary>The stored sign-in, or null when there is none.</summary>
        public static O365AuthInfo Load()
        {
            return Common.ReadSettings<O365AuthInfo>("PM_SignIn.json");
        }

        /// <summary>Stores the sign-in; null removes the stored one (sign-out).</summary>
        public static void Save(O365AuthInfo loginInfo)
        {
            Common.WriteSettings("PM_SignIn.json", loginInfo);
        }
    }
}
