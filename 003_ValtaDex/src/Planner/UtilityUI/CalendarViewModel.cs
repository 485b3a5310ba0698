/*
 * Holds a task list as appointments for a Telerik schedule view and builds three groupings (Plans,
 * Buckets, Users), each a list of colored columns that can be selected. Assigning GroupByItem is
 * the central refresh: it rebuilds the filterable column view, recomputes SelectAll, rebuilds the
 * tabs from the selected columns, recolors the appointments and raises change notifications,
 * including one for the appointment filter predicate. The grouping, select-all, overlay and
 * tab-removal actions change IsSelected flags and then assign GroupByItem to itself to run that
 * refresh. In overlay mode all selected columns merge into one tab, and the filter matches any
 * selected column instead of the selected tab's header. The remaining commands move the calendar
 * to today and switch the schedule's active view definition index.
 */
using MahApps.Metro.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Controls.ScheduleView.Decorations;
using Telerik.Windows.Controls.Calendar;
using Telerik.Windows.Data;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// A view model for the calendar and task list overview.
    /// </summary>
    public class CalendarViewModel : ViewModelBase
    {
        #region Fields

        // Static colors for tabs
        private static BrushConverter converter = new BrushConverter();
        /// <summary>
        /// Static field initializers run in textual order, so converter already exists when these
        /// brushes parse their ARGB strings.
        /// </summary>
        private static readonly Brush redBrush = (Brush)converter.ConvertFromString("#FFE51400");
        private static readonly Brush greenBrush = (Brush)converter.ConvertFromString("#FF60A917");
        private static readonly Brush blueBrush = (Brush)converter.ConvertFromString("#FF0050EF");
        private static readonly Brush yellowBrush = (Brush)converter.ConvertFromString("#FFFFCC00");
        private DateTime currentDate;
        private DateTime displayDate;
        private DisplayMode displayMode;
        private DelegateCommand updateGroupingCommand;
        private DelegateCommand selectAllCommand;
        private CollectionView searchView;
        private ObservableCollection<MyAppointment> appointments;
        private ObservableCollection<GroupItem> groupItems;
        /// <summary>
        /// Writing this field directly skips the tab, color and notification refresh that the
        /// GroupByItem setter performs.
        /// </summary>
        public GroupItem _groupByItem;

        // Var to generate color when category changed
        private Random r = new Random();
        /// <summary>
        /// Pool of palette colors not yet handed out by GetCategoryColor. It is refilled from
        /// KnownColors when a column list starts (index 0) or when the pool runs empty.
        /// </summary>
        private List<Color> colors = new List<Color>();
        // Var to keep last clicked item
        private string checkedItem;
        private TabViewModel _selectedTab;
        private ObservableCollection<TabViewModel> _tabs;
        private ListCollectionView _groupItemsview;
        private string _TextSearch;
        private bool selectAll;
        private bool overlay;
        private DelegateCommand overlayCommand;

        #endregion

        #region View

        public CollectionView SearchView
        {
            get { return searchView; }
            private set { searchView = value; }
        }
        /// <summary>
        /// Gets or sets the appointments.
        /// </summary>
        /// <value>The appointments.</value>
        public ObservableCollection<MyAppointment> Appointments
        {
            get
            {
                return this.appointments;
            }
            set
            {
                this.appointments = value;
            }
        }
        /// <summary>
        /// Group by items.
        /// </summary>
        /// <value>The group by items.</value>
        public ObservableCollection<GroupItem> GroupItems
        {
            get { return groupItems; }
            set { groupItems = value; }
        }

        /// <summary>
        /// Pallet
        /// </summary>
        public Color[] KnownColors
        {
            // Builds a fresh array of 15 colors on every get, so GetCategoryColor can remove
            // entries from its copy without affecting later calls.
            get
            {
                return new List<Color>()
                {
                    Color.FromRgb(51,102,153),
                    Color.FromRgb(107,142,35),
                    Color.FromRgb(128,128,0),
                    Color.FromRgb(230, 92, 0),
                    Color.FromRgb(204, 51, 153),
                    Color.FromRgb(128,0,128),
                    Color.FromRgb(102,51,153),
                    Color.FromRgb(51,153,51),
                    Color.FromRgb(178,34,34),
                    Color.FromRgb(47,79,79),
                    Color.FromRgb(184, 134, 11),
                    Color.FromRgb(0, 139, 139),
                    Color.FromRgb(85, 107, 47),
                    Color.FromRgb(218, 165, 32),
                    Color.FromRgb(205, 133, 63)
                }.ToArray();
            }
        }
        
        /// <summary>
        /// Group by
        /// </summary>
        public GroupItem GroupByItem
        {
            get { return _groupByItem; }
            set
            {
                // A null assignment is ignored entirely: no refresh and no notifications.
                if (value != null)
                {
                    // The search text is cleared only when switching to a grouping with a
                    // different name. Reassigning the same grouping keeps the filter text.
                    if (_groupByItem == null || _groupByItem.Name != value.Name)
                    {
                        // Writes the field rather than the property, so no filter is applied to
                        // the old view before the new one exists.
                        _TextSearch = string.Empty;
                    }
                    _groupByItem = value;
                    // A new view is created on every refresh, so any Filter on the previous view
                    // is discarded and must be reapplied.
                    GroupItemsView = new ListCollectionView(_groupByItem.Items);
                    // The self-assignment runs the TextSearch setter, which reapplies the current
                    // text as a filter on the new view.
                    TextSearch = TextSearch;
                    // True only when the list has at least one item and every item is selected; an
                    // empty list gives false. For example, 3 columns with 2 selected gives false.
                    SelectAll = _groupByItem.Items.Count != 0 && !_groupByItem.Items.Any(x => x.IsSelected == false);
                    // These calls must follow the assignment above because both read
                    // GroupByItem.Items and GroupByItem.Name.
                    UpdateTabs();
                    UpdateAppointmentCategory();
                    OnPropertyChanged(() => GroupByItem);
                    OnPropertyChanged(() => Tabs);
                    OnPropertyChanged(() => SelectAll);
                    OnPropertyChanged(() => GroupItemsView);
                    // Tabs, SelectAll and GroupItemsView raise no change of their own, so these
                    // calls are what let bindings see the rebuilt values and re-read the
                    // predicate.
                    OnPropertyChanged(() => AppoitmentsFilter);
                }
            }
        }
        #endregion

        public CalendarViewModel(List<MyAppointment> allTasks)
        {
            // The CurrentDate setter also sets DisplayDate and switches DisplayMode to MonthView.
            this.CurrentDate = System.DateTime.Today;
            // All commands are created before ActiveViewDefinitionIndex is set, because its setter
            // calls InvalidateCanExecute on the two week-view commands and would hit null
            // references otherwise.
            this.UpdateGroupingCommand = new DelegateCommand(new Action<object>(this.UpdateGroupingCommandExecuted), new Predicate<object>(this.UpdateGroupingCommandCanExecute));
            this.SelectAllCommand = new DelegateCommand(new Action<object>(this.SelectAllCommandExecuted), new Predicate<object>(this.SelectAllCommandCanExecute));
            this.OverlayCommand = new DelegateCommand(new Action<object>(this.OverlayCommandExecuted), new Predicate<object>(this.OverlayCommandCanExecute));
            this.SetTodayCommand = new DelegateCommand(new Action<object>(this.SetTodayCommandExecuted), new Predicate<object>(this.SetTodayCommandCanExecute));
            this.SetWeekViewCommand = new DelegateCommand(new Action<object>(this.SetWeekViewCommandExecuted), new Predicate<object>(this.SetWeekViewCommandCanExecute));
            this.SetWorkWeekCommand = new DelegateCommand(new Action<object>(this.SetWorkWeekCommandExecuted), new Predicate<object>(this.SetWorkWeekCommandCanExecute));
            // Starting at 3 leaves both week commands executable, since their CanExecute only
            // rejects 2 and 1.
            this.ActiveViewDefinitionIndex = 3;
            // The collection is new, but it holds the same task instances as allTasks, so later
            // Category assignments are visible through the caller's objects.
            appointments = new ObservableCollection<MyAppointment>();
            ObservableCollection<GroupItem> items = new ObservableCollection<GroupItem>();

            foreach (var task in allTasks)
            {
                appointments.Add(task);
            }
            //Initalize the Plans column list
            var planList = new GroupItem()
            {
                Name = "Plans",
                Items = new ObservableCollection<MyColumn>()
            };

            // Distinct plan names come in first-seen order. Each column's color index is the
            // list's current count, so the first column resets the color pool and takes the first
            // palette color.
            foreach (var value in allTasks.Select(x => x.Plan).Distinct())
            {
                var col = new MyColumn() { DisplayName = value, PropertyName = value };
                col.CategoryColor = GetCategoryColor(planList.Items.Count);
                planList.Items.Add(col);
            }
            if (planList.Items.Count > 0)
            {
                // Only the first column starts selected, so the initial tab set has one tab per
                // grouping.
                planList.Items[0].IsSelected = true;
            }
            items.Add(planList);

            //Initalize the Buckets column list
            var bucketList = new GroupItem()
            {
                Name = "Buckets",
                Items = new ObservableCollection<MyColumn>()
            };
            foreach (var value in allTasks.Select(x => x.Bucket).Distinct())
            {
                var col = new MyColumn() { DisplayName = value, PropertyName = value };
                col.CategoryColor = GetCategoryColor(bucketList.Items.Count);
                bucketList.Items.Add(col);
            }
            if (bucketList.Items.Count > 0)
            {
                bucketList.Items[0].IsSelected = true;
            }
            items.Add(bucketList);

            //Initalize the Users column list
            var userList = new GroupItem()
            {
                Name = "Users",
                Items = new ObservableCollection<MyColumn>()
            };
            // Empty or null assignees are skipped here and collected under a single "No
            // Assignment" column appended last.
            foreach (var value in allTasks.Select(x => x.AssignedTo).Distinct())
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var col = new MyColumn() { DisplayName = value, PropertyName = value };
                    col.CategoryColor = GetCategoryColor(userList.Items.Count);
                    userList.Items.Add(col);
                }
            }
            // Add unassigned
            if (allTasks.Any(x => string.IsNullOrEmpty(x.AssignedTo)))
            {
                var col = new MyColumn() { DisplayName = "No Assignment", PropertyName = "No Assignment" };
                col.CategoryColor = GetCategoryColor(userList.Items.Count);
                userList.Items.Add(col);
            }
            if (userList.Items.Count > 0)
            {
                userList.Items[0].IsSelected = true;
            }
            items.Add(userList);

            // GroupItems is assigned before GroupByItem, and assigning planList runs the full
            // refresh. The schedule therefore opens grouped by plan, with one tab for the first
            // plan.
            GroupItems = items;

            GroupByItem = planList;
        }

        #region Category

        /// <summary>
        /// Gives each appointment a new Category with the brush of the column it falls under in the
        /// current grouping. This covers every column, selected or not. CategoryName is the color's
        /// string form, for example "#FF336699" for RGB 51,102,153. Appointments that match no
        /// column keep their previous category.
        /// </summary>
        private void UpdateAppointmentCategory()
        {
            foreach (var item in GroupByItem.Items)
            {
                List<MyAppointment> toUpdate = new List<MyAppointment>();
                if (GroupByItem.Name.Equals("Buckets"))
                {
                    toUpdate = this.Appointments.Where(a => a.Bucket.Equals(item.DisplayName)).ToList();
                }
                else if (GroupByItem.Name.Equals("Users"))
                {
                    // Maps an empty assignee to "No Assignment" in the same way the constructor
                    // named that column, so those tasks find its color.
                    toUpdate = this.Appointments.Where(a => (string.IsNullOrEmpty(a.AssignedTo) ? "No Assignment" : a.AssignedTo).Equals(item.DisplayName)).ToList();
                }
                else
                {
                    // Any grouping whose name is neither Buckets nor Users is treated as Plans,
                    // here and in FilterByProgramme.
                    toUpdate = this.Appointments.Where(a => a.Plan.Equals(item.DisplayName)).ToList();
                }

                foreach (var toApp in toUpdate)
                {
                    toApp.Category = new Category()
                    {
                        CategoryBrush = new SolidColorBrush(item.CategoryColor),
                        CategoryName = item.CategoryColor.ToString()
                    };
                }
            }
        }

        /// <summary>
        /// Return next color
        /// </summary>
        private Color GetCategoryColor(int totitem)
        {
            // Index 0 always gets the first palette color. Later indexes get a random color from
            // the pool, which is removed so there are no repeats until all 15 are used. Example
            // with 17 columns: column 1 is RGB 51,102,153, columns 2 to 15 use up the other 14 in
            // random order, and columns 16 and 17 draw from a refilled pool.
            Color color;
            if (totitem == 0)
            {
                colors = KnownColors.ToList();
                color = colors[0];
                colors.Remove(color);
            }
            else
            {
                if (colors.Count > 0)
                {
                    // Because of Random, colors other than the first differ between runs.
                    color = colors[r.Next(colors.Count)];
                    colors.Remove(color);
                }
                else
                {
                    colors = KnownColors.ToList();
                    color = colors[r.Next(colors.Count)];
                    colors.Remove(color);
                }
            }
            return color;
        }
        private string CheckedItem
        {
            get { return this.checkedItem; }
            set { this.checkedItem = value; }
        }
        #endregion

        #region Tabs

        public TabViewModel SelectedTab
        {
            get
            {
                // In overlay mode the getter always returns null, but the stored tab is kept for
                // when overlay is turned off.
                if (Overlay)
                {
                    return null;
                }
                return this._selectedTab;
            }
            set
            {
                this._selectedTab = value;
                this.OnPropertyChanged(() => SelectedTab);
                // Changing the tab changes which appointments pass Filter, so the predicate is
                // re-announced.
                this.OnPropertyChanged(() => AppoitmentsFilter);
            }
        }

        /// <summary>
        /// Update Tab items
        /// </summary>
        public void UpdateTabs()
        {
            // Expects GroupByItem to be set, since it is dereferenced before the Items null check.
            ObservableCollection<TabViewModel> items = new ObservableCollection<TabViewModel>();
            if (GroupByItem.Items != null)
            {
                if (Overlay)
                {
                    var tab = new TabViewModel(this);
                    // Overlay shows one tab whose header joins the selected names, for example
                    // "Plan A, Plan B". It has no background color.
                    tab.Header = string.Join(", ", GroupByItem.Items.Where(x => x.IsSelected).Select(x => x.DisplayName).ToArray());
                    items.Add(tab);
                    SelectedTab = null;
                }
                else
                {
                    //fill the tabs
                    foreach (var item in GroupByItem.Items.Where(x => x.IsSelected))
                    {
                        TabViewModel ret = new TabViewModel(this);
                        ret.Header = item.DisplayName;
                        ret.Background = new SolidColorBrush(item.CategoryColor);
                        items.Add(ret);
                    }

                    //select the tab
                    TabViewModel selected = (!string.IsNullOrEmpty(this.CheckedItem)) ? items.FirstOrDefault((s) => s.Header == this.CheckedItem) : null;
                    // Selection priority: the CheckedItem header, then the previously selected
                    // tab's header if it is still present, then the first tab. If no columns are
                    // selected, the selection is null.
                    selected = ((selected == null) ? ((this.SelectedTab != null) ? items.FirstOrDefault((s) => s.Header == this.SelectedTab.Header) : null) : selected);
                    if (selected == null && items.Count > 0)
                    {
                        selected = items[0];
                    }

                    SelectedTab = selected;
                    // Cleared so a clicked column steers the selection only once.
                    CheckedItem = null;
                }
            }
            // Tabs raises no change itself; the GroupByItem setter announces it after this method
            // returns.
            Tabs = items;

            // Runs after Tabs is replaced so the new tabs' remove commands re-evaluate.
            InvalidateCommands();
        }

        /// <summary>
        /// Remove tabs
        /// </summary>
        /// <param name="tabItem"></param>
        public void RemoveItem(TabViewModel tabItem)
        {
            // In overlay mode the single tab's header is the joined names, so it matches a column
            // only when exactly one column is selected.
            Tabs.Remove(tabItem);
            if (GroupByItem != null)
            {
                var item = GroupByItem.Items.FirstOrDefault(a => a.DisplayName == tabItem.Header);
                if (item != null)
                {
                    item.IsSelected = false;
                }
                // The self-assignment rebuilds the tabs from the remaining selected columns and
                // refilters the appointments.
                GroupByItem = GroupByItem;
            }
        }
        private void InvalidateCommands()
        {
            foreach (TabViewModel tb in Tabs)
            {
                tb.RemoveItemCommand.InvalidateCanExecute();
            }
        }
        /// <summary>
        /// Gets or sets the tabs.
        /// </summary>
        /// <value>The tabs.</value>
        public ObservableCollection<TabViewModel> Tabs
        {
            get { return _tabs; }
            set { _tabs = value; }
        }

        #endregion

        #region view Columns
        public ICollectionView GroupItemsView
        {
            get { return _groupItemsview; }
            // The cast throws InvalidCastException for any view that is not a ListCollectionView.
            set { _groupItemsview = (ListCollectionView)value; }
        }

        public string TextSearch
        {
            get
            {
                return _TextSearch;
            }
            set
            {
                _TextSearch = value;

                // The change is raised before the filter is applied. The setter needs
                // GroupItemsView to be non-null.
                OnPropertyChanged("TextSearch");

                if (string.IsNullOrEmpty(value))
                {
                    GroupItemsView.Filter = null;
                }
                else
                {
                    // Case-insensitive substring match on DisplayName; for example, "pl" keeps
                    // "Plan A". A null or empty value removes the filter.
                    GroupItemsView.Filter = o => ((MyColumn)(o)).DisplayName.ToLower().Contains(value.ToLower());
                }
            }
        }


        #endregion

        #region Scheduler Properties

        /// <summary>
        /// Gets or sets the main calendar date and with this triggers the build of the timeline.
        /// </summary>
        public DateTime CurrentDate
        {
            get
            {
                return currentDate;
            }
            set
            {
                // Every set, even to the same date, also moves DisplayDate and resets DisplayMode
                // to MonthView.
                currentDate = value;
                this.DisplayDate = value;
                this.DisplayMode = DisplayMode.MonthView;
                this.OnPropertyChanged(() => CurrentDate);
            }
        }

        /// <summary>
        /// Gets or sets the display date.
        /// </summary>
        public DateTime DisplayDate
        {
            get
            {
                return this.displayDate;
            }
            set
            {
                this.displayDate = value;
                this.OnPropertyChanged(() => DisplayDate);
            }
        }

        /// <summary>
        /// Gets or sets the display mode.
        /// </summary>
        public DisplayMode DisplayMode
        {
            get
            {
                return this.displayMode;
            }
            set
            {
                this.displayMode = value;
                this.OnPropertyChanged(() => DisplayMode);
            }
        }

        /// <summary>
        /// Gets or sets the Update Grouping command.
        /// </summary>
        public DelegateCommand UpdateGroupingCommand
        {
            get
            {
                return this.updateGroupingCommand;
            }
            set
            {
                this.updateGroupingCommand = value;
            }
        }

        /// <summary>
        /// Executes the UpdateGrouping command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void UpdateGroupingCommandExecuted(object parameter)
        {
            // Error control if you select zero items in Bucket/Users/Plans column
            ObservableCollection<MyColumn> items = GroupByItem.Items;
            // If nothing is selected, the first column is forced on so there is always a tab. An
            // empty list is left as it is.
            if (items.Count > 0)
            {
                if (!items.Any(x => x.IsSelected))
                {
                    items[0].IsSelected = true;
                }
            }
            GroupByItem.Items = items;

            // The parameter is the display name of the clicked column. It is remembered only if
            // that column ends up selected, so the rebuilt tabs select its tab.
            if (parameter != null)
            {
                var checkedItem = items.FirstOrDefault(a => a.DisplayName.Equals(parameter.ToString()));
                if (checkedItem != null && checkedItem.IsSelected == true)
                {
                    CheckedItem = parameter.ToString();
                }
            }

            // The self-assignment runs the full refresh with the updated selection.
            GroupByItem = GroupByItem;
        }

        /// <summary>
        /// Determines whether the UpdateGrouping command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// If the Update Grouping command can be executed returns true, otherwise false.
        /// </returns>
        public bool UpdateGroupingCommandCanExecute(object parameter)
        {
            return true;
        }

        public bool SelectAll
        {
            get
            {
                return selectAll;
            }
            set
            {
                // No change is raised here; the GroupByItem setter recomputes SelectAll and
                // announces it.
                selectAll = value;
            }
        }

        public DelegateCommand SelectAllCommand
        {
            get
            {
                return this.selectAllCommand;
            }
            set
            {
                this.selectAllCommand = value;
            }
        }

        /// <summary>
        /// Executes the SelectAll command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void SelectAllCommandExecuted(object parameter)
        {
            // A non-null parameter must be a bool or the cast throws. Null does nothing.
            if (parameter != null)
            {
                //Remove the filtered text so the result will be reset
                TextSearch = string.Empty;
                //Pass bool value to the items
                var items = GroupByItem.Items;
                foreach (var item in items)
                {
                    item.IsSelected = (bool)parameter;
                }
                // Deselecting all still leaves the first column selected, so at least one tab
                // remains.
                if ((bool)parameter == false && items.Count > 0)
                {
                    items[0].IsSelected = true;
                }
                GroupByItem.Items = items;
                GroupByItem = GroupByItem;
            }
        }

        /// <summary>
        /// Determines whether the SelectAll command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// If the SelectAll command can be executed returns true, otherwise false.
        /// </returns>
        public bool SelectAllCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Merge Tabs/One Tab
        /// </summary>
        public bool Overlay
        {
            get
            {
                return overlay;
            }
            set
            {
                // No change is raised; the OverlayCommand refresh reads the new value.
                overlay = value;
            }
        }
        public DelegateCommand OverlayCommand
        {
            get
            {
                return this.overlayCommand;
            }
            set
            {
                this.overlayCommand = value;
            }
        }

        /// <summary>
        /// Executes the Overlay command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void OverlayCommandExecuted(object parameter)
        {
            // Any non-null parameter only triggers a refresh. Its value is ignored and does not
            // change Overlay.
            if (parameter != null)
            {
                GroupByItem = GroupByItem;
            }
        }

        /// <summary>
        /// Determines whether the Overlay command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// If the Overlay command can be executed returns true, otherwise false.
        /// </returns>
        public bool OverlayCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// View did not give me any filter. I have to filter based on Filter object when chage the tab/groupby/overlay
        /// </summary>
        public Predicate<IAppointment> AppoitmentsFilter
        {
            get
            {
                // Returns a new delegate over Filter on each get. The predicate always reads the
                // current Overlay, SelectedTab and GroupByItem state.
                return Filter;
            }
        }

        private bool Filter(IAppointment appointment)
        {
            var task = appointment as MyAppointment;
            // Appointments that are not MyAppointment, or whose TaskId is null, are always hidden.
            if (task != null && task.TaskId != null)
            {
                return this.FilterByProgramme(task);
            }

            return false;
        }



        private bool FilterByProgramme(MyAppointment appointment)
        {
            if (Overlay)
            {
                // In overlay mode, an appointment is shown if its value for the current grouping
                // is among the selected column names.
                var tabsNames = GroupByItem.Items.Where(x => x.IsSelected).Select(x => x.DisplayName);
                if (GroupByItem.Name.Equals("Buckets"))
                {
                    return tabsNames.Contains(appointment.Bucket);
                }
                else if (GroupByItem.Name.Equals("Users"))
                {
                    return tabsNames.Contains(string.IsNullOrEmpty(appointment.AssignedTo) ? "No Assignment" : appointment.AssignedTo);
                }
                else
                {
                    return tabsNames.Contains(appointment.Plan);
                }
            }

            // When there is no selected tab outside overlay, for example in a grouping with no
            // columns, every appointment is shown.
            if (SelectedTab == null)
            {
                return true;
            }
            if (GroupByItem.Name.Equals("Buckets"))
            {
                return appointment.Bucket.Equals(SelectedTab.Header);
            }
            else if (GroupByItem.Name.Equals("Users"))
            {
                return (string.IsNullOrEmpty(appointment.AssignedTo) ? "No Assignment" : appointment.AssignedTo).Equals(SelectedTab.Header);
            }
            else
            {
                return appointment.Plan.Equals(SelectedTab.Header);
            }
        }
        #endregion



        public DelegateCommand SetTodayCommand { get; set; }

        public DelegateCommand SetWorkWeekCommand { get; set; }

        public DelegateCommand SetWeekViewCommand { get; set; }

        private int activeViewDefinitionIndex;
        public int ActiveViewDefinitionIndex
        {
            get
            {
                return this.activeViewDefinitionIndex;
            }
            set
            {
                this.activeViewDefinitionIndex = value;
                // Re-evaluating both week commands disables the one matching the new index.
                // InvalidateRequerySuggested asks WPF to re-query other command bindings.
                this.OnPropertyChanged(() => ActiveViewDefinitionIndex);
                this.SetWorkWeekCommand.InvalidateCanExecute();
                this.SetWeekViewCommand.InvalidateCanExecute();
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        public void SetTodayCommandExecuted(object parameter)
        {
            // Goes through CurrentDate, so it also resets DisplayDate and switches to MonthView.
            this.CurrentDate = DateTime.Today;
        }

        public void SetWorkWeekCommandExecuted(object parameter)
        {
            this.ActiveViewDefinitionIndex = 2;
        }

        public void SetWeekViewCommandExecuted(object parameter)
        {
            this.ActiveViewDefinitionIndex = 1;
        }

        public bool SetTodayCommandCanExecute(object parameter)
        {
            return true;
        }

        public bool SetWorkWeekCommandCanExecute(object parameter)
        {
            // Disabled while the index is already 2, the value this command sets.
            return ActiveViewDefinitionIndex != 2;
        }

        public bool SetWeekViewCommandCanExecute(object parameter)
        {
            // Disabled while the index is already 1, the value this command sets.
            return ActiveViewDefinitionIndex != 1;
        }

        public void UpdatePropertyChanges()
        {
            // Public entry point that forces the full GroupByItem refresh without changing the
            // grouping.
            GroupByItem = GroupByItem;
        }
        
    }



}
