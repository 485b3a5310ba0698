using System.Collections.Generic;
using System.Linq;

namespace GingerEx.ExchAudit
{
    /// <summary>The Microsoft 365 admin roles the profile window assigns: the name each is shown by, and its directory role name.</summary>
    public static class AdminRoles
    {
        /// <summary>Shown name to role name ("Global Administrator" is assigned under its shown name).</summary>
        public static readonly Dictionary<string, string> RoleNameMappings = new Dictionary<string, string>
        {
            { "Billing Administrator", "Billing Administrator" },
            { "Exchange Administrator", "Exchange Service Administrator" },
            { "Password Administrator", "Helpdesk Administrator" },
            { "Skype for Business Administrator", "Lync Service Administrator" },
            { "Service Administrator", "Service Support Administrator" },
            { "SharePoint Administrator", "SharePoint Service Administrator" },
            { "User Management Administrator", "User Account Administrator" }
        };

        /// <summary>Role name to shown name.</summary>
        public static readonly Dictionary<string, string> DisplayNameMappings = RoleNameMappings.ToDictionary(m => m.Value, m => m.Key);

        static AdminRoles()
        {
            DisplayNameMappings["Global Administrator"] = "Global Administrator";
        }
    }
}
