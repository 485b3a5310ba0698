/*
 * Holds the editable fields of one Planner task for a data-bound view, fills them from Microsoft
 * Graph and writes later edits back. A caller sets TaskId and awaits LoadTask, which fetches the
 * task, its buckets, creator, plan details and task details and copies them into the properties.
 * Each property setter except TaskId goes through OnPropertyChanged, which notifies the view and,
 * once loading has finished, sends a patch for the changed field when that field has a case in its
 * switch. The processPropertyChange flag separates loading from editing, and currentTask and
 * currentTaskDetails are replaced by each update's result.
 */
using Microsoft.Graph;
using PlannerLib.Consent;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PlannerLib.UI
{
    class TaskDetailViewModel : INotifyPropertyChanged
    {
        public PlannerPlanDetails _planDetails;
        private List<PlannerBucket> _taskBuckets;
        /// <summary>
        /// Target of each task update, replaced with the object each update returns, so the next
        /// patch starts from the most recently returned copy.
        /// </summary>
        public PlannerTask currentTask;        
        public PlannerTaskDetails currentTaskDetails;
        private List<ChecklistItem> _checkLists;
        /// <summary>
        /// Starts false, so values assigned before or during LoadTask only notify the view and are
        /// not written back to Graph.
        /// </summary>
        private bool processPropertyChange = false;

        private string _title;
        private string _description;
        private string _createdBy;
        private string _taskId;
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private int? _percentComplete;
        private string _bucketId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskDetailViewModel()
        {
            
        }

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _title; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string CreatedBy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _createdBy; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _description; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public DateTime? StartDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _startDate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");
            }
        }

        public DateTime? DueDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _dueDate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _dueDate = value;
                OnPropertyChanged("DueDate");
            }
        }

        public int? PercentComplete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _percentComplete; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _percentComplete = value;
                OnPropertyChanged("PercentComplete");
            }
        }

        public string TaskId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _taskId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Raises no notification, so setting the id neither refreshes the view nor
                // triggers a write; LoadTask must be awaited afterwards to fill the other
                // properties.
                _taskId = value;                
            }
        }

        public string BucketId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _bucketId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _bucketId = value;
                OnPropertyChanged("BucketId");
            }
        }

        public List<string> Plans
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Builds a new two-name list on each read; these names do not come from Graph.
                return new List<string> { "Backlog", "Done" };
            }
        }

        public List<PlannerBucket> Buckets
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _taskBuckets; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _taskBuckets = value;
                OnPropertyChanged("Buckets");
            }
        }

        public PlannerPlanDetails PlanDetails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _planDetails; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _planDetails = value;
                OnPropertyChanged("PlanDetails");
            }
        }

        public List<ChecklistItem> CheckLists
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _checkLists; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _checkLists = value;
                OnPropertyChanged("CheckLists");
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task LoadTask()
        {
            // Turned off first so the assignments below only update the view instead of sending
            // each loaded value back as an edit.
            processPropertyChange = false;
            
            // The task must be fetched before anything else, because its PlanId, CreatedBy and Id
            // drive every later lookup in this method.
            currentTask = await GraphApi.GetTaskByIdAsync(this.TaskId);
            Buckets = GraphApi.GetBuckets(currentTask.PlanId);

            Title = currentTask.Title;
            // A task with no start or due time yields a null date here.
            StartDate = currentTask.StartDateTime?.DateTime;
            DueDate = currentTask.DueDateTime ?.DateTime;
            PercentComplete = currentTask.PercentComplete;
            BucketId = currentTask.BucketId;

            User user = await GraphApi.GetUserByIdAsync(currentTask.CreatedBy.User.Id);
            CreatedBy = user.DisplayName;

            PlanDetails = GraphApi.GetProjectDetails(currentTask.PlanId);

            currentTaskDetails = GraphApi.GetTaskDetail(currentTask.Id, false);
            Description = currentTaskDetails.Description;
            // When the task details have no checklist, CheckLists keeps its previous value rather
            // than being cleared; otherwise each checklist dictionary key becomes the item Id.
            if (currentTaskDetails.Checklist!=null)
                CheckLists = currentTaskDetails.Checklist.Select(c => new ChecklistItem { Id = c.Key, IsCompleted = (bool)c.Value.IsChecked, Title = c.Value.Title }).ToList();

            // Only from here on do setter calls reach Graph.
            processPropertyChange = true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async void OnPropertyChanged(string name)
        {
            // The view is notified for every name, including CreatedBy, Buckets, PlanDetails and
            // CheckLists, which have no case below and so are never written back.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

            if (!processPropertyChange) return; 

            // Each case sends a new object holding only the changed field, so the update carries
            // just that one value.
            switch (name)
            {
                case "Title":
                    currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { Title = this._title }, false);
                    break;
                case "StartDate":
                    // SpecifyKind relabels the chosen date as UTC without shifting it, so a 09:00
                    // local value is sent as 09:00 UTC. A null date is instead placed in
                    // AdditionalData under its JSON name with a null value, so the patch names the
                    // field explicitly.
                    if (this._startDate != null)
                        currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask {StartDateTime = DateTime.SpecifyKind((DateTime)this._startDate,DateTimeKind.Utc) }, false);
                    else
                        currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { AdditionalData = new Dictionary<string, object> { { "startDateTime", null } } }, false);
                    break;
                case "DueDate":
                    // Same handling as StartDate, applied to the due date.
                    if (this._dueDate != null)
                        currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { DueDateTime = DateTime.SpecifyKind((DateTime)this._dueDate, DateTimeKind.Utc) }, false);
                    else
                        currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { AdditionalData = new Dictionary<string, object> { { "dueDateTime", null } } }, false);
                    break;
                case "PercentComplete":
                    currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { PercentComplete = this._percentComplete }, false);
                    break;
                case "BucketId":
                    currentTask = await GraphApi.UpdateTaskAsync(this.currentTask, new PlannerTask { BucketId = this._bucketId }, false);                    
                    break;
                case "Description":
                    // Description belongs to the task details rather than the task, so this case
                    // updates and replaces currentTaskDetails instead of currentTask.
                    currentTaskDetails = await GraphApi.UpdateTaskDetailsAsync(this.currentTaskDetails, new PlannerTaskDetails { Description = this._description });
                    break;
            }
        }
        
    }
}
