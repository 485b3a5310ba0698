using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;

namespace GingerEx.GExManagement
{
    /// <summary>
    /// Runs a SharePoint action as ActionManager runs a PowerShell one, in a remote session to the
    /// scope's SharePoint server (with the SharePoint snap-in), handing each object's row to the
    /// callback; a cancel (ActionThreadCancelled) stops it before the next object.
    /// </summary>
    public static class SharepointManager
    {
        public static bool ActionThreadCancelled = false;

        public static List<Dictionary<string, object>> ExecuteAction(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> objects, List<object> targetObjects, ActionUpdateDelegate callback)
        {
            return ActionManager.ExecuteAction(scope, actionSettings, objects, targetObjects, PowershellModule.Sharepoint, callback, () => ActionThreadCancelled);
        }
    }
}
