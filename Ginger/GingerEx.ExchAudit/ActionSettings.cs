using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GingerEx.ExchAudit
{
    /// <summary>
    /// An admin action: what it runs (ActionQuery, through PSModule) on the objects of a report,
    /// each known by its ObjectIDColumn. The built-in actions ship with the program as
    /// ActionSettings.json; the user's custom actions and changed actions (favourites) are kept in
    /// UserActions.json in the storage folder and stand over the shipped ones of the same id.
    /// </summary>
    public class ActionSettings
    {
        private const string FileName = "ActionSettings.json";
        private const string UserActionsFileName = "UserActions.json";

        /// <summary>Names of the report viewer's own actions (toolbar buttons).</summary>
        public const string TOOLBAR_ACTION = "Toolbar Action";
        public const string ADDREMOVECOLUMNSBUTTON = "Add or Remove Columns";
        public const string OPENMAILBUTTON = "Open Mail";
        public const string SENDMAILBUTTON = "Send Mail";
        public const string SYNCTASKSBUTTON = "Sync Tasks";
        public const string PIT_ENDED_BUTTON = "PIT Ended";
        public const string THISPIT_BUTTON = "This PIT";

        private string actionID;

        /// <summary>An action saved without an id (a custom action) is known by its name.</summary>
        public string ActionID
        {
            get { return actionID ?? ActionName; }
            set { actionID = value; }
        }

        public string ActionName { get; set; }
        public string Category { get; set; } = string.Empty;
        /// <summary>The script a custom or plain action runs for each object: "{0}" is the object, "{Name}" an input.</summary>
        public string ActionQuery { get; set; }
        public Feature Feature { get; set; }
        public ScopeType ScopeType { get; set; }
        public PowershellModule PSModule { get; set; }
        /// <summary>The report column that identifies an object (a custom action's objects are known by "Key").</summary>
        public string ObjectIDColumn { get; set; } = "Key";
        public string ConfirmMsg { get; set; }
        public bool IsBulkAction { get; set; }
        public bool IsCustomAction { get; set; }
        public bool IsDoubleClickAction { get; set; }
        public bool IsFavouriteAction { get; set; }
        /// <summary>The action runs on rows selected in a report (else its inputs give the objects).</summary>
        public bool IsInputRequired { get; set; } = true;
        /// <summary>The targets whose objects are read again after the action.</summary>
        public List<string> UpdateTargets { get; set; } = new List<string>();

        /// <summary>The inputs the action asks for: each "{Name}" of its query but "{0}", by name, in order.</summary>
        public List<string> GetReportInputs()
        {
            return Regex.Matches(ActionQuery ?? string.Empty, @"\{([^{}]+)\}").Cast<Match>().Select(m => m.Groups[1].Value).Where(n => n != "0").Distinct().ToList();
        }

        /// <summary>The shipped actions, with the user's actions standing over those of the same id.</summary>
        public static List<ActionSettings> Load()
        {
            return JsonStore.LoadOverShipped<ActionSettings>(FileName, UserActionsFileName, action => action.ActionID);
        }

        /// <summary>The action with this id, or null.</summary>
        public static ActionSettings GetActionSetting(string actionId)
        {
            return Load().FirstOrDefault(action => IsAction(action, actionId));
        }

        /// <summary>Keeps the action as the user's: a new one is added, one of the same id replaced.</summary>
        public static void Update(ActionSettings action)
        {
            JsonStore.AddOrReplace(UserActionsFileName, action, userAction => IsAction(userAction, action.ActionID));
        }

        /// <summary>Removes the user's action of this id (a shipped action stays).</summary>
        public static void Remove(string actionId)
        {
            JsonStore.Remove<ActionSettings>(UserActionsFileName, userAction => IsAction(userAction, actionId));
        }

        private static bool IsAction(ActionSettings action, string actionId)
        {
            return string.Equals(action.ActionID, actionId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
