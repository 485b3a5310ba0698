/*
 * Holds a title that notifies WPF bindings through INotifyPropertyChanged whenever it is set to a
 * different string.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class CustomDropdownData : INotifyPropertyChanged
    {
        private string _title;

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _title; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the same string returns early, so no change event fires and bindings
                // are not refreshed needlessly.
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
