/*
 * Holds the state of one checklist row as a bindable view model. Each property setter stores its
 * value and raises a change notification through the base class. A row can also carry a linked
 * SubTask.
 */
using PlannerAddIn.Consent;

namespace PlannerLib.UI
{
    public class ChecklistItem : ViewModelBase
    {

        private string _id;
        private string _title;
        private bool _isCompleted;
        /// <summary>
        /// Starts empty rather than null. Its setter returns early when the value is unchanged, so
        /// OrderHint is the only property here that skips redundant notifications; the other
        /// setters notify on every assignment.
        /// </summary>
        private string _orderHint = string.Empty;
        private bool _isSubTask;
        
        private bool _isUpdating;
        private SubTask _subTask;

        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set { _isCompleted = value; OnPropertyChanged(nameof(IsCompleted)); }
        }

        public string OrderHint
        {
            get { return _orderHint; }
            set { if (_orderHint == value) return; _orderHint = value; OnPropertyChanged(nameof(OrderHint)); }
        }

        public bool IsSubTask
        {
            get { return _isSubTask; }
            set { _isSubTask = value; OnPropertyChanged(nameof(IsSubTask)); }
        }

        public SubTask SubTask
        {
            get { return _subTask; }
            set { _subTask = value; OnPropertyChanged(nameof(SubTask)); }
        }

        public bool IsUpdating
        {
            get { return _isUpdating; }
            set { _isUpdating = value; OnPropertyChanged(nameof(IsUpdating)); }
        }
    }
}
