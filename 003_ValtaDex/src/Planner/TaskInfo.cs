/*
 * Holds one planner task for data binding: its dates, bucket, checklist and assignees, with change
 * notifications for the bound properties. Plan members and buckets load lazily: the first read of
 * PlanMembers or BucketItems starts a background fetch through PlanDetails and returns what is
 * held so far. The fetch result comes back through the property setter, which hides the progress
 * flag and raises change notifications. Assignment state lives on the UserWrapper.Assigned flags
 * and feeds the filtered AssignedUsers and UnAssignedUsers lists and the semicolon-joined
 * AssignedTo string. Checklist edits rebuild the Checklist text summary and keep one blank item at
 * the end for entry.
 */
using PlannerAddIn.Consent;
using PlannerLib.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ValtaDex.Planner
{
    public class TaskInfo : ViewModelBase
    {
        public TaskInfo Clone()
        {
            // The new instance refers to the same list objects as this one. The initializer sets
            // Checklist before ChecklistItems, so the ChecklistItems setter overwrites Checklist
            // with text rebuilt from the items and also subscribes the copy to each item's
            // changes.
            return new TaskInfo()
            {
                Title = this.Title,
                assignedTo = this.assignedTo,
                assignedUsers = this.assignedUsers,
                Plan = this.Plan,
                Bucket = this.Bucket,
                BucketId = this.BucketId,
                TaskId = this.TaskId,
                PlanId = this.PlanId,
                Progress = this.Progress,
                StartDate = this.StartDate,
                DueDate = this.DueDate,
                Checklist = this.Checklist,
                ChecklistItems = this.ChecklistItems,
                Description = this.Description
            };
        }

        public string TaskId { get; set; }
        public string Title { get; set; }
        public string Plan { get; set; }
        public string PlanId { get; set; }
        public string Bucket { get; set; }
        private string _bucketId = string.Empty;

        public string BucketId
        {
            get
            {
                return _bucketId;
            }

            set
            {
                this._bucketId = value;
                OnPropertyChanged(nameof(BucketId));
            }
        }

        public string Progress { get; set; }
        private DateTime? _startDate;

        public DateTime? StartDate
        {
            get
            {
                return _startDate;
            }

            // Setting a value on the same calendar day as the stored one is ignored, so the stored
            // time of day is kept. For example, a stored 5 March 09:00 stays unchanged when 5
            // March 17:00 is assigned. Null is always stored, and so is any value when the current
            // one is null.
            set
            {
                if (value != null && this._startDate != null)
                {
                    if (this._startDate.Value.Date == value.Value.Date)
                        return;
                }

                this._startDate = value;
            }
        }
        private DateTime? _dueDate;

        public DateTime? DueDate
        {
            get
            {
                return _dueDate;
            }

            // Same rule as StartDate: a non-null value on the stored calendar day is dropped.
            set
            {
                if (value != null && this._dueDate != null)
                {
                    if (this._dueDate.Value.Date == value.Value.Date)
                        return;
                }

                this._dueDate = value;
            }
        }
        public string Description { get; set; }

        private string _checklist = string.Empty;
        public string Checklist
        {
            get
            {
                return _checklist;
            }

            set
            {
                this._checklist = value;
                OnPropertyChanged(nameof(Checklist));
            }
        }

        private List<CheckListItem> _checklistItems = new List<CheckListItem>();
        public List<CheckListItem> ChecklistItems
        {
            get
            {
                return _checklistItems;
            }

            // Each assignment subscribes every item in the new list, then rebuilds the text from
            // items with a title. Two items, "A" done and "B" not, give "Title: A--Completed:
            // True\n\nTitle: B--Completed: False\n", because each entry ends in "\n" and the join
            // adds another.
            set
            {
                this._checklistItems = value;
                foreach (CheckListItem item in _checklistItems)
                {

                    item.PropertyChanged += CkItem_PropertyChanged;
                }
                Checklist = string.Join("\n", ChecklistItems.Where(a => string.IsNullOrEmpty(a.Title) == false).Select(item => "Title: " + item.Title + "--" + "Completed: " + item.IsCompleted.ToString() + "\n"));
                OnPropertyChanged(nameof(ChecklistItems));
            }
        }


        /// <summary>
        /// Static, so one lock is shared by the item-change handlers of all TaskInfo instances.
        /// </summary>
        private static readonly object _syncLock = new object();
        private ICommand _removeChecklistCommand;
        public ICommand RemoveChecklistCommand
        {
            get
            {
                if (_removeChecklistCommand == null)
                {
                    _removeChecklistCommand = new DelegateCommand(CanExecute, RemoveCheckListItem);
                }
                return _removeChecklistCommand;
            }
        }

        /// <summary>
        /// Only items with a title or an Id are removed, so the blank entry row stays. The list is
        /// copied and reassigned so that the setter raises notifications and rebuilds Checklist.
        /// </summary>
        public void RemoveCheckListItem(object parameter)
        {
            if (parameter != null)
            {
                CheckListItem checkListItem = (CheckListItem)parameter;
                if (!string.IsNullOrEmpty(checkListItem.Title) || !string.IsNullOrEmpty(checkListItem.Id))
                {
                    List<CheckListItem> chklItems = new List<CheckListItem>(ChecklistItems.ToArray());
                    chklItems.Remove(checkListItem);
                    ChecklistItems = chklItems;
                }
            }
        }
        /// <summary>
        /// When any item's Title changes, a new blank item is appended if no item lacks both Id and
        /// Title. This keeps exactly one empty row ready for the next entry. The summary text is
        /// rebuilt for every property change, including IsCompleted.
        /// </summary>
        private void CkItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            lock (_syncLock)
            {
                if (e.PropertyName == "Title")
                {
                    List<CheckListItem> chklItems = new List<CheckListItem>(ChecklistItems.ToArray());
                    if (!chklItems.Any(a => string.IsNullOrEmpty(a.Id) && string.IsNullOrEmpty(a.Title)))
                    {
                        CheckListItem ckItem = new CheckListItem();
                        ckItem.PropertyChanged += CkItem_PropertyChanged;
                        chklItems.Add(ckItem);
                        ChecklistItems = chklItems;
                    }
                }

                Checklist = string.Join("\n", ChecklistItems.Where(a => string.IsNullOrEmpty(a.Title) == false).Select(item => "Title: " + item.Title + "--" + "Completed: " + item.IsCompleted.ToString() + "\n"));
            }
        }
        public string LastComment { get; set; }
        public string Comments { get; set; }
        public bool showProgress = false;
        public bool ShowProgress
        {
            get
            {
                return showProgress;
            }

            set
            {
                showProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        public string assignedTo = string.Empty;

        public string AssignedTo
        {
            get
            {
                return assignedTo;
            }

            set
            {
                this.assignedTo = value;
                OnPropertyChanged(nameof(AssignedTo));
            }
        }
        private List<UserWrapper> planMembers = null;

        public List<UserWrapper> PlanMembers
        {
            get
            {
                // The first read starts an asynchronous load and returns null; the list arrives
                // later through the setter.
                if (planMembers == null)
                {
                    ShowProgress = true;
                    GetPlanMembers(PlanId);
                }
                return planMembers;
            }

            set
            {
                // Applying the current search and assignment flags before raising the notification
                // means bindings see filtered lists that match the new members.
                this.planMembers = value;
                UpdateAssineeDetails();
                ShowProgress = false;
                OnPropertyChanged(nameof(PlanMembers));
            }
        }
        private string _searchtext = string.Empty;

        public string SearchText
        {
            get
            {
                return _searchtext;
            }

            set
            {
                this._searchtext = value;

                // Filtering is skipped until members have loaded.
                if (planMembers != null)
                    UpdateAssineeDetails();

                OnPropertyChanged(nameof(SearchText));
            }
        }
        public List<UserWrapper> assignedUsers = null;

        public List<UserWrapper> AssignedUsers
        {
            get
            {
                // Reading PlanMembers here can start the member load. Until a search has run, this
                // falls back to every assigned member.
                if (assignedUsers == null && PlanMembers != null && planMembers.Count > 0)
                {
                    assignedUsers = this.planMembers.Where(a => a.Assigned == true).ToList();
                }
                return assignedUsers;
            }

            set
            {
                this.assignedUsers = value;
                OnPropertyChanged(nameof(AssignedUsers));
            }
        }
        private List<UserWrapper> unAssignedUsers = null;

        public List<UserWrapper> UnAssignedUsers
        {
            get
            {
                // Uses the field, so unlike AssignedUsers this read never starts a load.
                if (unAssignedUsers == null && planMembers != null && planMembers.Count > 0)
                {
                    unAssignedUsers = this.planMembers.Where(a => a.Assigned == false).ToList();
                }
                return unAssignedUsers;
            }

            set
            {
                this.unAssignedUsers = value;
                OnPropertyChanged(nameof(UnAssignedUsers));
            }
        }

        /// <summary>
        /// The search is a case-insensitive prefix match on DisplayName or Mail; an empty
        /// SearchText keeps everyone. For example, "jo" keeps "Joan Lee" but not "Ann Jones".
        /// AssignedTo is built from all assigned members, whatever the search.
        /// </summary>
        private void UpdateAssineeDetails()
        {
            AssignedUsers = planMembers.Where(a => a.Assigned == true && (string.IsNullOrEmpty(SearchText) ? true : (a.DisplayName.StartsWith(SearchText, StringComparison.OrdinalIgnoreCase) || (a.Mail != null && a.Mail.StartsWith(SearchText, StringComparison.OrdinalIgnoreCase))))).ToList();

            UnAssignedUsers = planMembers.Where(a => a.Assigned == false && (string.IsNullOrEmpty(SearchText) ? true : (a.DisplayName.StartsWith(SearchText, StringComparison.OrdinalIgnoreCase) || (a.Mail != null && a.Mail.StartsWith(SearchText, StringComparison.OrdinalIgnoreCase))))).ToList();

            AssignedTo = string.Join(";", planMembers.Where(a => (a.Assigned == true)).Select(a => a.DisplayName));

        }
        public ICommand AddAssigneeCommand
        {
            get
            {
                if (_addAssigneeCommand == null)
                {
                    _addAssigneeCommand = new DelegateCommand(CanExecute, AddAssignee);
                }
                return _addAssigneeCommand;
            }
        }
        public ICommand RemoveAssigneeCommand
        {
            get
            {
                if (_removeAssigneeCommand == null)
                {
                    _removeAssigneeCommand = new DelegateCommand(CanExecute, RemoveAssignee);
                }
                return _removeAssigneeCommand;
            }
        }
        private ICommand _addAssigneeCommand;
        private ICommand _removeAssigneeCommand;
        /// <summary>
        /// Finds the first member whose DisplayName or Id equals the parameter text, so it relies
        /// on PlanMembers having been loaded. An unmatched name changes nothing.
        /// </summary>
        public void AddAssignee(object parameter)
        {
            if (parameter != null)
            {
                string user = parameter.ToString();
                UserWrapper nm = planMembers.FirstOrDefault(a => a.DisplayName.Equals(user) || a.Id.Equals(user));
                if (nm != null)
                {
                    nm.Assigned = true;
                    UpdateAssineeDetails();
                }
            }
        }

        public void RemoveAssignee(object parameter)
        {
            if (parameter != null)
            {
                string user = parameter.ToString();
                UserWrapper nm = planMembers.FirstOrDefault(a => a.DisplayName.Equals(user) || a.Id.Equals(user));
                if (nm != null)
                {
                    nm.Assigned = false;
                    UpdateAssineeDetails();
                }
            }
        }
        private bool CanExecute(object parameter)
        {
            return true;
        }

        private Dictionary<string, string> bucketItems = new Dictionary<string, string>();

        public Dictionary<string, string> BucketItems
        {
            get
            {
                // An empty dictionary counts as not loaded, so a read while it is empty starts a
                // fetch.
                if (bucketItems.Count == 0)
                {
                    ShowProgress = true;
                    GetBuckets(PlanId);
                }
                return bucketItems;
            }

            set
            {
                ShowProgress = false;
                bucketItems = value;
                OnPropertyChanged(nameof(BucketItems));
            }
        }

        /// <summary>
        /// The fetch runs on a thread pool thread. After the await, the method resumes on the
        /// captured context, so the property setters run there. On failure only the progress flag
        /// is cleared and the buckets stay empty.
        /// </summary>
        async void GetBuckets(string planId)
        {
            Dictionary<string, string> items;
            try
            {
                items = await System.Threading.Tasks.Task.Run(() => PlanDetails.GetBuckets(planId));
            }
            catch (Exception)
            {
                ShowProgress = false;
                return;
            }

            // FirstOrDefault on the dictionary gives a default pair when no value matches, so the
            // value is compared again before BucketId is taken from the key.
            var taskBucket = items.FirstOrDefault(x => x.Value == this.Bucket);
            if (taskBucket.Value == this.Bucket)
                this.BucketId = taskBucket.Key;

            BucketItems = items;
        }
        async void GetPlanMembers(string planId)
        {
            List<UserWrapper> tempUsers;
            try
            {
                tempUsers = await System.Threading.Tasks.Task.Run(() => PlanDetails.GetUsers(planId));
            }
            catch (Exception)
            {
                ShowProgress = false;
                return;
            }

            UserWrapper[] users = tempUsers.Select(a => new UserWrapper(a)).ToArray();

            List<UserWrapper> items = new List<UserWrapper>(users);

            // Entries in AssignedTo may be display names or Ids. Setting PlanMembers then rewrites
            // AssignedTo from display names, so "Ann;u42" becomes "Ann;Bob" when u42 is Bob's Id.
            string[] assignedUsersArray = this.AssignedTo.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < assignedUsersArray.Length; i++)
            {
                string user = assignedUsersArray[i];
                UserWrapper nm = items.FirstOrDefault(a => a.DisplayName.Equals(user) || a.Id.Equals(user));
                if (nm != null)
                {
                    nm.Assigned = true;
                }
            }


            PlanMembers = items;
        }
    }
}
