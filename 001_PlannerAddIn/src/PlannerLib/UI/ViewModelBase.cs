/*
 * Base class giving view models a PropertyChanged event and an OnPropertyChanged helper that
 * raises it with the given name only when a handler is subscribed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PlannerLib.UI
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
