using GingerEx.ExchAudit;
using GingerEx.Settings;
using System.Collections.Generic;
using ValtaDex.UtilityUI;
using ValtaDex.UtilityUI.ActionUI;
using ValtaDex.UtilityUI.CustomAction;

namespace ValtaDex
{
    /// <summary>
    /// Runs an admin action from its tile (O365Admin, O365Videos), as the report viewer runs one on its rows:
    /// the scope and the objects are chosen in ActionSource, the inputs asked for by ActionSettingsUtil, and
    /// ActionPerformer runs it.
    /// </summary>
    public static class ActionUtil
    {
        /// <summary>The tile's key: the action's id (a shipped action is known by its name).</summary>
        public static void ExecuteAction(string actionId)
        {
            ActionSettings actionSettings = ActionSettings.GetActionSetting(actionId);
            if (actionSettings == null)
            {
                return;
            }
            ActionSource actionSource = new ActionSource(actionSettings);
            if (actionSource.ShowDialog() != true)
            {
                return;
            }
            ScopeConfig scope = actionSource.GetSelectedScope();
            List<Dictionary<string, string>> selectedObjects = actionSource.GetSelectedObj();
            List<object> requiredInputs = ActionSettingsUtil.GetRequiredObjectSettings(scope, actionSettings, selectedObjects, null);
            if (requiredInputs.Count == 0)
            {
                return;
            }
            // An action that needs no report rows reads its objects from its first input (a CSV's rows), as
            // does one whose window picks them when none were picked here (the video upload's channels).
            if ((!actionSettings.IsInputRequired || selectedObjects.Count == 0) && requiredInputs[0] is List<Dictionary<string, string>> inputObjects)
            {
                selectedObjects = inputObjects;
            }
            new ActionPerformer(scope, actionSettings, selectedObjects, requiredInputs).ShowDialog();
        }
    }
}
