/*
 * A WPF Metro dialog that works as one of several pickers, chosen by which constructor builds it:
 * a bucket list, an assignee picker, a status list, a plan/bucket picker for export or import, a
 * start/due date picker, or a category list. Each constructor fills its own backing collection,
 * sets a mode flag and shows or hides the matching panels. When the window first renders in plan
 * mode, it loads the user's plans through GraphApi on a worker thread, and picking a plan then
 * loads that plan's buckets. btnOk_Click checks the modes in a fixed order and leaves the outcome
 * in SelectedObject or StartDueDateInfo, with DialogResult telling the caller whether to use it.
 */
using log4net;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for SelectObject.xaml
    /// </summary>
    public partial class SelectObject : MetroWindow
    {
        /// <summary>
        /// Logger shared by all instances and named after this class; it records exceptions from
        /// first render and from plan and bucket loading.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private object selectedObject = null;
        /// <summary>
        /// Its type depends on the mode: a PlannerBucket, a SelectionObject for a status, a
        /// List&lt;TaskCategory&gt;, a list of User objects, or a four-item List&lt;object&gt; for
        /// the plan picker.
        /// </summary>
        public object SelectedObject { get { return selectedObject; } set { selectedObject = value; } }

        private TaskPeriodInfo startDueDateInfo = null;
        /// <summary>
        /// Set only when OK is pressed in start/due date mode.
        /// </summary>
        public TaskPeriodInfo StartDueDateInfo {  get { return startDueDateInfo; } set { startDueDateInfo = value; } }

        private List<int> categories = null;
        public List<int> Categories { get { return categories; } set { categories = value; } }

        /// <summary>
        /// These start empty rather than null, so btnOk_Click can test Count in every mode; each
        /// constructor replaces only the collection it uses.
        /// </summary>
        private ObservableCollection<Microsoft.Graph.PlannerBucket> _allBuckets = new ObservableCollection<Microsoft.Graph.PlannerBucket>();
        private ObservableCollection<UserWrapper> _allMembers = new ObservableCollection<UserWrapper>();
        private ObservableCollection<TaskCategory> _allCategories = new ObservableCollection<TaskCategory>();

        private bool _isStartDueDatePicker = false;
        private bool _isAssineePicker = false;
        private bool _isPlanPicker = false;
        /// <summary>
        /// Guards OnContentRendered so plans load at most once per window.
        /// </summary>
        private bool _shown = false;

        /// <summary>
        /// Keeps the full PlannerBucket objects in _allBuckets and lists only Id and Name rows; OK
        /// maps the chosen row back to its bucket by Id. An empty list shows no rows, so OK falls
        /// through to the "please select" message.
        /// </summary>
        public SelectObject(List<Microsoft.Graph.PlannerBucket> buckets)
        {
            InitializeComponent();
            Height = 310;
            Title = Localize.str_SelectTask;

            // Bucket
            _allBuckets = new ObservableCollection<Microsoft.Graph.PlannerBucket>(buckets);

            foreach (var b in buckets)
            {
                lvObjects.Items.Add(new SelectionObject() { Id = b.Id, Name = b.Name });
            }
        }

        /// <summary>
        /// Hides the list and date panels and shows the assignee panel; UpdateUserSource then
        /// splits members by their Assigned flag, so members already flagged appear in the assigned
        /// list when the dialog opens.
        /// </summary>
        public SelectObject(List<UserWrapper> members)
        {
            InitializeComponent();
            Title = Localize.str_SelectAssignee;

            // Members
            _allMembers = new ObservableCollection<UserWrapper> (members);
            _isAssineePicker = true;

            Height = 430;
            Width = 260;

            lvObjects.Visibility = Visibility.Collapsed;
            spDatePicker.Visibility = Visibility.Collapsed;
            spAssignee.Visibility = Visibility.Visible;

            UpdateUserSource();
        }

        /// <summary>
        /// Constructor ctor for Picker
        /// </summary>
        /// <param name="picker"></param>
        public SelectObject(string picker)
        {
            InitializeComponent();
            
            /* Type of Picker */
            if (picker == "Status" || picker == "Percentile")
            {
                Title = Localize.str_SelectStatus;
                // Ids are the percent values 0, 50 and 100; OK recognises these rows by matching
                // Name against the Status enum names.
                lvObjects.Items.Add(new SelectionObject() { Id = "0", Name = PlannerAddIn.Consent.Status.NotStarted.ToString() });
                lvObjects.Items.Add(new SelectionObject() { Id = "50", Name = PlannerAddIn.Consent.Status.InProgress.ToString() });
                lvObjects.Items.Add(new SelectionObject() { Id = "100", Name = PlannerAddIn.Consent.Status.Completed.ToString() });
            }
            else if (picker == Localize.str_Export || picker == Localize.str_Import.Replace("{0}", CurrentEnv.CSV_EXT))
            {
                Title = picker;
                _isPlanPicker = true;
                Height = 260;
                // {0} becomes the My Plans label and {1} the lower-case export or import word,
                // depending on whether picker equals the export text.
                lbPlanHeader.Text = Localize.str_PickPlanFromAllOF.Replace("{0}", Localize.str_MyPlans)
                                                                  .Replace("{1}", picker.Equals(Localize.str_Export) ? Localize.str_export.ToLower() : Localize.str_import.ToLower());
                Width = 350;

                /* Reset here */
                cbSpecificBucket.IsChecked = false;
                ddbtnAllBuckets.Visibility = Visibility.Collapsed;

                lvObjects.Visibility = Visibility.Collapsed;
                spDatePicker.Visibility = Visibility.Collapsed;
                spPlans.Visibility = Visibility.Visible;
            } 
            else
            {
                Title = Localize.str_SelectStartData;
                Width = 600;
                _isStartDueDatePicker = true;

                // Both dates start in "keep the existing date" mode, where only a day offset is
                // entered.
                cbstUExisting.IsChecked = true;
                cbdtUExisting.IsChecked = true;
            }
        }

        /// <summary>
        /// Categories
        /// </summary>
        /// <param name="categories"></param>
        public SelectObject(List<TaskCategory> categories)
        {
            InitializeComponent();
            Title = Localize.str_SelectCategories;
            Height = 300;

            _allCategories = new ObservableCollection<TaskCategory>(categories);
            lvCategories.ItemsSource = _allCategories;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
                return;

            _shown = true;
            // InitializePlans is async void and catches its own errors, so this catch sees only
            // failures raised before its first await.
            try
            {
                if (_isPlanPicker)
                {
                    ShowProgressBar(true);
                    InitializePlans();
                }
            }
            catch (Exception ax)
            {
                ShowProgressBar(false);
                Log.Error(ax);
                MessageBox.Show(Common.GetDetailedMsg(ax), Localize.str_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// GetMyPlans runs on a worker thread to keep the window responsive; the code after the
        /// await runs on the UI thread, where it can touch the dropdown. With no plans, the
        /// dropdown is left unchanged and only the progress bar is hidden.
        /// </summary>
        private async void InitializePlans()
        {
            try
            {
                var data = await Task.Run(() =>
                {
                    return new ObservableCollection<Plan>(PlannerLib.Consent.GraphApi.GetMyPlans());
                });

                if (data != null && data.Count > 0)
                {
                    // The source is cleared before being set again, and the first plan is selected
                    // so that a plan is preselected.
                    ddbtnAllPlans.ItemsSource = null;
                    ddbtnAllPlans.ItemsSource = data;
                    ddbtnAllPlans.SelectedItem = data[0];
                }
            }
            catch (Exception ax)
            {
                Log.Error(ax);
                MessageBox.Show(Common.GetDetailedMsg(ax), Localize.str_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Nothing happens when the selection is cleared or the item is not a Plan.
        /// </summary>
        private void ddbtnAllPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ddbtnAllPlans.SelectedItem == null)
                return;

            var plan = ddbtnAllPlans.SelectedItem as Plan;
            if (plan != null)
            {
                ShowProgressBar(true);
                InitializeBuckets(plan);
            }
        }

        /// <summary>
        /// Loads buckets for the chosen plan on a worker thread and preselects the first one. When
        /// there are none, the source is cleared so buckets from a previously chosen plan don't
        /// remain selectable.
        /// </summary>
        private async void InitializeBuckets(Plan selectedPlan)
        {
            try
            {
                var buckets = await Task.Run(() =>
                {
                    return PlannerLib.Consent.GraphApi.GetBuckets(selectedPlan?.PlanId);
                });

                if (buckets != null && buckets.Any())
                {
                    ddbtnAllBuckets.ItemsSource = buckets;
                    ddbtnAllBuckets.SelectedIndex = 0;
                }
                else
                    ddbtnAllBuckets.ItemsSource = null;
            }
            catch (Exception ax)
            {
                MessageBox.Show(Common.GetDetailedMsg(ax), Localize.str_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Error(ax);
            }
            finally
            {
                ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Visibility is changed only when it differs from the requested state.
        /// </summary>
        private void ShowProgressBar(bool status)
        {
            if (status && !progressBar.IsVisible)
                progressBar.Visibility = Visibility.Visible;
            else if (!status && progressBar.IsVisible)
                progressBar.Visibility = Visibility.Collapsed;
        }

        #region BTN_OK_CLICK
        /// <summary>
        /// btnOk click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if(lvObjects.SelectedItem != null && lvObjects.SelectedItems.Count == 1)
            {
                var selectedItem = lvObjects.SelectedItem as SelectionObject;

                if (_allBuckets.Count > 0 && _allBuckets.Any(x => x.Id == selectedItem.Id))
                    SelectedObject = _allBuckets.Where(x => x.Id == selectedItem.Id).FirstOrDefault();
                else if (Enum.GetValues(typeof(PlannerAddIn.Consent.Status)).Cast<PlannerAddIn.Consent.Status>().ToList().Any(x => x.ToString() == selectedItem.Name))
                    SelectedObject = selectedItem;

                DialogResult = true;
            }
            else if (_allCategories != null && _allCategories.Count > 0)
            {
                // Only categories whose Status is true are returned; this may be an empty list and
                // still closes with true.
                SelectedObject = _allCategories.Where(x => x.Status).ToList();
                DialogResult = true;
            }
            else if(_isAssineePicker)
            {
                // Each assigned wrapper is converted with "as" to User, so the caller gets Graph
                // users rather than wrappers.
                SelectedObject = _allMembers.Where(x => x.Assigned).Select(x => x as User).ToList();
                DialogResult = true;
            }
            else if (_isPlanPicker)
            {
                if(ddbtnAllPlans.SelectedItem != null)
                {
                    // The bucket is null unless the box is checked and a bucket is selected, even
                    // if the hidden dropdown still holds a selection.
                    var bucket = (cbSpecificBucket.IsChecked.Value && ddbtnAllBuckets.SelectedItem != null) ? (ddbtnAllBuckets.SelectedItem as Microsoft.Graph.PlannerBucket) : null;
                    // Callers read these by position: plan, bucket or null, include-attachments
                    // flag, include-conversation flag.
                    SelectedObject = new List<object>() {(ddbtnAllPlans.SelectedItem as Plan), bucket, cbIncludeAttachements.IsChecked.Value, cbIncludeConversation.IsChecked.Value};
                    DialogResult = true;
                }
                else DialogResult = false;
            }
            else if (_isStartDueDatePicker)
            {
                StartDueDateInfo = new TaskPeriodInfo();
                if (cbstUExisting.IsChecked.Value)
                {
                    // DateTime.MinValue marks "keep the existing start date", shifted by the
                    // offset; an empty numeric box counts as 0.
                    StartDueDateInfo.StartDate = DateTime.MinValue;
                    StartDueDateInfo.PlusStartDate = nudPlusSD.Value ?? 0;
                }
                else
                {
                    // Null means no start date; a picked date is reduced to a UTC date without
                    // time by GetUtcDateWithOutTime.
                    StartDueDateInfo.StartDate = null;
                    if (dtpStartDate.SelectedDate.HasValue)
                        StartDueDateInfo.StartDate = dtpStartDate.SelectedDate.Value.GetUtcDateWithOutTime();
                }

                if (cbdtUExisting.IsChecked.Value )
                {
                    StartDueDateInfo.DueDate = DateTime.MinValue;
                    StartDueDateInfo.PlusDueDate = nudPlusDD.Value ?? 0;
                }
                else
                {
                    StartDueDateInfo.DueDate = null;
                    if (dtpDueDate.SelectedDate.HasValue)
                        StartDueDateInfo.DueDate = dtpDueDate.SelectedDate.Value.GetUtcDateWithOutTime();
                }

                // Keeping both dates with zero offsets would change nothing, so the dialog returns
                // false. For example, start kept +0 and due kept +0 gives false, while start kept
                // +2 gives true.
                if (StartDueDateInfo.StartDate.HasValue && (StartDueDateInfo.StartDate.Value == DateTime.MinValue))
                {
                    if (StartDueDateInfo.DueDate.HasValue)
                    {
                        if (StartDueDateInfo.DueDate.Value == DateTime.MinValue && StartDueDateInfo.PlusStartDate == 0 && StartDueDateInfo.PlusDueDate == 0)
                        {
                            DialogResult = false;
                            return;
                        }
                    }
                }
                
                DialogResult = true;
            }
            else
                MessageBox.Show(Localize.str_PleaseSelectData, Localize.str_Info, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        /// <summary>
        /// Clears the date and offset on every toggle so a value from the other mode is not carried
        /// over. It reads IsChecked itself, so checked means an offset with the date picker
        /// disabled and unchecked means the reverse.
        /// </summary>
        private void cbstUExisting_Checked(object sender, RoutedEventArgs e)
        {
            dtpStartDate.SelectedDate = null;
            nudPlusSD.Value = 0;
            if (cbstUExisting.IsChecked.Value)
            {
                dtpStartDate.IsEnabled = false;
                nudPlusSD.IsEnabled = true;
                dtpStartDate.SetValue(TextBoxHelper.WatermarkProperty, Localize.str_NoNeed);
            }
            else
            {
                dtpStartDate.IsEnabled = true;
                nudPlusSD.IsEnabled = false;
                dtpStartDate.SetValue(TextBoxHelper.WatermarkProperty, Localize.str_SelectADate);
            } 
        }

        private void cbdtUExisting_Checked(object sender, RoutedEventArgs e)
        {
            dtpDueDate.SelectedDate = null;
            nudPlusDD.Value = 0;
            if (cbdtUExisting.IsChecked.Value)
            {
                dtpDueDate.IsEnabled = false;
                nudPlusDD.IsEnabled = true;
                dtpDueDate.SetValue(TextBoxHelper.WatermarkProperty, Localize.str_NoNeed);
            }
            else
            {
                dtpDueDate.IsEnabled = true;
                nudPlusDD.IsEnabled = false;
                dtpDueDate.SetValue(TextBoxHelper.WatermarkProperty, Localize.str_SelectADate);
            }
        }

        /// <summary>
        /// Clears every assignment and rebuilds both lists; ToList gives the List needed for
        /// ForEach.
        /// </summary>
        private void cbUnAssigned_Checked(object sender, RoutedEventArgs e)
        {
            _allMembers.ToList().ForEach(x => x.Assigned = false);
            UpdateUserSource();
        }

        /// <summary>
        /// Both lists are rebuilt as new snapshots of _allMembers, so the search filter is attached
        /// again to each new default view. Height grows by 20 per assigned member from 430, so 2
        /// gives 470 and 3 gives 490, with a maximum of 510 for four or more.
        /// </summary>
        private void UpdateUserSource()
        {
            // update the assignee source
            lvUnAssignedUsers.ItemsSource = _allMembers.Where(x => !x.Assigned).ToList();
            CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource).Filter = new Predicate<object>(UserFilter);

            // check the assigned list
            if (_allMembers.Any(x => x.Assigned)) // update assigned users
            {
                spPicker.Visibility = Visibility.Visible;
                var items = _allMembers.Where(x => x.Assigned).ToList();
                lvAssignedUsers.ItemsSource = items;
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Filter = new Predicate<object>(UserFilter);
                cbUnAssigned.IsChecked = false;
                Height = (items.Count >= 4) ? 510 : 430 + (items.Count * 20);
            }
            else
            {
                Height = 430;
                cbUnAssigned.IsChecked = true;
                spPicker.Visibility = Visibility.Collapsed;
                lvAssignedUsers.ItemsSource = null;
            }
        }

        #region Text-Search
        /// <summary>
        /// Empty search text shows everyone; otherwise it does a case-insensitive substring match
        /// on DisplayName or Mail, so "ann" matches "Joanne". A null field never matches, because
        /// the lifted comparison with null is false.
        /// </summary>
        private bool UserFilter(Object item)
        {
            if (String.IsNullOrEmpty(txtUser.Text))
            {
                return true;
            }
            UserWrapper user = item as UserWrapper;
            return ((user.DisplayName?.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0) || (user.Mail?.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refreshing the views reapplies UserFilter with the new text; the assigned list has
            // no source when nobody is assigned, hence the null check.
            CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource).Refresh();
            if (lvAssignedUsers.ItemsSource != null)
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
        }
        #endregion

        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the member Id used to find the wrapper whose flag is
            // cleared.
            var bt = (Button)sender;
            var removeAssigne =  _allMembers.FirstOrDefault(x => x.Id.Equals(bt.Tag.ToString()));
            removeAssigne.Assigned = false;

            UpdateUserSource();
        }

        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as removal by the Id in Tag, but it marks the member as assigned before
            // rebuilding the lists.
            var bt = (Button)sender;
            var assignee = _allMembers.FirstOrDefault(x => x.Id.Equals(bt.Tag.ToString()));
            assignee.Assigned = true;

            UpdateUserSource();
        }

        /// <summary>
        /// Only shows or hides the dropdown; OK checks the same box before using its selection.
        /// </summary>
        private void cbSpecificBucket_Click(object sender, RoutedEventArgs e)
        {
            if (cbSpecificBucket.IsChecked.Value)
                ddbtnAllBuckets.Visibility = Visibility.Visible;
            else
                ddbtnAllBuckets.Visibility = Visibility.Collapsed;
        }
    }
}
