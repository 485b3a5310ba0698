/*
 * A bindable checklist entry whose setters raise property change notices through ViewModelBase,
 * and the constructor seeds the string fields so the Title setter can compare safely.
 */
using PlannerLib.UI;
using System;

namespace ValtaDex.Planner
{
    public class CheckListItem : ViewModelBase
    {
        private string _id;
        private string _title;
        private bool _isCompleted;
        private string _orderHint;

        public string Id { get { return _id; } set { _id = value; OnPropertyChanged(nameof(Id)); } }
        /// <summary>
        /// Null or whitespace values are ignored, and so are changes that differ only in letter
        /// case: setting "milk" when the title is "Milk" keeps "Milk" and raises no notice.
        /// </summary>
        public string Title { get { return _title; } set { if (!_title.Equals(value, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(value)) { _title = value; OnPropertyChanged(nameof(Title)); } } }
        public bool IsCompleted { get { return _isCompleted; } set { _isCompleted = value; OnPropertyChanged(nameof(IsCompleted)); } }
        /// <summary>
        /// The notice is skipped when the hint is unchanged, while Id and IsCompleted notify on
        /// every assignment.
        /// </summary>
        public string OrderHint { get { return _orderHint; } set { if (_orderHint == value) { return; } _orderHint = value; OnPropertyChanged(nameof(OrderHint)); } }

        public CheckListItem()
        {
            // Starting from an empty string lets the Title setter call Equals on _title before any
            // title has been set.
            _title = string.Empty;
            _orderHint = string.Empty;
        }
    }
}
