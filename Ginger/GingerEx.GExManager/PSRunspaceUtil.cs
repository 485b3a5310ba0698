using ElreVan.Utilities;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace GingerEx.GExManager
{
    /// <summary>
    /// PowerShell sessions to a scope's services, and the connection checks of the scope windows.
    /// Office 365 modules sign in with the scope's Office 365 account; the on-premises Exchange
    /// and SharePoint sessions are remote ones to the scope's server, with its account (none: the
    /// program's own Windows account); the AD cmdlets reach the scope's domain controller.
    /// </summary>
    public static class PSRunspaceUtil
    {
        public const string ExchangeShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        public const string PowerShellShellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
        public const string SharePointSnapIn = "Microsoft.SharePoint.PowerShell";

        /// <summary>The account as a PowerShell credential, or null without a user name.</summary>
        public static PSCredential GetCredential(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }
            SecureString securePassword = new SecureString();
            foreach (char c in password ?? string.Empty)
            {
                securePassword.AppendChar(c);
            }
            return new PSCredential(userName, securePassword);
        }

        /// <summary>A PowerShell session for the scope, connected to the module's service. The caller disposes it.</summary>
        public static PowerShell OpenSession(ScopeConfig scope, PowershellModule module)
        {
            PowerShell ps = PowerShell.Create();
            try
            {
                switch (module)
                {
                    case PowershellModule.MSOnline:
                    case PowershellModule.MSOnlineModule:
                    case PowershellModule.Office365:
                        Run(ps, "Import-Module", "MSOnline");
                        Run(ps, "Connect-MsolService", null, "Credential", GetCredential(scope.Office365Account, scope.Office365Password));
                        break;
                    case PowershellModule.AzureAD:
                    case PowershellModule.AzureADModule:
                    case PowershellModule.AzureADPreview:
                        Run(ps, "Import-Module", "AzureAD");
                        Run(ps, "Connect-AzureAD", null, "Credential", GetCredential(scope.Office365Account, scope.Office365Password));
                        break;
                    case PowershellModule.Exchange_Online:
                    case PowershellModule.ExchangeOnlineModule:
                        Run(ps, "Import-Module", "ExchangeOnlineManagement");
                        Run(ps, "Connect-ExchangeOnline", null, "Credential", GetCredential(scope.Office365Account, scope.Office365Password), "ShowBanner", false);
                        break;
                    case PowershellModule.Exchange:
                    case PowershellModule.Exchange_On_Prem:
                    case PowershellModule.ExchangeModule:
                    case PowershellModule.Exchange_Setup:
                        WSManConnectionInfo exchange = new WSManConnectionInfo(new Uri("http://" + scope.ExchangeServer + "/PowerShell/"), ExchangeShellUri, GetCredential(scope.UserName, scope.Password));
                        exchange.AuthenticationMechanism = scope.IsBasicAuthentication ? AuthenticationMechanism.Basic : AuthenticationMechanism.Kerberos;
                        ps.Runspace = RunspaceFactory.CreateRunspace(exchange);
                        ps.Runspace.Open();
                        break;
                    case PowershellModule.Active_Directory:
                        Run(ps, "Import-Module", "ActiveDirectory");
                        // The AD cmdlets reach the scope's domain controller (a Hybrid scope's global catalog) with its account.
                        Run(ps, "Set-Variable", "PSDefaultParameterValues", "Value", new Hashtable
                        {
                            { "*-AD*:Server", string.IsNullOrEmpty(scope.DCName) ? scope.GlobalCatalogServer : scope.DCName },
                            { "*-AD*:Credential", GetCredential(scope.UserName, scope.Password) }
                        });
                        break;
                    case PowershellModule.Sharepoint:
                        WSManConnectionInfo sharePoint = new WSManConnectionInfo(new Uri("http://" + scope.SharePointServer + ":5985/wsman"), PowerShellShellUri, GetCredential(scope.UserName, scope.Password));
                        sharePoint.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
                        ps.Runspace = RunspaceFactory.CreateRunspace(sharePoint);
                        ps.Runspace.Open();
                        Run(ps, "Add-PSSnapin", SharePointSnapIn);
                        break;
                }
                return ps;
            }
            catch
            {
                ps.Dispose();
                throw;
            }
        }

        /// <summary>Runs one command (a first argument, then parameter names and values) and gives its output.</summary>
        public static System.Collections.ObjectModel.Collection<PSObject> Run(PowerShell ps, string command, object argument, params object[] parameters)
        {
            ps.Commands.Clear();
            ps.AddCommand(command);
            if (argument != null)
            {
                ps.AddArgument(argument);
            }
            for (int i = 0; i < parameters.Length; i += 2)
            {
                ps.AddParameter((string)parameters[i], parameters[i + 1]);
            }
            return ps.Invoke();
        }

        /// <summary>Signs in to Office 365 (Azure AD) with the scope's account.</summary>
        public static bool CheckOffice365Connection(ref ScopeConfig scope, ref string message)
        {
            return Check(scope, PowershellModule.AzureAD, "Get-AzureADUser", "Connected to Office 365 as " + scope.Office365Account + ".", ref message);
        }

        /// <summary>Opens a remote session to the scope's Exchange server.</summary>
        public static bool CheckExchangeServerConnection(ScopeConfig scope, ref string message)
        {
            return Check(scope, PowershellModule.Exchange_On_Prem, "Get-OrganizationConfig", "Connected to Exchange server " + scope.ExchangeServer + ".", ref message);
        }

        /// <summary>Reaches the scope's domain controller (DCName) with its account.</summary>
        public static bool CheckADServerConnection(ScopeConfig scope, ref string message)
        {
            return Check(scope, PowershellModule.Active_Directory, "Get-ADDomainController", "Connected to domain controller " + scope.DCName + ".", ref message, "Server", scope.DCName, "Credential", GetCredential(scope.UserName, scope.Password));
        }

        /// <summary>Opens a remote session to the scope's SharePoint server and reads its farm.</summary>
        public static bool CheckSharePointServerConnection(ScopeConfig scope, ref string message)
        {
            return Check(scope, PowershellModule.Sharepoint, "Get-SPFarm", "Connected to SharePoint server " + scope.SharePointServer + ".", ref message);
        }

        private static bool Check(ScopeConfig scope, PowershellModule module, string command, string success, ref string message, params object[] parameters)
        {
            try
            {
                using (PowerShell ps = OpenSession(scope, module))
                {
                    Run(ps, command, null, parameters);
                    message = ps.HadErrors ? ps.Streams.Error.First().ToString() : success;
                    return !ps.HadErrors;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                message = ex.Message;
                return false;
            }
        }
    }
}
