using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;

namespace GingerEx.Utilities
{
    public static class NetworkUtil
    {
        /// <summary>Whether PowerShell has the AzureAD module, which Office 365 scopes need.</summary>
        public static bool IsADAzurePowerShellModuleInstalled()
        {
            return IsModuleAvailable("AzureAD");
        }

        /// <summary>Whether PowerShell has the SharePoint Online module.</summary>
        public static bool IsSharePointOnlineModuleInstalled()
        {
            return IsModuleAvailable("Microsoft.Online.SharePoint.PowerShell");
        }

        /// <summary>The host's full DNS name, or the name as given when it does not resolve.</summary>
        public static string ResolveHostName(string hostName)
        {
            try
            {
                return Dns.GetHostEntry(hostName).HostName;
            }
            catch (Exception)
            {
                return hostName;
            }
        }

        /// <summary>Whether Microsoft Edge has the Gantt chart extension.</summary>
        public static bool IsMSEdgeGanttExtensionInstalled()
        {
            return IsMSEdgeExtensionInstalled("nmokhikodnenkpkebmjgdbjppdlhgmfm");
        }

        /// <summary>Whether Microsoft Edge has the Power BI extension.</summary>
        public static bool IsMSEdgePowerBIExtensionInstalled()
        {
            return IsMSEdgeExtensionInstalled("appgocplghinjddichmeamddckeehdpj");
        }

        /// <summary>Whether Microsoft Edge has the Planner extension.</summary>
        public static bool IsMSEdgePMExtensionInstalled()
        {
            return IsMSEdgeExtensionInstalled("bhimlobpmjihalblnfmkkahdnibdpcgd");
        }

        private static bool IsMSEdgeExtensionInstalled(string extensionId)
        {
            return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Edge", "User Data", "Default", "Extensions", extensionId));
        }

        private static bool IsModuleAvailable(string name)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                return ps.AddCommand("Get-Module").AddParameter("ListAvailable").AddParameter("Name", name).Invoke().Any();
            }
        }
    }
}
