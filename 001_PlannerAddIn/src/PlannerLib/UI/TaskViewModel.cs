/*
 * Backs a view for editing a Planner task. It holds the task, its details and its checklist as a
 * bindable collection, and sends checklist edits to the service through GraphApi.
 * GetChecklistUiValue turns the UI checklist and the last-saved details into the checklist update
 * that the promote and remove operations send, and each of those then replaces CurrentTdw with the
 * details the service returns. Service calls run on the thread pool through Task.Run, while the
 * item's IsUpdating flag and "checkLists" change notifications keep the view in step. CurrentTw
 * and CurrentTdw must be set before any checklist method runs.
 */
using log4net;
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using static PlannerAddIn.BE.OutlookItemExtension;


namespace PlannerLib.UI
{
    public class TaskViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing store for checkLists; assigning it directly skips the change notification that
        /// the property raises.
        /// </summary>
        public ObservableCollection<ChecklistItem> _ckLists;

        /// <summary>
        /// Starts as an empty list, created by the constructor.
        /// </summary>
        public List<Plan> _allPlans;
        /// <summary>
        /// The task being edited. Its PlanId and BucketId place promoted items, and its Id and
        /// Title form the reference added to a new subtask.
        /// </summary>
        public PlannerTask2 CurrentTw
        {
            get; set;
        }
        /// <summary>
        /// The task details as last returned by the service. Its Checklist is the baseline that
        /// IsChecklistChanged and GetChecklistUiValue compare the UI against.
        /// </summary>
        public PlannerTaskDetails CurrentTdw
        {
            get; set;
        }

        /// <summary>The task's order on its assignees' boards, as last saved.</summary>
        public PlannerAssignedToTaskBoardTaskFormat CurrentTwf { get; set; }

        /// <summary>Whether CurrentTwf holds the assignees of the last save (null when the service gave no board order back).</summary>
        public bool? IsActualized { get; set; }

        /// <summary>The group of the task's plan and the bucket, once the save has checked them.</summary>
        public string CurrentGroupId { get; set; }
        public string CurrentBucketId { get; set; }

        public ObservableCollection<UserWrapper> AssignedUsers { get; set; } = new ObservableCollection<UserWrapper>();
        public ObservableCollection<UserWrapper> SelResources { get; set; } = new ObservableCollection<UserWrapper>();

        public PlannerTask2 ParentTask { get; set; }
        public string _ptTitle { get; set; }
        /// <summary>
        /// Raises a change notification under its own name on every set, even when the value is
        /// unchanged.
        /// </summary>
        public string ParentTaskTitle
        {
            get
            {
                return _ptTitle;
            }
            set
            {
                _ptTitle = value;
                OnPropertyChanged("ParentTaskTitle");
            }
        }

        private bool _isSubTask;
        public bool IsSubTask 
        {
            get
            {
                return _isSubTask;
            }
            set
            {
                _isSubTask = value;
                OnPropertyChanged("IsSubTask");
            }
        }

        public ObservableCollection<ChecklistItem> checkLists
        {
            get
            {
                return _ckLists;
            }
            set
            {
                _ckLists = value;
                OnPropertyChanged("checkLists");
            }
        }

        public TaskViewModel()
        {
            _ckLists = new ObservableCollection<ChecklistItem>();
            _allPlans = new List<Plan>();
        }

        /// <summary>
        /// Rebuilds the saved checklist as ChecklistItem objects, treating a missing IsChecked as
        /// false, and leaves it to CompareList to decide whether it matches the UI list.
        /// CurrentTdw.Checklist is enumerated without a null check, so it must be present.
        /// </summary>
        public bool IsChecklistChanged()
        {
            bool isChanged = false;
            List<ChecklistItem> oldChecklists = new List<ChecklistItem>();
            foreach (var list in CurrentTdw.Checklist)
            {
                oldChecklists.Add(new ChecklistItem 
                { 
                    Id=list.Key,
                    Title=list.Value.Title,
                    IsCompleted = list.Value.IsChecked == null ? false : list.Value.IsChecked.Value,
                    OrderHint = list.Value.OrderHint
                });
            }

            if (!oldChecklists.CompareList(checkLists.ToList()))
            {
                isChanged = true;
            }
            return isChanged;
        }


        /// <summary>
        /// Builds the update in two passes. First, every id in the saved checklist gets an entry:
        /// its current UI title and checked state, or null when the UI no longer has that id, so
        /// the removal is carried in the update. Second, every UI item with a title is written,
        /// overwriting first-pass entries for the same id. Order hints are not copied.
        /// </summary>
        public Microsoft.Graph.PlannerChecklistItems GetChecklistUiValue()
        {

            var cklists = new PlannerChecklistItems();
            if (CurrentTdw.Checklist != null && CurrentTdw.Checklist.Count() > 0) 
            {
                List<string> allOldCklIds = new List<string>(CurrentTdw.Checklist.Select(ck=>ck.Key).ToList());
                
                foreach (var cklId in allOldCklIds)
                {
                    var ckl = checkLists?.FirstOrDefault(a => a.Id != null && a.Id.Equals(cklId));
                    if (ckl == null)
                    {
                        cklists[cklId] = null;
                        continue;
                    }
                    cklists[ckl.Id] = new PlannerChecklistItem()
                    {
                        Title = ckl.Title,
                        IsChecked = ckl.IsCompleted
                    };
                }
                
            }

            foreach (var ck in checkLists.Where(ck => !string.IsNullOrEmpty(ck.Title)))
            {
                // A new item gets a GUID id here and keeps it on the UI object, so repeated calls
                // send the same id instead of adding the item again under a new one.
                if (string.IsNullOrEmpty(ck.Id))
                {
                    ck.Id = Guid.NewGuid().ToString();
                }
                cklists[ck.Id] = new PlannerChecklistItem()
                {
                    Title = ck.Title,
                    IsChecked = ck.IsCompleted
                };
            }
            return cklists;
        }

        /// <summary>
        /// Turns a checklist item into a new task in the same plan and bucket, tags the item's
        /// title with the new task's id, saves the parent's checklist, then gives the new task a
        /// reference back to the parent. Blank items and items already promoted are ignored.
        /// </summary>
        public async void PromoteAsSubtask(object parameter)
        {
            var cklist = parameter as ChecklistItem;

            if (string.IsNullOrEmpty(cklist.Title) || cklist.IsSubTask)
                return;
            cklist.IsUpdating = true;
            try
            {
                // Refreshes the view so the item's busy state shows before the service calls
                // start.
                OnPropertyChanged("checkLists");

                var task = new PlannerTask2
                {
                    Title = cklist.Title,
                    PlanId = CurrentTw.PlanId,
                    BucketId = CurrentTw.BucketId
                };
                var subtask = new SubTask(await Task.Run(() => GraphApi.AddTask(task)));
                cklist.SubTask = subtask;


                cklist.IsSubTask = true;

                // The title becomes "title-id". With a 28-character id, a result of 100 or more
                // characters is cut to its first 66 characters and "-" plus the id is appended
                // again, giving 95 characters.
                cklist.Title = cklist.Title + "-" + cklist.SubTask.Id;
                if (cklist.Title.Length >= 100)
                {
                    cklist.Title = cklist.Title.Remove(100 - (cklist.SubTask.Id.Length + 6));
                    cklist.Title = cklist.Title + "-" + cklist.SubTask.Id;
                }

                // The checklist is built after the title change so that the saved item carries the
                // subtask id.
                var ptdUpdtae = new PlannerTaskDetails { Checklist = GetChecklistUiValue() };
                ptdUpdtae.PreviewType = PlannerPreviewType.Reference;
                
                CurrentTdw= await Task.Run(() => GraphApi.UpdateTaskDetails(CurrentTdw, ptdUpdtae));
                // Fetches the new task's details so the reference update applies to the service's
                // current copy of them.
                var subtaskD = await Task.Run(() => GraphApi.GetTaskDetailForNewTask(subtask.Id));
                
                var stdUpdtae = new PlannerTaskDetails { References = new PlannerExternalReferences() };
                
                // The reference points at the parent task: the login's UrlPrefix followed by the
                // parent's id, with the alias "title-id" shortened by the same rule as the
                // checklist title.
                var url = string.Format("{0}{1}", GraphApi.LoginInfo.UrlPrefix, CurrentTw.Id);
                var alias = $"{CurrentTw.Title}-{CurrentTw.Id}";
                if (alias.Length >= 100)
                {
                    alias = $"{CurrentTw.Title.Remove(100 - (CurrentTw.Id.Length + 6))}-{CurrentTw.Id}";
                }
                stdUpdtae.References.AddReference(url, alias);
                stdUpdtae.PreviewType = PlannerPreviewType.Reference;

                
                await Task.Run(() => GraphApi.UpdateTaskDetails(subtaskD, stdUpdtae));
                cklist.IsUpdating = false;
               
                OnPropertyChanged("checkLists");
            }
            catch (Exception ee)
            {
                // Clears the busy flag and refreshes the view before rethrowing, so the item is
                // not left showing as busy.
                cklist.IsUpdating = false;
                OnPropertyChanged("checkLists");
                throw ee;
            }
        }

        /// <summary>
        /// Creates a new task from the item's title and drops the item from the checklist. The item
        /// leaves the collection before GetChecklistUiValue runs, so its saved id gets a null entry
        /// in the update. If AddTask fails, the item stays in the list.
        /// </summary>
        public async void PromoteAsTask(object parameter)
        {
            var cklist = parameter as ChecklistItem;

            if (string.IsNullOrEmpty(cklist.Title) || cklist.IsSubTask)
                return;
            cklist.IsUpdating = true;
            try
            {
                OnPropertyChanged("checkLists");

                var task = new PlannerTask2
                {
                    Title = cklist.Title,
                    PlanId = CurrentTw.PlanId,
                    BucketId = CurrentTw.BucketId
                };

                await Task.Run(() => GraphApi.AddTask(task));

                checkLists.Remove(cklist);
                var cklists = GetChecklistUiValue();
                var ptdUpdtae = new PlannerTaskDetails { Checklist = cklists };
                CurrentTdw = await Task.Run(() => GraphApi.UpdateTaskDetails(CurrentTdw, ptdUpdtae));
                cklist.IsUpdating = false;
               
                OnPropertyChanged("checkLists");
            }
            catch (Exception ee)
            {
                cklist.IsUpdating = false;
                OnPropertyChanged("checkLists");
                throw ee;
            }
        }
        /// <summary>
        /// An item with neither a title nor an id is a blank row and is left in place. For a
        /// promoted item, its subtask is deleted first and the checklist is then saved without the
        /// item. A plain item is only removed from the collection, and the service sees that
        /// removal in the next update built by GetChecklistUiValue.
        /// </summary>
        public async void RemoveChecklistItem(ChecklistItem cklist)
        {
            if (string.IsNullOrEmpty(cklist.Title) && string.IsNullOrEmpty(cklist.Id))
                return;
            if (cklist.IsSubTask)
            {
                try
                {
                    cklist.IsUpdating = true;
                    OnPropertyChanged("checkLists");

                    // Deleting the subtask comes first, so a failure there leaves the checklist
                    // item and its link in place.
                    await Task.Run(()=>GraphApi.DeleteTask(cklist.SubTask.TaskW));
                    checkLists.Remove(cklist);
                    OnPropertyChanged("checkLists");

                    var cklists = GetChecklistUiValue();
                    var ptdUpdtae = new PlannerTaskDetails { Checklist = cklists };
                    CurrentTdw = await Task.Run(() => GraphApi.UpdateTaskDetails(CurrentTdw, ptdUpdtae));
                    cklist.IsUpdating = false;
              
                    OnPropertyChanged("checkLists");
                }
                catch (Exception ee)
                {
                    cklist.IsUpdating = false;
                    OnPropertyChanged("checkLists");
                    throw ee;
                }
                
                
                return;
            }
            checkLists.Remove(cklist);
            OnPropertyChanged("checkLists");
        }

        /// <summary>
        /// Once the save has checked the task, the board order of the assignees it adds joins
        /// CurrentTwf, so it holds the order of every assignee of the task.
        /// </summary>
        public void UpdateTaskFormatAfterValidation(PlannerTask2 task, List<PlannerAssignedToTaskBoardTaskFormat> assigneesToAdd)
        {
            // Creates the format under the task's id when none was saved, and makes sure the hints
            // dictionary exists before merging into it.
            CurrentTwf = CurrentTwf ?? new PlannerAssignedToTaskBoardTaskFormat { Id = task.Id, OrderHintsByAssignee = new PlannerOrderHintsByAssignee() };
            CurrentTwf.OrderHintsByAssignee = CurrentTwf.OrderHintsByAssignee ?? new PlannerOrderHintsByAssignee();
            // Hints from every given format are merged. A null list adds nothing, and an assignee
            // that appears more than once keeps the last hint seen.
            foreach (var hint in (assigneesToAdd ?? new List<PlannerAssignedToTaskBoardTaskFormat>()).Where(f => f.OrderHintsByAssignee != null).SelectMany(f => f.OrderHintsByAssignee))
                CurrentTwf.OrderHintsByAssignee[hint.Key] = hint.Value;
            IsActualized = true;
        }

        /// <summary>
        /// Command predicate that allows execution in every state.
        /// </summary>
        private bool CanExecute(object parameter) => true;

    }
}
