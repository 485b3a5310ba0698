/*
 * View model for one tab owned by a CalendarViewModel. It holds the tab's header text and
 * background brush, and exposes a remove command that asks the owner to drop this tab. The owner's
 * tab list decides whether the command can run, so the last remaining tab cannot be removed.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI
{
    public class TabViewModel : INotifyPropertyChanged
    {
        private readonly CalendarViewModel mainViewModel;
        private string header;
        private Brush background;
        private DelegateCommand removeItemCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        public TabViewModel(CalendarViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
            // The command is built in the constructor, so it exists before any binding reads it,
            // and both of its delegates refer back to the owner.
            this.RemoveItemCommand = new DelegateCommand(new Action<object>(this.ExecuteRemoveItemCommand), new Predicate<object>(this.CanExecuteItemCommand));
        }

        public string Header
        {
            get
            {
                return this.header;
            }
            set
            {
                this.header = value;
            }
        }

        public Brush Background
        {
            get
            {
                return this.background;
            }
            set
            {
                this.background = value;
            }
        }

        public DelegateCommand RemoveItemCommand
        {
            get
            {
                return this.removeItemCommand;
            }
            set
            {
                this.removeItemCommand = value;
            }
        }

        /// <summary>
        /// Checks for subscribers first, because raising a null event would throw.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ExecuteRemoveItemCommand(object obj)
        {
            // The owner does the removal and receives this instance, so it can find the tab in its
            // own collection.
            this.mainViewModel.RemoveItem(this);
        }

        /// <summary>
        /// Enabled only while the owner has at least two tabs. For example, a Count of 2 gives true
        /// and a Count of 1 gives false, which keeps one tab open.
        /// </summary>
        private bool CanExecuteItemCommand(object obj)
        {
            return this.mainViewModel.Tabs.Count > 1;
        }
    }
}
