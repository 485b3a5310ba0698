using ElreVan.Utilities;
using GingerEx.GExManager;
using GingerEx.Utilities;
using System;
using System.Linq;
using System.Management.Automation;

namespace GingerEx.Settings
{
    /// <summary>
    /// Signs in to an AD domain through one of its domain controllers (or global catalog servers)
    /// and reads the domain, which names the scope.
    /// </summary>
    public static class CheckADAuthentication
    {
        /// <summary>
        /// Signs in to the domain at dcName. The domain's DNS name becomes the organisation, the
        /// server's host name the DC, and the account "DOMAIN\name".
        /// </summary>
        public static bool IsAuthenticatedADScope(ref string organizationName, ref string dcName, ref string userName, string password, ref string message)
        {
            PSObject domain = GetDomain(ref dcName, userName, password, ref message);
            if (domain == null)
            {
                return false;
            }
            organizationName = domain.Properties["DNSRoot"].Value.ToString();
            if (!string.IsNullOrEmpty(userName))
            {
                userName = domain.Properties["NetBIOSName"].Value + "\\" + StringResolver.GetDomainResolvedUserName(userName);
            }
            message = "Signed in to " + organizationName + ".";
            return true;
        }

        /// <summary>Signs in to the domain at the global catalog server, which becomes its host name; the domain names the organisation.</summary>
        public static bool IsAuthenticatedExchScope(ref string globalCatalogServer, string userName, string password, ref string organizationName, ref string message)
        {
            PSObject domain = GetDomain(ref globalCatalogServer, userName, password, ref message);
            if (domain == null)
            {
                return false;
            }
            organizationName = domain.Properties["DNSRoot"].Value.ToString();
            message = "Signed in to " + organizationName + ".";
            return true;
        }

        public static bool IsAuthenticatedExchScope(ref ScopeConfig scope, out string message)
        {
            message = string.Empty;
            return IsAuthenticatedExchScope(ref scope.GlobalCatalogServer, scope.UserName, scope.Password, ref scope.OrganizationName, ref message);
        }

        /// <summary>The server's domain, read in one session with the server's host name, which takes the server's place; null, with why, when either fails.</summary>
        private static PSObject GetDomain(ref string server, string userName, string password, ref string message)
        {
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    PSCredential credential = PSRunspaceUtil.GetCredential(userName, password);
                    PSRunspaceUtil.Run(ps, "Import-Module", "ActiveDirectory");
                    PSObject domain = PSRunspaceUtil.Run(ps, "Get-ADDomain", null, "Server", server, "Credential", credential).First();
                    server = PSRunspaceUtil.Run(ps, "Get-ADDomainController", null, "Server", server, "Credential", credential).First().Properties["HostName"].Value.ToString();
                    return domain;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                message = ex.Message;
                return null;
            }
        }
    }
}
