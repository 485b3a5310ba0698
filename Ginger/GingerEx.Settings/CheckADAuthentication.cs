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
            PSObject domain = GetDomain(dcName, userName, password, ref message);
            if (domain == null)
            {
                return false;
            }
            organizationName = domain.Properties["DNSRoot"].Value.ToString();
            dcName = GetHostName(dcName, userName, password);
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
            PSObject domain = GetDomain(globalCatalogServer, userName, password, ref message);
            if (domain == null)
            {
                return false;
            }
            organizationName = domain.Properties["DNSRoot"].Value.ToString();
            globalCatalogServer = GetHostName(globalCatalogServer, userName, password);
            message = "Signed in to " + organizationName + ".";
            return true;
        }

        public static bool IsAuthenticatedExchScope(ref ScopeConfig scope, out string message)
        {
            message = string.Empty;
            return IsAuthenticatedExchScope(ref scope.GlobalCatalogServer, scope.UserName, scope.Password, ref scope.OrganizationName, ref message);
        }

        private static PSObject GetDomain(string server, string userName, string password, ref string message)
        {
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    PSRunspaceUtil.Run(ps, "Import-Module", "ActiveDirectory");
                    return PSRunspaceUtil.Run(ps, "Get-ADDomain", null, "Server", server, "Credential", PSRunspaceUtil.GetCredential(userName, password)).First();
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                message = ex.Message;
                return null;
            }
        }

        private static string GetHostName(string server, string userName, string password)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                PSRunspaceUtil.Run(ps, "Import-Module", "ActiveDirectory");
                return PSRunspaceUtil.Run(ps, "Get-ADDomainController", null, "Server", server, "Credential", PSRunspaceUtil.GetCredential(userName, password)).First().Properties["HostName"].Value.ToString();
            }
        }
    }
}
