/*
 * Lets the user configure the scheduled database backup task: it loads the stored task and its
 * JSON settings, fills the form, and saves a rebuilt task back through SchedulerApi.
 * OnContentRendered starts InitializeDetails once; that method fetches the task off the UI thread,
 * deserializes its Configuration into BackupSD and then calls UpdatePlans, which builds the plan
 * selector. The BackupTaskInfo and BackupSD fields hold what was loaded and are read again by
 * SaveDetails, UpdatePlans, UpdateRunStatus and the run-now handler. The plan selector is created
 * in code and found again by its name, and btnColumns.Tag carries the chosen column list between
 * the column dialog and saving.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using Newtonsoft.Json;
using GingerExLib.Settings;
using PlannerLib;
using PlannerAddIn.Consent;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for BackupScheduler.xaml
    /// </summary>
    public partial class BackupScheduler : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Items for cmbFileType; the first entry is the default selection, and the selected string
        /// is stored as FileType in the saved settings.
        /// </summary>
        private List<string> fileTypes = new List<string>() { "XLSX", "XLS", "ONLYDATA", "CSV" };
        /// <summary>
        /// Supplies OrganizationName, which is used both as the task's DomainName and to look up
        /// the selected plans.
        /// </summary>
        GingerEx.Settings.ScopeConfig Scope;
        /// <summary>
        /// Task as last loaded from or returned by the scheduler; null when no backup task exists
        /// yet, in which case saving builds a new one.
        /// </summary>
        ScheduleTaskInfo BackupTaskInfo = null;
        /// <summary>
        /// Settings deserialized from BackupTaskInfo.Configuration; stays null if there is no task
        /// or the JSON cannot be read.
        /// </summary>
        BackupScheduleDetail BackupSD;
        public BackupScheduler(GingerEx.Settings.ScopeConfig scope)
        {
            InitializeComponent();
            Scope = scope;
        }

        bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The flag makes the loading run only on the first render; it is set before the call
            // so that a failed load is not retried on a later render.
            if (_shown) return;
            try
            {
                _shown = true;
                InitializeDetails();
            }
            catch (Exception ex)
            {
                // InitializeDetails is async void and catches its own errors, so this only sees
                // exceptions thrown before its first await.
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (Validate(out message))
            {
                // The trial notice is informational only; the save still goes ahead afterwards.
                if (GingerEx.Utilities.LicenseUtil.IsTrialVersion(GingerEx.Settings.PlannerScope.GetCurrentScope(), true))
                {
                    MessageBox.Show("Backup Scheduling will not be available in the Trial License. Disabling of the DB backup is recommended.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                SaveDetails();
            }
            else
                MessageBox.Show(message, "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds a fresh task from the form when backup is enabled; when disabled, it reuses the
        /// loaded task if there is one and only clears IsEnabled, so interval edits and the stored
        /// configuration are kept unchanged.
        /// </summary>
        private async void SaveDetails()
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                ScheduleTaskInfo taskInfo = new ScheduleTaskInfo()
                {
                    Interval = (long)scheduleInterval.Value,
                    IntervalUnit = (TimeFormat)cmbIntervalType.SelectedValue,
                    TaskId = GETask.DBBackUp.ToString(),
                    TaskName = GETask.DBBackUp.ToString(),
                    DomainName = Scope.OrganizationName,
                    LastRunTime = BackupTaskInfo?.LastRunTime
                };
                if (cbIsBackupEnabled.IsChecked.Value)
                {
                    taskInfo.IsEnabled = true;

                    BackupScheduleDetail BSD = new BackupScheduleDetail()
                    {
                        StorageLocation = tbStoragePath.Text.ToString(),
                        FileName = tbFileName.Text,
                        DoNotOverwriteFile = cbDoNotOverwrite.IsChecked.Value,
                        FileType = cmbFileType.SelectedItem.ToString()
                    };
                    if (BackupSD != null)
                    {
                        // The form has no control for the timestamp format, so it is copied from
                        // the loaded settings to avoid losing it on save.
                        BSD.FileTimeStampFormat = BackupSD.FileTimeStampFormat;
                    }

                    MultiSelectComboBox msPlans = MahApps.Metro.Controls.TreeHelper.FindChild<MultiSelectComboBox>(spPlans, "msPlans");
                    // PlanIds stays null when "All Plans" is chosen; UpdatePlans then applies no
                    // explicit selection on the next load.
                    if (!msPlans.IsAllSelected && msPlans.SelectedItems.Count > 0)
                    {
                        BSD.PlanIds = msPlans.SelectedItems.Select(a => a.Value.ToString()).ToList();
                    }
                    // Uses the list set by btnColumns_Click or loaded from settings; anything else
                    // in Tag becomes an empty list.
                    BSD.Columns = (btnColumns.Tag != null && btnColumns.Tag is List<string>) ? (List<string>)btnColumns.Tag : new List<string>();
                    taskInfo.Configuration = JsonConvert.SerializeObject(BSD);
                }
                else
                {
                    if (BackupTaskInfo != null)
                    {
                        taskInfo = BackupTaskInfo;
                    }
                    // With no earlier task, this saves a new disabled task that has no
                    // Configuration.
                    taskInfo.IsEnabled = false;

                }
                await Task.Run(() => { SchedulerApi.Save(taskInfo); });
                // Setting DialogResult closes the window once the save has finished on the worker
                // thread.
                DialogResult = true;
                progressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Collapsed;
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Checks run only when backup is enabled and stop at the first failure: file name, then
        /// storage path, then at least one plan unless "All Plans" is selected. A disabled backup
        /// always passes.
        /// </summary>
        private bool Validate(out string message)
        {
            bool isValid = true;

            message = string.Empty;
            if (cbIsBackupEnabled.IsChecked.Value)
            {

                if (string.IsNullOrEmpty(tbFileName.Text))
                {
                    message = "Please enter the file name for backup.";
                    return false;
                }

                if (string.IsNullOrEmpty(tbStoragePath.Text))
                {
                    message = "Please select the file storage path.";
                    return false;
                }

                // The selector is rebuilt by UpdatePlans, so it is looked up by name each time
                // instead of being kept in a field.
                MultiSelectComboBox msPlans = MahApps.Metro.Controls.TreeHelper.FindChild<MultiSelectComboBox>(spPlans, "msPlans");
                if (!msPlans.IsAllSelected && msPlans.SelectedItems.Count <= 0)
                {
                    message = "Please select the plan(s) for backup.";
                    return false;
                }
            }
            return isValid;
        }

        private void btnRefreshPlans_Click(object sender, RoutedEventArgs e)
        {
            UpdatePlans();
        }

        /// <summary>
        /// Sets defaults first so a new task starts with a usable form, then overwrites them from
        /// the stored task if its settings could be read.
        /// </summary>
        private async void InitializeDetails()
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                cmbFileType.ItemsSource = fileTypes;
                cmbFileType.SelectedIndex = 0;
                cmbIntervalType.ItemsSource = Common.TimeFormatTypes1;
                cmbIntervalType.SelectedIndex = 1;
                tbFileName.Text = "PlanData";
                BackupTaskInfo = await Task.Run(() => { return SchedulerApi.GetScheduleTaskById(GETask.DBBackUp.ToString()); });
                if (BackupTaskInfo != null)
                {
                    try
                    {
                        // A corrupt configuration is only logged; BackupSD stays null and the form
                        // keeps its defaults, but the enabled state is still applied below.
                        BackupSD = JsonConvert.DeserializeObject<BackupScheduleDetail>(BackupTaskInfo.Configuration);
                    }
                    catch (Exception ex)
                    {
                        ElreVan.Utilities.Tracer.LogException(ex);
                    }
                    if (BackupSD != null)
                    {
                        // Run now is offered only when a task with readable settings exists, since
                        // the handler needs BackupTaskInfo.TaskId.
                        btnRunNow.Visibility = Visibility.Visible;

                        tbStoragePath.Text = BackupSD.StorageLocation;
                        tbFileName.Text = BackupSD.FileName;
                        cbDoNotOverwrite.IsChecked = BackupSD.DoNotOverwriteFile;
                        cmbFileType.SelectedItem = BackupSD.FileType;
                        cmbIntervalType.SelectedValue = BackupTaskInfo.IntervalUnit;
                        scheduleInterval.Value = (int)BackupTaskInfo.Interval;
                        btnColumns.Tag = BackupSD.Columns;
                        UpdateRunStatus();
                    }
                    // Applied after the fields are filled, and the grid enablement is synced to it
                    // because setting IsChecked here does not go through the click handler.
                    cbIsBackupEnabled.IsChecked = BackupTaskInfo.IsEnabled;
                    ShowHideBackupControls();
                }
                // Runs even when no task exists, so a new backup still gets a plan list.
                UpdatePlans();
                progressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Collapsed;
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void UpdateRunStatus()
        {
            // When neither run time is set, the run-info panel is not touched. Next run shows
            // "Disabled" for a disabled task, otherwise the time or "NA".
            if (BackupTaskInfo.LastRunTime.HasValue || BackupTaskInfo.NextRunTime.HasValue)
            {
                spRunInfo.Visibility = Visibility.Visible;
                tbLastRunInfo.Text = BackupTaskInfo.LastRunTime.HasValue ? BackupTaskInfo.LastRunTime.ToString() : "NA";
                tbNextRunInfo.Text = BackupTaskInfo.IsEnabled ? BackupTaskInfo.NextRunTime.HasValue ? BackupTaskInfo.NextRunTime.ToString() : "NA" : "Disabled";
                // The status line is shown only after at least one run that reported a non-empty
                // status.
                if (BackupTaskInfo.LastRunTime.HasValue && !string.IsNullOrEmpty(BackupTaskInfo.Status))
                {
                    tbLastRunStatus.Text = BackupTaskInfo.Status;
                    tbLastRunStatus.ToolTip = BackupTaskInfo.Status;
                    spLastRunStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    spLastRunStatus.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Replaces the plan selector with a new one built from the organization's selected plans.
        /// If there are none, it opens the plan manager once and reads them again; if still none,
        /// it closes the window with a false result.
        /// </summary>
        private void UpdatePlans()
        {
            MultiSelectComboBox msPlans = new MultiSelectComboBox();
            // Validate and SaveDetails find the control by this name.
            msPlans.Name = "msPlans";
            msPlans.Height = 25;

            var plans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
            if (plans.Count == 0)
            {
                PlannerAddIn.UI.ManagePlans manageP = new PlannerAddIn.UI.ManagePlans();
                manageP.ShowDialog();

                plans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
            }

            if (plans.Count > 0)
            {
                Dictionary<string, object> allPlans = new Dictionary<string, object>();
                foreach (PlanInfo plan in plans)
                {
                    // Keyed by plan name, so two plans with the same name leave only the later
                    // one's id.
                    allPlans[plan.PlanName] = plan.PlanId;
                }
                msPlans.SetSource(allPlans, "All Plans", true);

                // Re-selects saved plans that are still in the current list; ids of plans no
                // longer present are dropped from the selection.
                if (BackupSD != null && BackupSD.PlanIds != null && BackupSD.PlanIds.Count > 0)
                {
                    Dictionary<string, object> selectedItems = new Dictionary<string, object>();
                    foreach (PlanInfo plan in plans)
                    {
                        if (BackupSD.PlanIds.Contains(plan.PlanId))
                        {
                            selectedItems[plan.PlanName] = plan.PlanId;
                        }
                    }
                    msPlans.SelectedItems = selectedItems;
                }
                // Clearing first keeps a single selector in the panel when refresh is clicked
                // again.
                spPlans.Children.Clear();
                spPlans.Children.Add(msPlans);
            }
            else
            {
                MessageBox.Show("There are no selected plans, please select at least one plan for backup.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = false;
            }
        }

        private List<string> GetSelectedPlans()
        {
            List<string> plans = new List<string>();
            MultiSelectComboBox msPlans = MahApps.Metro.Controls.TreeHelper.FindChild<MultiSelectComboBox>(spPlans, "msPlans");
            return plans;
        }

        private void btnStoragePath_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The path is changed only on OK with a non-blank folder; cancelling keeps the
                // previous value.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
                {
                    tbStoragePath.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Passes the current column list to the column dialog for the "PlanData" report and stores
        /// the result in Tag only on OK, where SaveDetails reads it.
        /// </summary>
        private void btnColumns_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedColumns = (btnColumns.Tag != null && btnColumns.Tag is List<string>) ? (List<string>)btnColumns.Tag : new List<string>();
            GingerEx.GingerExReport ger = GingerEx.GingerExReport.GetReportByName("PlanData");
            ValtaDex.UtilityUI.AddRemoveColumn addColumn = new ValtaDex.UtilityUI.AddRemoveColumn(ger.ReportID, ger.Target, selectedColumns);
            if (addColumn.ShowDialog() == true)
            {
                btnColumns.Tag = addColumn.SelectedColumns;
            }
        }

        private async void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                // The scheduler returns the updated task, which replaces BackupTaskInfo so the run
                // status shown below reflects this run.
                BackupTaskInfo = await Task.Run(() => { return SchedulerApi.RunScheduleTaskNow(BackupTaskInfo.TaskId); });
                UpdateRunStatus();
                progressBar.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Collapsed;
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbIsBackupEnabled_Click(object sender, RoutedEventArgs e)
        {
            ShowHideBackupControls();
        }

        /// <summary>
        /// Disabling the grid leaves the entered values in place, so switching backup back on
        /// restores them.
        /// </summary>
        private void ShowHideBackupControls()
        {
            gridBackup.IsEnabled = cbIsBackupEnabled.IsChecked.Value;
        }
    }
}
