/*
 * Keeps a list of job actions and derives from it the status values that a bound view reads:
 * whether to show the panel, whether any action is running, and a header with the count. Adding or
 * removing builds a new list and assigns it through the Actions setter, so a changed reference is
 * what gets announced. After each change, UpdateActionStatus recomputes the derived values.
 */
using PlannerLib.UI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class ActionStatusModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty list in the constructor, so Count and Any work before the first add.
        /// </summary>
        private List<ActionData> _actions;

        private bool _showActionStatus;

        private bool _isProgress;

        private string _actionsHeader;


        /// <summary>
        /// The setter raises a change notice on every assignment, even when the same reference is
        /// assigned again.
        /// </summary>
        public List<ActionData> Actions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _actions; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _actions = value;
                OnPropertyChanged(nameof(Actions));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddActionData(ActionData actionData)
        {
            // Copies into a new list so that the Actions setter receives a new reference.
            // Inserting at index 0 keeps the newest action first.
            List<ActionData> actionDataNew = [.. Actions];
            actionDataNew.Insert(0, actionData);
            Actions = actionDataNew;
            UpdateActionStatus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveActionData(string jobId)
        {
            // Marks the process stopped before the action leaves the list.
            StopActionProcess(jobId);
            List<ActionData> actionDataNew = [.. Actions];
            // Removes every entry with this JobId, not just the first one.
            actionDataNew.RemoveAll(a => a.JobId == jobId);
            Actions = actionDataNew;
            UpdateActionStatus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopActionProcess(string jobId)
        {
            ActionData actionToStop = Actions.FirstOrDefault(a => a.JobId == jobId);
            // Does nothing to an action that has no ProcessInfo, but the status is still
            // recomputed.
            if (actionToStop != null && actionToStop.ProcessInfo != null)
            {
                actionToStop.ProcessInfo.IsProcessStopped = true;
                actionToStop.IsProgress = false;
            }
            UpdateActionStatus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateActionStatus()
        {
            ShowActionStatus = Actions.Count > 0 ? true : false;

            IsProgress = Actions.Any(a => a.IsProgress);

            // With three actions the header is "Actions (3)". With none it is empty, and
            // ShowActionStatus is false.
            ActionsHeader = Actions.Count > 0 ? "Actions (" + Actions.Count + ")" : "";
        }

        public bool ShowActionStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _showActionStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _showActionStatus = value;
                OnPropertyChanged(nameof(ShowActionStatus));
            }
        }

        public bool IsProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isProgress; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isProgress = value;
                OnPropertyChanged(nameof(IsProgress));
            }
        }

        public string ActionsHeader
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _actionsHeader; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _actionsHeader = value;
                OnPropertyChanged(nameof(ActionsHeader));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionStatusModel()
        {
            _actions = [];
            _actionsHeader = "";
        }
    }
}
