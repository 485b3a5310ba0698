/*
 * Drop-down helper that sets the date on an attached DatePicker from fixed relative-date
 * shortcuts. A button click rebuilds a context menu from MyItems, showing each label beside the
 * date it would pick. A menu click passes the item's label back through GetThisDate and writes the
 * result to MyProperty.SelectedDate. GetThisDate is the only place labels become dates, so menu
 * display and selection use the same rules.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace PlannerAddIn.UI.Utility
{
    /// <summary>
    /// Interaction logic for ExtendedDatePicker.xaml
    /// </summary>
    public partial class ExtendedDatePicker : UserControl
    {
        /// <summary>
        /// These labels are also the case keys in GetThisDate; a label without a matching case
        /// falls to the default branch.
        /// </summary>
        private ObservableCollection<string> _myitems = new ObservableCollection<string> { "Today", "Tomorrow", "Next Monday", "Next Friday", "Next weekend", "No date" };
        public ObservableCollection<string> MyItems
        {
            get { return _myitems; }
            set { _myitems = value; }
        }

        /// <summary>
        /// Raised, with null args, only from the MySelectedItem setter; choosing a menu date does
        /// not raise it.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;

        // Using a DependencyProperty as the backing store for MyProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MyPropertyProperty = DependencyProperty.Register("MyProperty", typeof(DatePicker), typeof(ExtendedDatePicker));

        /// <summary>
        /// Menu clicks write SelectedDate on this DatePicker, so it must be assigned before any
        /// shortcut is chosen.
        /// </summary>
        public DatePicker MyProperty
        {
            get { return (DatePicker)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }

        private string _mySelectedItem;

        public string MySelectedItem
        {
            get { return _mySelectedItem; }
            set 
            {
                // Fires before the field is updated, so a handler reading MySelectedItem still
                // sees the previous value.
                SelectedDateChanged?.Invoke(this, null);
                _mySelectedItem = value;
            }
        }
        
        public ExtendedDatePicker()
        {
            InitializeComponent();
            // Bindings in the control's markup without an explicit source resolve against this
            // control's own properties, such as MyItems.
            this.DataContext = this;
        }

        /// <summary>
        /// Dates are computed from DateTime.Today at call time; an unrecognised label returns
        /// DateTime.Now, time of day included.
        /// </summary>
        private DateTime? GetThisDate(string selectedItem)
        {
            DateTime? newDate = DateTime.Now;
            switch (selectedItem)
            {
                case "Today":
                    newDate = DateTime.Today;
                    break;
                case "Tomorrow":
                    newDate = DateTime.Today.AddDays(1);
                    break;
                case "Next Monday":
                    // DayOfWeek runs Sunday=0 to Saturday=6: on Wednesday (3), (7-3)%7+1 = 5 days
                    // ahead; on Monday it gives 7, the following Monday.
                    newDate = DateTime.Today.AddDays((7 - (int)DateTime.Today.DayOfWeek) % 7 + 1);
                    break;
                case "Next Friday":
                    // On Wednesday (3), (11-3)%7+1 = 2 days ahead; on Friday (5) it gives 7, so
                    // never today.
                    newDate = DateTime.Today.AddDays((11 - (int)DateTime.Today.DayOfWeek) % 7 + 1);
                    break;
                case "Next weekend":
                    // Targets Saturday: on Wednesday (12-3)%7+1 = 3; on Friday (12-5)%7+1 = 1; on
                    // Saturday it gives 7.
                    newDate = DateTime.Today.AddDays((12 - (int)DateTime.Today.DayOfWeek) % 7 + 1);
                    break;
                case "No date":
                    newDate = null;
                    break;
                default:
                    break;
            }
            return newDate;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var cm = FindResource("cmButton") as ContextMenu;
            if (cm != null)
            {
                // Rebuilt on every open so the date column reflects the current day.
                cm.Items.Clear();

                foreach (var item in _myitems)
                {
                    var icon = new PackIconMaterial
                    {
                        Kind = PackIconMaterialKind.Calendar,
                        Height = 15,
                        Width = 15,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    if (item.Equals("No date"))
                        icon.Kind = PackIconMaterialKind.CalendarRemoveOutline;                        
                    var myGrid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2};
                    myGrid.Children.Add(new TextBlock { Text = item, TextAlignment = TextAlignment.Left});
                    // Shows something like "Mon 05" in the current culture; "No date" yields null
                    // and leaves the column empty.
                    myGrid.Children.Add(new TextBlock { Text = GetThisDate(item)?.ToString("ddd dd") ?? null, TextAlignment = TextAlignment.Right });

                    // Tag keeps the label so the click handler can recompute the date.
                    var mi = new MenuItem() { Header = myGrid, Tag = item, Icon = icon };
                    mi.Click += MiAssignee_Click;
                    cm.Items.Add(mi);
                }
                
                cm.PlacementTarget = sender as Button;
                cm.IsOpen = true;
            }
        }

        private void MiAssignee_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Recomputes from the label at click time rather than reusing the date shown when the
            // menu opened.
            MyProperty.SelectedDate = GetThisDate(item.Tag.ToString());
        }

    }
}
