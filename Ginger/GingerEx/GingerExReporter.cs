/*
 * Lists the DNS host names of the Exchange servers in a scope's Active Directory by running
 * Get-ADObject in its own PowerShell instance with the scope's credentials.
 */
using GingerEx.GExManager;
using GingerEx.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace GingerEx
{
    public static class GingerExReporter
    {
        /// <summary>The Exchange servers registered in the scope's AD, read through its global catalog server.</summary>
        public static List<string> GetAllExchangeServers(ScopeConfig scope)
        {
            // ToList runs inside this block, so the list is complete before the instance is
            // disposed.
            using (PowerShell ps = PowerShell.Create())
            {
                // Imported first on the same instance, since Get-ADObject comes from this module.
                PSRunspaceUtil.Run(ps, "Import-Module", "ActiveDirectory");
                // The LDAP filter keeps only objects of class msExchExchangeServer, read from the
                // scope's global catalog server.
                return PSRunspaceUtil.Run(ps, "Get-ADObject", null, "LDAPFilter", "(objectClass=msExchExchangeServer)", "Server", scope.GlobalCatalogServer, "Credential", PSRunspaceUtil.GetCredential(scope.UserName, scope.Password))
                    .Select(server => server.Properties["DNSHostName"].Value.ToString()).ToList();
            }
        }
    }
}
