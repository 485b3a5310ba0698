/*
 * Configures a scheduled task that exports a report bundle to OneDrive, and saves it through
 * SchedulerApi under the fixed id GETask.BundleOneDrive. When the window first renders,
 * InitializeDetails loads any existing task into TaskInfo and deserializes its JSON Configuration
 * into OneDriveSD. If the stored user matches the scope's account, it fills the form from that
 * data, then UpdatePlans builds the plan selector. Save runs Validate, then SaveDetails, which
 * checks the credentials against OneDrive off the UI thread and writes a new task.
 * tbOneDrivePath.Tag and btnColumns.Tag carry the full storage URL and the chosen column list
 * between handlers.
 */
using GingerEx;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.GExManagement;
using GingerExLib.Scheduler;
using GingerExLib.Settings;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerAddIn.UI;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for OneDriveSchedule.xaml
    /// </summary>
    public partial class OneDriveSchedule : MetroWindow
    {
        /// <summary>
        /// Items for the file-type combo. InitializeDetails preselects the first one, and
        /// SaveDetails stores SelectedItem.ToString(), so a saved type is only restored if it
        /// equals one of these entries.
        /// </summary>
        List<string> fileTypes = new List<string>() { GetString.FromCharCode(80,68,70), GetString.FromCharCode(83,104,97,114,101,80,111,105,110,116), GetString.FromCharCode(37,85,115,101,114,112,114,111,102,105,108,101,37,92,68,101,115,107,116,111,112,92,112,97,114,116,105,97,108,46,100,111,99,120), GetString.FromCharCode(88,76,83,88) };

        /// <summary>
        /// Supplies the Office 365 account used as the user name, and the organization name used as
        /// the task's domain and to load plans.
        /// </summary>
        private GingerEx.Settings.ScopeConfig Scope;

        /// <summary>
        /// The task read from the scheduler at start-up, or null if none exists; Run Now replaces
        /// it. SaveDetails copies its LastRunTime and, when backup is disabled, saves this object
        /// itself.
        /// </summary>
        private ScheduleTaskInfo TaskInfo;
        /// <summary>
        /// Null when no task exists or its configuration failed to deserialize. Otherwise it
        /// supplies the timestamp format kept on save and the plan ids that UpdatePlans preselects.
        /// </summary>
        private OneDriveScheduleDetail OneDriveSD;

        public OneDriveSchedule(GingerEx.Settings.ScopeConfig scope)
        {
            InitializeComponent();

            Scope = scope;

            this.tbUserName.Text = Scope.Office365Account;
        }

        /// <summary>
        /// Makes OnContentRendered initialize only once, even if the content is rendered again.
        /// </summary>
        bool _shown;

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;

            _shown = true;

            // InitializeDetails is async void and catches its own errors, so this catch only sees
            // exceptions raised before its first await.
            try
            {
                InitializeDetails();
            }
            catch (Exception ex)
            {
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), GetString.FromCharCode(69,114,114,111,114), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            string validationMessage = string.Empty;
            // Validate reports only the first failing check in validationMessage.
            if (Validate(out validationMessage))
            {
                // The trial notice is informational only; SaveDetails still runs after it is
                // dismissed.
                if (LicenseUtil.IsTrialVersion(PlannerScope.GetCurrentScope(), true))
                {
                    MessageBox.Show(GetString.FromCharCode(84,114,105,97,108,32,117,115,101,114,32,99,97,110,110,111,116,32,115,97,118,101,32,116,104,101,32,115,101,116,116,105,110,103,115,44,10,89,111,117,32,99,97,110,32,115,116,105,108,108,32,115,97,118,101,32,116,104,101,32,114,101,112,111,114,116,115,32,98,117,110,100,108,101,46,46), GetString.FromCharCode(73,110,102,111,114,109,97,116,105,111,110), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                SaveDetails();
            }
            else
            {
                MessageBox.Show(validationMessage, GetString.FromCharCode(73,110,102,111,114,109,97,116,105,111,110), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// async void, so the click handler returns at the first await. Every failure, including a
        /// rejected credential check, is logged and shown, and the window stays open with nothing
        /// saved.
        /// </summary>
        async void SaveDetails()
        {
            try
            {

                progressBar.Visibility = System.Windows.Visibility.Visible;

                ScheduleTaskInfo taskInfo = new ScheduleTaskInfo();

                taskInfo.Interval = (long)scheduleInterval.Value;
                taskInfo.IntervalUnit = (GingerEx.Utilities.TimeFormat)cmbIntervalType.SelectedValue;

                taskInfo.TaskId = GETask.BundleOneDrive.ToString();
                taskInfo.TaskName = GETask.BundleOneDrive.ToString();

                taskInfo.DomainName = Scope.OrganizationName;

                // Carries the previous last-run time into the new task object; it is null when no
                // task existed.
                taskInfo.LastRunTime = TaskInfo?.LastRunTime;


                if (cbIsBackupEnabled.IsChecked == true)
                {

                    // Control values are read into locals on the UI thread before the Task.Run
                    // calls, because WPF controls cannot be touched from a worker thread.
                    var oneDriveLink = await Task.Run(() => GraphApi.GetCurrentUserOneDriveUrl());
                    var username = tbUserName.Text;
                    var pwd = tbPassword.Password;
                    // Tag holds the full web URL from the browser dialog or the loaded
                    // configuration, while Text holds only a display name.
                    var onedrivePath = tbOneDrivePath.Tag.ToString();

                    await Task.Run(() => OneDriveManager.ValidateOneDriveCredentials(oneDriveLink, username, pwd, onedrivePath));

                    taskInfo.IsEnabled = true;

                    OneDriveScheduleDetail oneDriveSD = new OneDriveScheduleDetail();
                    oneDriveSD.StorageLocation = tbOneDrivePath.Tag.ToString();
                    oneDriveSD.FileName = tbFileName.Text;
                    oneDriveSD.FileType = cmbFileType.SelectedItem.ToString();
                    oneDriveSD.DoNotOverwriteFile = cbDoNotOverwrite.IsChecked == true;

                    oneDriveSD.UserName = tbUserName.Text;
                    oneDriveSD.Password = tbPassword.Password;

                    // The timestamp format has no control in this window, so it is copied from the
                    // loaded detail to keep it across saves.
                    if (OneDriveSD != null)
                    {
                        oneDriveSD.FileTimeStampFormat = this.OneDriveSD.FileTimeStampFormat;
                    }

                    // UpdatePlans recreates this combo on every refresh, so it is looked up by
                    // name each time instead of being kept in a field.
                    MultiSelectComboBox plans = TreeHelper.FindChild<MultiSelectComboBox>(spPlans, GetString.FromCharCode(109,99,98,80,108,97,110,115));
                    // PlanIds is filled only for a partial selection; with all plans selected it
                    // is left unset. Validate has already rejected an empty selection.
                    if (!plans.IsAllSelected && plans.SelectedItems.Count > 0)
                    {
                        oneDriveSD.PlanIds = plans.SelectedItems.Select(x => x.Value.ToString()).ToList();
                    }

                    // Falls back to an empty list when the column dialog was never confirmed and
                    // no columns were loaded.
                    oneDriveSD.Columns = btnColumns.Tag != null && btnColumns.Tag is List<string> ? btnColumns.Tag as List<string> : new List<string>();

                    // InitializeDetails later deserializes this JSON back into
                    // OneDriveSceduleDetail from the task's Configuration.
                    taskInfo.Configuration = JsonConvert.SerializeObject(oneDriveSD);
                    SchedulerApi.Save(taskInfo);

                    DialogResult = true;
                }
                else
                {
                    // When backup is turned off, an existing task is saved with IsEnabled false,
                    // keeping its stored interval and configuration; the form's interval is
                    // ignored. Only when no task exists is the new, configuration-less object
                    // saved.
                    if (TaskInfo != null)
                        taskInfo = this.TaskInfo;

                    taskInfo.IsEnabled = false;

                    SchedulerApi.Save(taskInfo);

                    DialogResult = true;
                }

                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;

                Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), GetString.FromCharCode(69,114,114,111,114), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        bool Validate(out string message)
        {
            bool valid = true;
            message = string.Empty;

            // Fields are checked only while backup is enabled, and the order decides which message
            // appears. For example, with both path and file name empty, only the path message is
            // reported.
            if (cbIsBackupEnabled.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(tbOneDrivePath.Text))
                {
                    message = GetString.FromCharCode(79,110,101,68,114,105,118,101,32,112,97,116,104,32,119,97,115,32,110,111,116,32,112,114,111,118,105,100,101,100);
                    return false;
                }
                if (string.IsNullOrEmpty(tbFileName.Text))
                {
                    message = GetString.FromCharCode(70,105,108,101,32,110,97,109,101,32,119,97,115,32,110,111,116,32,112,114,111,118,105,100,101,100);
                    return false;
                }

                MultiSelectComboBox plans = TreeHelper.FindChild<MultiSelectComboBox>(spPlans, GetString.FromCharCode(109,99,98,80,108,97,110,115));
                // The plan check passes when the all-selected flag is set or at least one item is
                // picked.
                if (!plans.IsAllSelected && plans.SelectedItems.Count <= 0)
                {
                    message = GetString.FromCharCode(80,108,97,110,32,102,105,108,116,101,114,32,119,97,115,32,110,111,116,32,112,114,111,118,105,100,101,100);
                    return false;
                }

                if (string.IsNullOrEmpty(tbPassword.Password))
                {
                    message = GetString.FromCharCode(80,97,115,115,119,111,114,100,32,119,97,115,32,110,111,116,32,112,114,111,118,105,100,101,100);
                    return false;
                }
            }

            return valid;
        }

        private void btnRefreshPlans_Click(object sender, RoutedEventArgs e)
        {
            UpdatePlans();
        }

        /// <summary>
        /// Defaults are set first: the first file type, interval unit index 1 and the bundle name
        /// as file name. The stored task then overrides them if it belongs to the current account.
        /// </summary>
        async void InitializeDetails()
        {
            try
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                cmbFileType.ItemsSource = fileTypes;
                cmbFileType.SelectedIndex = 0;

                cmbIntervalType.ItemsSource = Common.TimeFormatTypes1;
                cmbIntervalType.SelectedIndex = 1;

                tbFileName.Text = GingerExReport.BundleName;

                ScheduleTaskInfo task = await Task.Run(() => SchedulerApi.GetScheduleTaskById(GETask.BundleOneDrive.ToString()));
                TaskInfo = task;

                if (TaskInfo != null)
                {
                    try
                    {
                        // Bad JSON is only logged, leaving OneDriveSD null. The form then keeps
                        // its defaults, but the task's enabled flag is still applied below.
                        this.OneDriveSD = JsonConvert.DeserializeObject<OneDriveScheduleDetail>(TaskInfo.Configuration);

                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                        progressBar.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Stored values fill the form only when the saved user name equals the scope
                    // account, ignoring case. Otherwise the defaults remain and Run Now stays
                    // hidden.
                    if (this.OneDriveSD != null && this.OneDriveSD.UserName.Equals(Scope.Office365Account, StringComparison.OrdinalIgnoreCase))
                    {
                        btnRunNow.Visibility = Visibility.Visible;
                        // ind > 0 means the marker occurs after the first character; only the
                        // URL-decoded text after its last occurrence is shown. When the marker is
                        // absent (-1) or at index 0, the whole location is shown unchanged.
                        int ind = this.OneDriveSD.StorageLocation.LastIndexOf(GetString.FromCharCode(255));
                        tbOneDrivePath.Text = ind > 0 ? WebUtility.UrlDecode(this.OneDriveSD.StorageLocation.Substring(ind + 1)) : this.OneDriveSD.StorageLocation;
                        // The undecoded full location stays in Tag, which SaveDetails writes back
                        // as StorageLocation.
                        tbOneDrivePath.Tag = this.OneDriveSD.StorageLocation;
                        tbFileName.Text = this.OneDriveSD.FileName;
                        cbDoNotOverwrite.IsChecked = this.OneDriveSD.DoNotOverwriteFile;
                        cmbFileType.SelectedItem = this.OneDriveSD.FileType;

                        cmbIntervalType.SelectedValue = TaskInfo.IntervalUnit;
                        scheduleInterval.Value = (int)TaskInfo.Interval;
                        tbPassword.Password = this.OneDriveSD.Password;
                        btnColumns.Tag = this.OneDriveSD.Columns;

                        UpdateRunStatus();

                    }
                    // Applied whenever a task exists, even if its user did not match, and the
                    // backup grid's enabled state follows it.
                    this.cbIsBackupEnabled.IsChecked = TaskInfo.IsEnabled;
                    ShowHideBackupControls();
                }

                // Runs after OneDriveSD is loaded so that its stored plan ids can be preselected.
                UpdatePlans();

                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void UpdateRunStatus()
        {
            // When neither time is set, the run-info panel's visibility is left unchanged.
            if (TaskInfo.LastRunTime.HasValue || TaskInfo.NextRunTime.HasValue)
            {
                spRunInfo.Visibility = Visibility.Visible;
                tbLastRunInfo.Text = TaskInfo.LastRunTime.HasValue ? TaskInfo.LastRunTime.ToString() : GetString.FromCharCode(78,111,116,32,114,117,110,32,121,101,116);
                // The next run time is shown only for an enabled task that has one. Otherwise one
                // of the two fixed placeholder texts appears.
                tbNextRunInfo.Text = TaskInfo.IsEnabled ? TaskInfo.NextRunTime.HasValue ? TaskInfo.NextRunTime.ToString() : GetString.FromCharCode(78,111,116,32,114,117,110,32,121,101,116) : GetString.FromCharCode(78,111,116,32,115,101,116);
                // The status row appears only after at least one run that left a non-empty status.
                if (TaskInfo.LastRunTime.HasValue && !string.IsNullOrEmpty(TaskInfo.Status))
                {
                    this.tbLastRunStatus.Text = TaskInfo.Status;
                    tbLastRunStatus.ToolTip = TaskInfo.Status;
                    this.spLastRunStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    spLastRunStatus.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds a new combo on each call and replaces spPlans' children. A refresh therefore
        /// drops the user's unsaved choices and reselects from OneDriveSD's stored ids.
        /// </summary>
        void UpdatePlans()
        {
            MultiSelectComboBox newitem = new MultiSelectComboBox();
            newitem.Name = GetString.FromCharCode(109,99,98,80,108,97,110,115);
            newitem.Height = 25;

            // With no plans selected for the organization, the ManagePlans dialog opens modally
            // and the list is read once more afterwards.
            List<PlanInfo> plans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
            if (plans.Count == 0)
            {
                // show a window to allow the user to select plans to sync
                ManagePlans itm = new ManagePlans();
                itm.ShowDialog();

                plans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
            }

            if (plans.Count > 0)
            {
                Dictionary<string, object> updates = new Dictionary<string, object>();
                foreach (PlanInfo plan in plans)
                {
                    // Entries are keyed by plan name, so two plans sharing a name become one
                    // entry, and the later plan's id wins.
                    updates[plan.PlanName] = plan.PlanId;
                }

                newitem.SetSource(updates, GetString.FromCharCode(80,108,97,110,115), true);

                if (OneDriveSD != null)
                {
                    if (this.OneDriveSD.PlanIds != null && this.OneDriveSD.PlanIds.Count > 0)
                    {
                        Dictionary<string, object> selectedItems = new Dictionary<string, object>();
                        foreach (PlanInfo plan in plans)
                        {
                            // Stored ids whose plans are no longer in the list are dropped without
                            // notice.
                            if(this.OneDriveSD.PlanIds.Contains(plan.PlanId))
                            {
                                selectedItems[plan.PlanName] = plan.PlanId;
                            }
                        }
                        newitem.SelectedItems = selectedItems;
                    }
                }

                spPlans.Children.Clear();
                spPlans.Children.Add(newitem);
            }
            else
            {
                MessageBox.Show(GetString.FromCharCode(78,111,32,112,108,97,110,115,32,97,118,97,105,108,97,98,108,101,32,121,101,116,44,32,102,105,116,32,105,116,32,99,111,109,101,32,66,101,95,80,108,97,116,102,111,114,109,32,115,101,116,116,105,110,103,115,44,32,102,105,108,108,32,111,117,116,32,66,101,95,80,108,97,116,102,111,114,109,32,82,101,99,111,114,100,32,79,119,110,101,114,32,100,101,116,97,105,108,115,32,97,110,100,32,99,108,105,107,32,115,97,118,101,46), GetString.FromCharCode(73,110,102,111,114,109,97,116,105,111,110), MessageBoxButton.OK, MessageBoxImage.Information);
                // With still no plans, setting DialogResult to false closes the window, even
                // during start-up.
                DialogResult = false;
            }
        }

        List<string> GetSelectedPlans()
        {
            List<string> plans = new List<string>();
            MultiSelectComboBox cb = TreeHelper.FindChild<MultiSelectComboBox>(spPlans, GetString.FromCharCode(109,99,98,80,108,97,110,115));
            return plans;
        }

        private void btnBrowseOneDrivePath_Click(object sender, RoutedEventArgs e)
        {
            OneDriveBrowser itm = new OneDriveBrowser();
            bool? ret = itm.ShowDialog();
            // Cancelling leaves both the shown name and the stored URL untouched.
            if (ret.HasValue && ret.Value)
            {
                this.tbOneDrivePath.Text = itm.SelectedItem.Name;
                this.tbOneDrivePath.Tag = itm.SelectedItem.WebUrl;
            }
        }

        private void btnColumns_Click(object sender, RoutedEventArgs e)
        {
            // The current column list is handed to the dialog as its starting selection.
            List<string> selectedColumns = btnColumns.Tag != null && btnColumns.Tag is List<string> ? btnColumns.Tag as List<string> : new List<string>();
            GingerExReport report = GingerExReport.GetReportByName(GingerExReport.BundleName);
            AddRemoveColumn window = new AddRemoveColumn(report.ReportID, report.Target, selectedColumns );
            bool? ret = window.ShowDialog();
            if (ret == true)
            {
                // The columns are kept only in Tag until Save serializes them into the task
                // configuration.
                this.btnColumns.Tag = window.SelectedColumns;
            }
        }

        async void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;

                // The returned task replaces TaskInfo so the refreshed times and status are shown.
                // The button is visible only after a matching configuration is loaded, which means
                // TaskInfo is set.
                ScheduleTaskInfo task = await Task.Run(() => SchedulerApi.RunScheduleTaskNow(TaskInfo.TaskId));
                this.TaskInfo = task;

                UpdateRunStatus();

                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;

                Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), GetString.FromCharCode(69,114,114,111,114), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbIsBackupEnabled_Click(object sender, RoutedEventArgs e)
        {
            ShowHideBackupControls();
        }

        void ShowHideBackupControls()
        {
            // Enables or disables the whole backup grid at once, following the checkbox.
            gridBackup.IsEnabled = this.cbIsBackupEnabled.IsChecked.Value;
        }
    }
}
