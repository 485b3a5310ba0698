/*
 * Runs a window that creates a Planner task through GraphApi. After the first render it loads the
 * user's plans. Each plan selection reloads that plan's buckets, group members, category labels
 * and custom-field editors. The user sets the title, assignees, categories, progress, priority,
 * dates, checklist, description and custom values; assignees are toggled through the Assigned flag
 * on _allMembers, and custom values are bound into CustomValues by field Id. On Add, the inputs
 * are checked, a PlannerTask2 is built and created, notification posts are sent and the task
 * details are patched. ResultData then gets the plan, the task and a resolved wrapper before
 * DialogResult is set to true. The loaders are async void and run Graph calls on worker threads,
 * then resume on the UI thread to update controls.
 */
using log4net;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Graph;
using System.Text.RegularExpressions;
using PlannerLib.BE;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using PlannerLib;
using PlannerAddIn.BE;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for UcAddTask.xaml
    /// </summary>
    public partial class UcAddTask : MetroWindow
    {
        #region Local Variables

        /// <summary>
        /// One logger per class, named after the declaring type and shared by every window
        /// instance.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public event PlannerTaskAddDelegate PlannerTaskAdded;
        /// <summary>
        /// Plans from GetMyPlans, bound to ddbtnAllPlans. InitializePlans replaces the whole
        /// collection rather than filling it.
        /// </summary>
        private ObservableCollection<Plan> _allPlans = new ObservableCollection<Plan>();
        /// <summary>
        /// Buckets of the currently selected plan. They are also handed to the resolved wrapper as
        /// the plan's bucket list.
        /// </summary>
        private IEnumerable<PlannerBucket> _allBuckets = new List<PlannerBucket>();
        /// <summary>
        /// Details of the selected plan, fetched in InitializeCategories. They supply the six
        /// category names and are passed as ProjectDetail when the resolved wrapper is built.
        /// </summary>
        private PlannerPlanDetails projectDetails;
        /// <summary>
        /// Group members of the selected plan, each wrapped with an Assigned flag. This list feeds
        /// the assignee lists, the assignee context menu, CC suggestions and the assignment ids of
        /// the new task.
        /// </summary>
        private List<UserWrapper> _allMembers = new List<UserWrapper>();
        /// <summary>
        /// Filled only after a task is created, in the order plan, created task, resolved wrapper.
        /// Callers read it once the dialog returns true.
        /// </summary>
        public List<object> ResultData = new List<object>();
        /// <summary>
        /// Always six entries after a plan loads, one per category slot. Status is true for the
        /// checked ones.
        /// </summary>
        private ObservableCollection<TaskCategory> _allCategories = new ObservableCollection<TaskCategory>();
        /// <summary>
        /// Keyed by custom field Id. Editors bind to it through indexer paths such as
        /// "CustomValues[id]", so the values typed land here under that key.
        /// </summary>
        private Dictionary<string, object> customVal = new Dictionary<string, object>();
        /// <summary>
        /// Custom fields of the selected plan that are not Planner fields. Required ones are
        /// checked before the task is created.
        /// </summary>
        private List<CustomField> _customFields;
        /// <summary>
        /// Checklist rows shown in listCkList. Blank names are skipped when the rows become task
        /// checklist items.
        /// </summary>
        private ObservableCollection<TaskChecklist> _ckList = new ObservableCollection<TaskChecklist>();
        /// <summary>
        /// Plan id to preselect once plans arrive. Null or an unknown id falls back to the first
        /// plan.
        /// </summary>
        private string _targetPlanId = null;
        /// <summary>
        /// Stops OnContentRendered from loading plans a second time.
        /// </summary>
        private bool _shown;
        /// <summary>
        /// assigneeLabel and assigneeTextBlock hold the target of a pending assignee pick between btnAssign_Click
        /// opening the menu and MiAssignee_Click handling the choice.
        /// </summary>
        private Label assigneeLabel;
        /// <summary>
        /// btnAssign_Click sets one of these two and clears the other, so MiAssignee_Click writes
        /// to a single target.
        /// </summary>
        private TextBlock assigneeTextBlock;
        /// <summary>
        /// Maps the Id of each "assignee" custom field to the TextBlock that shows its chosen
        /// member. It is rebuilt empty on every plan selection.
        /// </summary>
        private Dictionary<string, TextBlock> CustomButtons = new Dictionary<string, TextBlock>();
        #endregion

        #region Public Variables

        /// <summary>
        /// Binding target for all custom-field editors. ddbtnAllPlans_SelectionChanged swaps in a
        /// new dictionary, so values from a previous plan are dropped.
        /// </summary>
        public Dictionary<string, object> CustomValues
        {
            get { return customVal; }
            set { customVal = value; }
        }
        public List<CustomField> CustomFields
        {
            get { return _customFields; }
            set { _customFields = value; }
        }
        private List<int> PlannerCategories
        {
            get
            {
                // Label numbers of the checked categories: Id is the number less one. Example:
                // checking the entries mapped to category1 and category3 gives [1, 3].
                return _allCategories.Where(a => a.Status).Select(item => Convert.ToInt32(item.Id) + 1).ToList();
            }

        }

        /// <summary>
        /// Plan to preselect, taken from the constructor argument.
        /// </summary>
        private string TargetPlanId
        {
            get { return _targetPlanId; }
            set { _targetPlanId = value; }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the optional plan id. Loading waits until the window content is rendered.
        /// </summary>
        public UcAddTask(string _defaultPlanId = null)
        {
            InitializeComponent();
            TargetPlanId = _defaultPlanId;
        }

        /// <summary>
        /// Runs the first-render setup once. Loading starts only after the window has content, so
        /// the progress bar and the combo boxes already exist.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;
            _shown = true;

            try
            {
                // The bar is hidden again by InitializeMembers when members arrive, or by any
                // failure path.
                ShowProgressBar(true);
                // This call is not awaited, so the combo setup below runs while the plans are
                // still loading.
                InitializePlans();
                // The defaults are picked by enum declaration order: the first Status value and
                // the third Priority value.
                cmbAllProgress.ItemsSource = Enum.GetValues(typeof(PlannerAddIn.Consent.Status));
                cmbAllProgress.SelectedItem = cmbAllProgress.Items[0];
                cmbAllPriority.ItemsSource = Enum.GetValues(typeof(PlannerAddIn.Consent.Priority));
                cmbAllPriority.SelectedItem = cmbAllPriority.Items[2];
                listCkList.ItemsSource = _ckList;
            }

            catch (Exception ex)
            {
                ShowProgressBar(false);
                Log.Error(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Public Async methods


        async private void InitializePlans()
        {
            try
            {
                // GetMyPlans runs on the thread pool. ConfigureAwait(true) resumes on the UI
                // thread, which the control updates below require.
                _allPlans = await System.Threading.Tasks.Task.Run(() => new ObservableCollection<PlannerAddIn.Consent.Plan>(GraphApi.GetMyPlans())).ConfigureAwait(true);
                // Now show this list
                if (_allPlans != null && _allPlans.Count > 0)
                {
                    // Clearing ItemsSource first forces the drop-down to rebind to the new
                    // collection.
                    ddbtnAllPlans.ItemsSource = null;
                    ddbtnAllPlans.ItemsSource = _allPlans;

                    // Setting SelectedItem raises ddbtnAllPlans_SelectionChanged, which starts the
                    // bucket, member, category and custom-field loads. If no plans come back,
                    // nothing is selected and none of those loads start.
                    if (!string.IsNullOrEmpty(TargetPlanId) && _allPlans.Any(a => a.PlanId == TargetPlanId))
                        ddbtnAllPlans.SelectedItem = _allPlans.Where(a => a.PlanId == TargetPlanId).FirstOrDefault();
                    else
                        ddbtnAllPlans.SelectedItem = _allPlans[0];
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the user gets no message.
                Log.Error(ex);
            }
        }


        /// <summary>
        /// Initializes the buckets of given plan
        /// </summary>
        /// <param name="selectedPlan"></param>
        async private void InitializeBuckets(Plan selectedPlan)
        {
            try
            {
                // A null plan passes a null PlanId through to GetBuckets. The first bucket is
                // preselected. An empty result clears the list, and CheckForPrerequisites then
                // blocks creation until a bucket exists.
                _allBuckets = await System.Threading.Tasks.Task.Run(() => GraphApi.GetBuckets(selectedPlan?.PlanId)).ConfigureAwait(true);
                // Now show this list
                if (_allBuckets != null && _allBuckets.Any())
                {
                    ddbtnAllBuckets.ItemsSource = _allBuckets;
                    ddbtnAllBuckets.SelectedIndex = 0;
                }
                else
                    ddbtnAllBuckets.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        /// <summary>
        /// Loads the plan group's members and rebuilds the shared "cmButton" menu with one item per
        /// member. The item Header is the display name and the Tag is the member Id;
        /// MiAssignee_Click reads both back. The progress bar is hidden here only when at least one
        /// member is returned.
        /// </summary>
        async private void InitializeMembers(Plan selectedPlan)
        {
            try
            {
                if (selectedPlan != null)
                {
                    var groupMembers = await Task.Run(() => GraphApi.GetGroupMembers(selectedPlan.GroupId)).ConfigureAwait(true);
                    if (groupMembers.Count() > 0)
                    {
                        _allMembers = groupMembers.Select(a => new UserWrapper(a)).ToList();
                        ContextMenu cm = FindResource("cmButton") as ContextMenu;
                        if (cm != null)
                        {
                            // The menu is cleared first so that switching plans does not keep the
                            // previous group's members.
                            cm.Items.Clear();
                            foreach (var dc in _allMembers)
                            {
                                var i = new PackIconMaterial()
                                {
                                    Kind = PackIconMaterialKind.CheckboxBlankCircle,
                                    Height = 15,
                                    Width = 15,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center
                                };
                                var mi = new MenuItem() { Header = dc.DisplayName, Tag = dc.Id, Icon = i };
                                mi.Click += MiAssignee_Click;
                                cm.Items.Add(mi);
                            }
                        }
                        // Rebuilding the assignee lists needs _allMembers to be set, so it runs
                        // only after the member list is replaced.
                        if (_allMembers.Count > 0)
                        {
                            iconAssign.Kind = PackIconMaterialKind.CheckboxBlankCircle;
                            UpdateUserSource();
                            ShowProgressBar(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Fetches the plan details and builds six fixed category entries with Ids "0" to "5",
        /// mapped to category1 to category6. Each takes its name from the plan's
        /// CategoryDescriptions and starts unchecked. lvCategories and wpTaskCategories share the
        /// same collection instance.
        /// </summary>
        async private void InitializeCategories(Plan selectedPlan)
        {
            try
            {
                projectDetails = await Task.Run(() => GraphApi.GetProjectDetails(selectedPlan.PlanId)).ConfigureAwait(true);
                if (projectDetails != null)
                {
                    // Clearing the collection keeps the instance that the views are bound to.
                    _allCategories.Clear();
                    _allCategories.Add(new TaskCategory() { Id = "0", Map = "category1", Name = projectDetails.CategoryDescriptions.Category1, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 0, 255)) });
                    _allCategories.Add(new TaskCategory() { Id = "1", Map = "category2", Name = projectDetails.CategoryDescriptions.Category2, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 72, 0)) });
                    _allCategories.Add(new TaskCategory() { Id = "2", Map = "category3", Name = projectDetails.CategoryDescriptions.Category3, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 162, 0)) });
                    _allCategories.Add(new TaskCategory() { Id = "3", Map = "category4", Name = projectDetails.CategoryDescriptions.Category4, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(182, 223, 3)) });
                    _allCategories.Add(new TaskCategory() { Id = "4", Map = "category5", Name = projectDetails.CategoryDescriptions.Category5, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(1, 171, 153)) });
                    _allCategories.Add(new TaskCategory() { Id = "5", Map = "category6", Name = projectDetails.CategoryDescriptions.Category6, Status = false, BgColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 222, 255)) });

                    lvCategories.ItemsSource = null;
                    lvCategories.ItemsSource = _allCategories;
                    wpTaskCategories.ItemsSource = _allCategories;
                }
            }
            catch (Exception ex)
            {

                Log.Error(ex);
                // Unlike the plan and bucket loaders, a failure here is shown to the user as well
                // as logged.
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Writes the chosen member into whichever target btnAssign_Click recorded. A named Label
        /// gets the display name as Content and the member Id as Tag. A custom TextBlock gets the
        /// name as Text; that Text carries the TwoWay binding set up in AddCustomFields.
        /// </summary>
        private void MiAssignee_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m != null && !string.IsNullOrEmpty(m.Header.ToString()))
            {
                if (assigneeLabel != null)
                {
                    assigneeLabel.Content = m.Header.ToString();
                    assigneeLabel.Tag = m.Tag.ToString();
                }
                if (assigneeTextBlock != null)
                {
                    assigneeTextBlock.Text = m.Header.ToString();
                }
                iconAssign.Kind = PackIconMaterialKind.CheckboxBlankCircle;
            }
        }


        #endregion

        #region Private methods


        /// <summary>
        /// Rebuilds both assignee lists from the Assigned flags. Each call makes new lists, so the
        /// filter is set again on their fresh default views. It also redraws the assignee chips.
        /// </summary>
        private void UpdateUserSource()
        {
            lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => a.Assigned == false).ToList();
            ICollectionView viewUnassigned = CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource);
            viewUnassigned.Filter = new Predicate<object>(UserFilter);
            spAssignees.Children.Clear();
            if (_allMembers.Any(a => a.Assigned == true))
            {

                var assigned = _allMembers.Where(a => a.Assigned == true).ToList();
                lvAssignedUsers.ItemsSource = assigned;
                ICollectionView viewAssigned = CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource);
                viewAssigned.Filter = new Predicate<object>(UserFilter);
                spAssignees.Visibility = spPicker.Visibility = Visibility.Visible;
                lbAssign.Visibility = Visibility.Hidden;

                // With more than two assignees, every chip becomes a bordered box showing only the
                // letters of the name, with the full name as tooltip. For example, "Ann Lee-Smith"
                // becomes "AnnLeeSmith". With one or two assignees, full names are shown with the
                // mail as tooltip.
                foreach (var item in assigned)
                {
                    if (assigned.Count() > 2)
                    {
                        Regex rgx = new Regex("[^A-Za-z]");
                        string InitialItem = rgx.Replace(item.DisplayName, "");
                        Border border1 = new Border();
                        border1.BorderThickness = new Thickness(1);
                        border1.BorderBrush = System.Windows.Media.Brushes.Black;
                        border1.CornerRadius = new CornerRadius(10);
                        border1.Margin = new Thickness(2, 0, 0, 0);
                        TextBlock tb = new TextBlock();
                        tb.Text = InitialItem;
                        tb.Margin = new Thickness(3, 0, 3, 0);
                        tb.ToolTip = item.DisplayName;
                        border1.Child = tb;
                        spAssignees.Children.Add(border1);
                    }
                    else
                    {
                        TextBlock tb = new TextBlock();
                        tb.Margin = new Thickness(4, 2, 0, 0);
                        tb.Text = item.DisplayName;
                        tb.ToolTip = item.Mail;
                        spAssignees.Children.Add(tb);
                    }

                }
            }
            else
            {
                // When no one is assigned, the chips and the picker are hidden and the prompt
                // label is shown instead.
                lvAssignedUsers.ItemsSource = null;
                spAssignees.Visibility = spPicker.Visibility = Visibility.Collapsed;
                lbAssign.Content = "Add/Remove Assignees";
                lbAssign.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// An empty search box lets every user through. Otherwise the user matches on a
        /// case-insensitive substring of display name or mail; for example, "ann" matches "Joanna".
        /// </summary>
        private bool UserFilter(object item)
        {
            if (String.IsNullOrEmpty(txtUser.Text))
                return true;
            else
            {
                UserWrapper user = item as UserWrapper;
                return (user.DisplayName.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0 || user.Mail.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>
        /// Reapplies the filter to both views. The assigned list may be null when nobody is
        /// assigned, so that view is refreshed only when it exists.
        /// </summary>
        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource).Refresh();
            if (lvAssignedUsers.ItemsSource != null)
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
        }

        /// <summary>
        /// The button Tag holds the member Id. The member's flag is cleared, then both lists and
        /// the chips are rebuilt.
        /// </summary>
        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            var data = _allMembers.Where(a => a.Id.Equals(bt.Tag.ToString())).FirstOrDefault();
            data.Assigned = false;
            UpdateUserSource();
        }


        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            popAssigneePic.IsOpen = false;
        }

        /// <summary>
        /// Mirrors btRemoveAssignee_Click: it sets the member's flag and rebuilds the lists.
        /// </summary>
        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            var data = _allMembers.Where(a => a.Id.Equals(bt.Tag.ToString())).FirstOrDefault();
            data.Assigned = true;
            UpdateUserSource();
        }


        /// <summary>
        /// Each CC row's DataContext is the address string added in tbAddCc_PreviewKeyDown, so
        /// removing by DataContext removes that entry.
        /// </summary>
        private void iconRemoveSelectedCc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PackIconMaterial icon = sender as PackIconMaterial;
            if (icon == null || icon.DataContext == null)
                return;

            lvSelectedCc.Items.Remove(icon.DataContext);
        }

        /// <summary>
        /// The button Tag is either the id of a custom "assignee" field registered in CustomButtons
        /// or the name of a Label in the window. The matching target is recorded, then the shared
        /// member menu opens at the button.
        /// </summary>
        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    // Find the correct Icon that is to set by the selected user
                    string ttag = (sender as Button).Tag.ToString();
                    if (!CustomButtons.ContainsKey(ttag))
                    {
                        assigneeLabel = this.FindName(ttag) as Label;
                        assigneeTextBlock = null;
                    }
                    else
                    {
                        assigneeTextBlock = CustomButtons[ttag];
                        assigneeLabel = null;
                    }
                }
                // The same menu instance serves every assign button. Only the recorded target
                // tells MiAssignee_Click where the choice goes.
                var cm = this.FindResource("cmButton") as ContextMenu;
                if (cm == null)
                    return;
                cm.PlacementTarget = sender as Button;
                cm.IsOpen = true;

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Reloads everything that depends on the plan. The three async loads are started without
        /// awaiting, so they run concurrently and can finish in any order. The custom-field editors
        /// are reset and rebuilt synchronously.
        /// </summary>
        private void ddbtnAllPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ddbtnAllPlans.SelectedItem == null)
                return;

            Plan selectedPlan = ddbtnAllPlans.SelectedItem as Plan;
            if (selectedPlan != null)
            {
                ShowProgressBar(true);
                // Populate the bucket
                InitializeBuckets(selectedPlan);

                // Then the group members
                InitializeMembers(selectedPlan);

                // Then initialize categories
                InitializeCategories(selectedPlan);

                // Now initialize custom fields
                customControls.Children.Clear();
                // New dictionaries are created so that values and assignee targets from a
                // previously selected plan are not carried into this task.
                CustomValues = new Dictionary<string, object>();
                CustomButtons = new Dictionary<string, TextBlock>();
                CustomFields = new List<CustomField>();

                // This runs on the UI thread. It looks up the plan's "searchCustomField" task
                // details, whose Description holds the custom-field settings.
                PlannerTaskDetails v = GraphApi.SearchTask(selectedPlan.PlanId, "searchCustomField");
                if (v != null)
                    AddCustomFields(v.Description);
            }
        }

        /// <summary>
        /// Parses the settings text and keeps only fields whose IsPlannerField is false. For each
        /// field it adds a caption plus an editor chosen by FieldType; an unknown type gets only
        /// the caption. Every editor uses this window as DataContext and binds TwoWay to the
        /// field's CustomValues entry.
        /// </summary>
        private void AddCustomFields(string setting)
        {
            if (setting != null)
            {
                try
                {
                    CustomFields = PlannerCustomSettings.GetCustomSettingsFromDescription(setting).plannerTemplate?.CustomFields?
                        .Where(a => a.FieldSetting.IsPlannerField == false).ToList() ?? new List<CustomField>();
                    foreach (var settingsCustomField in CustomFields)
                    {
                        // Create a stackpanel to host two controls
                        StackPanel sp = new StackPanel();
                        // For example, a field with Id "f1" binds to the path "CustomValues[f1]",
                        // which reads and writes the dictionary entry with key "f1".
                        Binding b = new Binding("CustomValues[" + settingsCustomField.Id + "]");
                        b.Mode = BindingMode.TwoWay;

                        sp.Children.Add(new TextBlock { Text = settingsCustomField.DisplayName });
                        switch (settingsCustomField.FieldSetting.FieldType)
                        {
                            case "text":
                                TextBox tb = new TextBox() { DataContext = this };
                                tb.SetBinding(TextBox.TextProperty, b);
                                sp.Children.Add(tb);
                                break;
                            case "textarea":
                                // Add throws if the field Id is already present. The catch below
                                // then logs it, and the remaining fields are not built.
                                CustomValues.Add(settingsCustomField.Id, Environment.NewLine);       // Hack to add Line Feed in Textarea Text

                                TextBox tb1 = new TextBox() { DataContext = this, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, MinHeight = 20, MaxHeight = 60,
                                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                                tb1.SetBinding(TextBox.TextProperty, b);
                                sp.Children.Add(tb1);
                                break;
                            case "int":
                                Xceed.Wpf.Toolkit.IntegerUpDown iud = new Xceed.Wpf.Toolkit.IntegerUpDown() { DataContext = this };
                                iud.TextAlignment = TextAlignment.Left;
                                iud.Height = 25;
                                iud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.TextProperty, b);
                                sp.Children.Add(iud);
                                break;
                            case "float":
                                Xceed.Wpf.Toolkit.DecimalUpDown ddu = new Xceed.Wpf.Toolkit.DecimalUpDown() { DataContext = this };
                                ddu.TextAlignment = TextAlignment.Left;
                                ddu.Height = 25;
                                ddu.SetBinding(Xceed.Wpf.Toolkit.DoubleUpDown.TextProperty, b);
                                sp.Children.Add(ddu);
                                break;
                            case "date":
                                DatePicker dp = new DatePicker() { DataContext = this };
                                dp.SetBinding(DatePicker.SelectedDateProperty, b);
                                sp.Children.Add(dp);
                                break;
                            case "time":
                                Xceed.Wpf.Toolkit.TimePicker tp = new Xceed.Wpf.Toolkit.TimePicker() { DataContext = this };
                                tp.TextAlignment = TextAlignment.Left;
                                tp.Height = 25;
                                tp.SetBinding(Xceed.Wpf.Toolkit.TimePicker.TextProperty, b);
                                sp.Children.Add(tp);
                                break;
                            // The TextBlock is registered under the field Id, and the button Tag
                            // carries the same Id. That is how btnAssign_Click routes the member
                            // choice into this field.
                            case "assignee":
                                var l = new TextBlock()
                                {
                                    DataContext = this,
                                    Margin = new Thickness(5, 0, 0, 0),
                                    Padding = new Thickness(3),
                                };
                                l.SetBinding(TextBlock.TextProperty, b);
                                // A duplicate assignee field Id makes this Add throw, with the
                                // same result as the textarea case.
                                CustomButtons.Add(settingsCustomField.Id, l);
                                Button bt = new Button()
                                {
                                    Tag = settingsCustomField.Id
                                };

                                var s = new WrapPanel();
                                s.Children.Add(new PackIconMaterial()
                                {
                                    Kind = PackIconMaterialKind.Plus,
                                    VerticalAlignment = VerticalAlignment.Center,
                                });
                                s.Children.Add(l);
                                bt.Content = s;
                                bt.Click += btnAssign_Click;
                                sp.Children.Add(bt);
                                break;
                            // The options list is used as the ItemsSource, and the selected option
                            // is stored as the field's value.
                            case "select":
                                var cb = new ComboBox() { DataContext = this };
                                cb.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, b);
                                cb.ItemsSource = settingsCustomField.FieldSetting.Options;
                                sp.Children.Add(cb);
                                break;
                        }
                        customControls.Children.Add(sp);
                    }

                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Validates the inputs first. AddNewTask is async void and is not awaited; it hides the
        /// progress bar itself in its finally block.
        /// </summary>
        async private void btnAddNewTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckForPrerequisites())
                {
                    ShowProgressBar(true);
                    AddNewTask();
                }
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Closes the MahApps progress dialog that raised the cancel event. CloseAsync is not
        /// awaited.
        /// </summary>
        private void Controller_Canceled(object sender, EventArgs e)
        {
            var controller = sender as MahApps.Metro.Controls.Dialogs.ProgressDialogController;

            if (controller != null)
            {
                controller.CloseAsync();
            }
        }

        /// <summary>
        /// Builds the new task from the form, creates it, sends notification posts, patches the
        /// description and checklist, and publishes the result. Any exception is logged, then shown
        /// to the user. The finally block always hides the progress bar, including on the early
        /// return.
        /// </summary>
        async private void AddNewTask()
        {
            try {
                PlannerAddIn.Consent.PlannerTask2 tw = new PlannerAddIn.Consent.PlannerTask2();
                tw.Title = tbNewTaskName.Text;
                // Assignment ids come from every member whose Assigned flag is set.
                tw.SetAssignments(null, _allMembers?.Where(a => a.Assigned).Select(a => a.Id).ToList());
                tw.UpdateCategories(PlannerCategories);

                // CheckForPrerequisites has already required a selected plan and bucket.
                Plan plan = ddbtnAllPlans.SelectedItem as Plan;
                tw.PlanId = plan.PlanId;
                Microsoft.Graph.PlannerBucket bucket = ddbtnAllBuckets.SelectedItem as Microsoft.Graph.PlannerBucket;
                tw.BucketId = bucket.Id;

                // Set PercentComplete
                switch (cmbAllProgress.SelectedItem.ToString())
                {
                    // Maps the status name to a percentage: NotStarted is 0, InProgress is 50,
                    // Completed is 100, and anything else is 0. A value of 100 later triggers the
                    // completion post in PostMailForUpdates.
                    case "NotStarted":
                        tw.PercentComplete = 0;
                        break;
                    case "InProgress":
                        tw.PercentComplete = 50;
                        break;
                    case "Completed":
                        tw.PercentComplete = 100;
                        break;
                    default:
                        tw.PercentComplete = 0;
                        break;
                }

                // Set Priority
                switch (cmbAllPriority.SelectedItem.ToString())
                {
                    // Maps the priority name to a number: Urgent is 1, Important is 3, Low is 9,
                    // and any other name is 5.
                    case "Urgent":
                        tw.Priority = 1;
                        break;
                    case "Important":
                        tw.Priority = 3;
                        break;
                    case "Low":
                        tw.Priority = 9;
                        break;
                    default:
                        tw.Priority = 5;
                        break;
                }

                // Set Start Date & Due Date
                if(dtpStartDate.SelectedDate != null)
                    tw.StartDateTime = OutlookItemExtension.GetUtcDateWithOutTime(dtpStartDate.SelectedDate.Value);
                
                if(dtpDueDate.SelectedDate != null)
                    tw.DueDateTime = OutlookItemExtension.GetUtcDateWithOutTime(dtpDueDate.SelectedDate.Value);

                // Set categories
                if (PlannerCategories.Count > 0)
                    tw.UpdateCategories(PlannerCategories);

                // Starts from the typed description. Custom values are merged into it below before
                // it is sent as the task description.
                string divdesp = tbDescription.Text;

                // Validation runs only when at least one custom value exists. A required field is
                // reported if its key is missing, its value is null, or its text is blank after
                // trimming. For example, a required textarea left untouched holds only the seeded
                // newline, trims to empty and is listed.
                if (CustomValues != null && CustomValues.Count > 0)
                {
                    // Check if it is valid
                    var emptyControls = new List<string>();
                    foreach (CustomField cw in CustomFields.Where(a => a.FieldSetting.IsRequired == true))
                    {
                        if ((CustomValues.ContainsKey(cw.Id) == false) || (CustomValues[cw.Id] == null || string.IsNullOrEmpty(CustomValues[cw.Id].ToString().Trim())))
                            emptyControls.Add(cw.DisplayName);
                    }
                    if (emptyControls.Count > 0)
                    {
                        MessageBox.Show("Please fill values of " + string.Join(", ", emptyControls.ToArray()) + " fields as they are mandatory", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning here skips the Graph call entirely. The finally block still
                        // hides the progress bar.
                        return;
                    }



                    // PMUtil folds the custom values into the description text.
                    divdesp = PMUtil.SetCustomFieldValuesInDescription(divdesp, CustomValues);
                }

                // The create call runs on the thread pool and resumes on the UI thread.
                PlannerAddIn.Consent.PlannerTask2 pt = await System.Threading.Tasks.Task.Run(() => GraphApi.AddTask(tw)).ConfigureAwait(true);
                
                if (pt != null)
                {
                    // The task is passed by ref, so the posting step may replace the pt instance
                    // used below.
                    PostMailForUpdates(plan, ref pt);

                    // This fetch runs synchronously on the UI thread. A null result is treated as
                    // failure, even though the task itself was already created.
                    PlannerTaskDetails ptd = GraphApi.GetTaskDetailForNewTask(pt.Id);
                    if (ptd != null)
                    {
                        // A patch is prepared only when there is a description or the UI checklist
                        // differs from the one stored on the task.
                        if (!string.IsNullOrEmpty(divdesp) || OutlookItemExtension.IsChecklistChanged(ptd.Checklist, _ckList.ToList()))
                        {
                            PlannerTaskDetails pd = new PlannerTaskDetails();
                            if (!string.IsNullOrEmpty(divdesp))
                            {
                                
                                    pd.Description = divdesp;
                            }
                            if (_ckList != null && _ckList.Count > 0)
                            {
                                pd.Checklist = GetChecklistUiValue(pt.Id);
                            }
                            // Nothing is sent unless at least one part was set.
                            if (pd.Description != null || pd.Checklist != null)
                                ptd = GraphApi.UpdateTaskDetails(ptd, pd);
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to update task details!");
                    }

                    // The order matters to callers reading ResultData: plan, created task, then
                    // the resolved wrapper.
                    ResultData.Add(plan);
                    ResultData.Add(pt);
                    ResolvedTaskWrapper rw = GetResolvedTaskWrapper(plan, pt, ptd);
                    ResultData.Add(rw);
                    // Setting DialogResult to true ends the dialog and signals success to the
                    // caller.
                    DialogResult = true;
                }
                else
                {
                    throw new Exception("Unable to add new Task!");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Logs the failure, then reports it with a readable message.
                MessageBox.Show(string.Format("Unable to create new Task: {0}", PlannerAddIn.BE.Common.GetDetailedMsg(ex)), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Builds a PlanDetail from the selected plan, the cached buckets, projectDetails and the
        /// custom fields. It resolves the task through PMUtil, with the members cast to Graph users
        /// and an empty post list.
        /// </summary>
        private ResolvedTaskWrapper GetResolvedTaskWrapper(Plan plan, PlannerAddIn.Consent.PlannerTask2 task, PlannerTaskDetails taskDetail)
        {
            ResolvedTaskWrapper rw = PMUtil.GetResolvedTask(new PlanDetail()
            {
                PlanID = plan.PlanId,
                DisplayName = plan.DisplayName,
                GroupID = plan.GroupId,
                Buckets = _allBuckets.ToList(),
                ProjectDetail = projectDetails,
                CustomFields = CustomFields
            }, task, taskDetail, _allMembers.Select(a => (Microsoft.Graph.User)a).ToList(), new List<Post>());
            rw.CustomFieldSettings = CustomFields;
            return rw;
        }

        /// <summary>
        /// Posts to the plan's group when the created task has assignments, naming the assigned
        /// users. It posts again when the task was created at 100 percent. Failures are only
        /// logged, so task creation still completes.
        /// </summary>
        private void PostMailForUpdates(Plan selectedPlan, ref PlannerAddIn.Consent.PlannerTask2 tw)
        {
            // Check if assignment is added to the task
            try
            {
                if (tw == null)
                    return;

                if (tw.Assignments != null && tw.Assignments.Count > 0)
                    PlannerManager.PostMail(selectedPlan.GroupId, ref tw, "Assignment added for - " + string.Join(", ",
                        PlannerAddIn.BE.Common.ResolveUserNames(_allMembers.Select(a => (Microsoft.Graph.User)a).ToList(), tw.GetAssignedToUserIds()).ToArray()));

                // Check for task completed update
                if (tw.PercentComplete == 100)
                {
                    PlannerManager.PostMail(selectedPlan.GroupId, ref tw, "Task has been completed");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        /// <summary>
        /// Reports only the first missing item, checked in the order task name, plan, bucket. A
        /// title of only spaces passes, because only null or empty text is rejected.
        /// </summary>
        private bool CheckForPrerequisites()
        {
            bool result = true;
            if (string.IsNullOrEmpty(tbNewTaskName.Text))
            {
                result = false;
                MessageBox.Show("Please provide at least Task Name for new Task", "Missing Value", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ddbtnAllPlans.SelectedItem == null)
            {
                result = false;
                MessageBox.Show("Please choose a valid Plan for this Task", "Missing Value", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ddbtnAllBuckets.SelectedItem == null)
            {
                result = false;
                MessageBox.Show("Please choose a valid Bucket for this Task", "Missing Value", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return result;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region DueDate & StartDate Events
        /// <summary>
        /// Keeps start on or before due. An empty due date, or a start after the due date, moves
        /// due to the start date. For example, start 10 and due 5 makes due 10. The due handler
        /// then sees due equal to start and changes nothing, so the two handlers do not loop.
        /// </summary>
        private void dtpStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((dtpDueDate.SelectedDate == null) || (dtpStartDate.SelectedDate > dtpDueDate.SelectedDate))
                dtpDueDate.SelectedDate = dtpStartDate.SelectedDate;
        }

        /// <summary>
        /// A due date earlier than the start pulls the start back to that date. An empty start date
        /// is left empty.
        /// </summary>
        private void dtpDueDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((dtpStartDate.SelectedDate != null) && (dtpDueDate.SelectedDate < dtpStartDate.SelectedDate))
                dtpStartDate.SelectedDate = dtpDueDate.SelectedDate;
        }

        #endregion

        /// <summary>
        /// Visibility is changed only when it differs from the requested state.
        /// </summary>
        private void ShowProgressBar(bool status)
        {
            if (status == true && progressBar.IsVisible == false)
                progressBar.Visibility = Visibility.Visible;
            else if (status == false && progressBar.IsVisible == true)
                progressBar.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Filters the default view of _allMembers with CcFilter and opens the suggestion popup,
        /// even when nothing matches. The suggestion list is replaced only when there are matches,
        /// so with no matches the previous suggestions stay. Any open error popup is closed.
        /// </summary>
        private void tbAddCc_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbAddCc.Text))
            {
                ICollectionView v = CollectionViewSource.GetDefaultView(_allMembers);
                v.Filter = CcFilter;
                var list = v.Cast<UserWrapper>().ToList();
                popUpCcSuggestions.IsOpen = true;
                if (list.Count > 0)
                {
                    lvFilteredCc.Items.Clear();
                    foreach (var u in list)
                        lvFilteredCc.Items.Add(u);
                }
            }
            else
                popUpCcSuggestions.IsOpen = false;
            popUpCcErrorMessage.IsOpen = false;
        }

        /// <summary>
        /// Case-insensitive substring match on display name or mail against the CC box text.
        /// </summary>
        private bool CcFilter(object item)
        {
            UserWrapper user = (UserWrapper)item;
            return user.DisplayName.ToLower().Contains(tbAddCc.Text.ToLower()) || user.Mail.ToLower().Contains(tbAddCc.Text.ToLower());
        }

        /// <summary>
        /// Clicking a suggestion copies its mail into the CC box, closes the popup and returns
        /// focus to the box. Marking the event handled stops the list from processing the click
        /// further.
        /// </summary>
        private void lvFilteredCc_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UserWrapper selectedUser = lvFilteredCc.SelectedItem as UserWrapper;
            if (selectedUser != null)
            {
                tbAddCc.Text = selectedUser.Mail;
                updateSource();
                popUpCcSuggestions.IsOpen = false;
                tbAddCc.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter on a highlighted suggestion does the same as clicking it.
        /// </summary>
        private void lvFilteredCc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UserWrapper selectedUser = lvFilteredCc.SelectedItem as UserWrapper;
                if (selectedUser != null)
                {
                    tbAddCc.Text = selectedUser.Mail;
                    updateSource();
                    popUpCcSuggestions.IsOpen = false;
                    tbAddCc.Focus();
                }
            }
        }

        /// <summary>
        /// Enter tries to add the trimmed text as a CC address. The text must match the pattern
        /// below; an address already in the list is not added again, and the box is cleared after a
        /// match. Empty or non-matching text opens the error popup. Down arrow moves focus to the
        /// first suggestion when there are any.
        /// </summary>
        private void tbAddCc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(tbAddCc.Text))
                {
                    popUpCcErrorMessage.IsOpen = false;
                    if (Regex.IsMatch(tbAddCc.Text.Trim(), "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))" + "(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase))
                    {
                        if (!lvSelectedCc.Items.Contains(tbAddCc.Text.Trim()))
                        {
                            lvSelectedCc.Items.Add(tbAddCc.Text.Trim());
                        }
                        tbAddCc.Clear();
                    }
                    else
                        popUpCcErrorMessage.IsOpen = true;
                }
                else
                    popUpCcErrorMessage.IsOpen = true;
            }

            if (e.Key == Key.Down)
            {
                // Focus moves only when the key did not come from a list item, so arrowing within
                // the list keeps working.
                if (lvFilteredCc.Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
                {
                    popUpCcErrorMessage.IsOpen = false;
                    lvFilteredCc.Focus();
                    lvFilteredCc.SelectedIndex = 0;
                    ListBoxItem listboxItem = (ListBoxItem)lvFilteredCc.ItemContainerGenerator.ContainerFromIndex(lvFilteredCc.SelectedIndex);
                    listboxItem.Focus();
                    e.Handled = true;
                }

            }
        }

        /// <summary>
        /// Both lookups ask this window for its own bindings on those properties. Each one is
        /// pushed to its source only when it exists.
        /// </summary>
        private void updateSource()
        {
            if (GetBindingExpression(TextBox.TextProperty) != null)
            {
                GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            if (GetBindingExpression(ListView.ItemsSourceProperty) != null)
            {
                GetBindingExpression(ListView.ItemsSourceProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Creates a separate task in the selected plan and bucket, titled with the checklist row's
        /// name. This runs synchronously. The row is removed only when the create call returns a
        /// task.
        /// </summary>
        private void btnCklistPromote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TaskChecklist tc = (sender as Button)?.DataContext as TaskChecklist;
                if (tc == null || string.IsNullOrEmpty(tc.Name))
                    return;
                // Plan may be selected
                Plan p = ddbtnAllPlans.SelectedItem as Plan;
                PlannerBucket b = ddbtnAllBuckets.SelectedItem as PlannerBucket;
                // Without a selected plan and bucket there is nowhere to create the task, so the
                // click does nothing.
                if (p == null || b == null)
                    return;

                if (GraphApi.AddTask(new PlannerAddIn.Consent.PlannerTask2() { PlanId = p.PlanId, BucketId = b.Id, Title = tc.Name }) == null)
                    MessageBox.Show("Unable to promote to new Task!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    _ckList.Remove(tc);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the clicked checklist row. Rows with no name are ignored.
        /// </summary>
        private void btnCklistDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cd = sender as Button;
                if (cd?.DataContext == null)
                    return;

                TaskChecklist tc = cd.DataContext as TaskChecklist;
                if (tc == null || string.IsNullOrEmpty(tc.Name))
                    return;

                _ckList.Remove(tc);

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Converts each named checklist row into a checklist item, with Status becoming IsChecked.
        /// Each item is keyed by a freshly generated GUID string, so the same row gets a new key on
        /// every call.
        /// </summary>
        private PlannerChecklistItems GetChecklistUiValue(string taskId)
        {
            PlannerChecklistItems pcs = new PlannerChecklistItems();
            foreach (var k in _ckList.Where(a => !string.IsNullOrEmpty(a.Name)))
            {
                var v = new PlannerChecklistItem()
                {
                    Title = k.Name,
                    IsChecked = k.Status
                };
                pcs[Guid.NewGuid().ToString()] = v;
            }
            return pcs;
        }

        /// <summary>
        /// Stops the checklist from consuming the wheel. It marks the event handled and raises a
        /// new MouseWheelEvent on the list's parent, so scrolling over the list scrolls the outer
        /// container.
        /// </summary>
        private void listCkList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }
        #endregion
    }
}
