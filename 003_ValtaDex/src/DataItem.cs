/*
 * Represents one checkable entry in a selection list, carrying a display text, an arbitrary Value
 * and a flag marking the select-all entry. Text and IsSelected raise PropertyChanged only when the
 * assigned value actually differs, so assigning the same value triggers no binding refresh.
 */
using System.ComponentModel;

namespace ValtaDex
{
    class DataItem : INotifyPropertyChanged
    {
        private string text;
        private bool isselected;
        public object Value { get; set; }
        /// <summary>
        /// True for the single entry whose check state drives all other entries.
        /// </summary>
        public bool IsSelectAllItem { get; set; }
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isselected;
            }
            set
            {
                if (this.isselected != value)
                {
                    this.isselected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Null or empty names are not raised, and nothing is raised while there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
