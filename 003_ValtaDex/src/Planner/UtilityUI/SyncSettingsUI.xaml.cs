/*
 * A settings window that reads the data-sync task from the scheduler, shows its interval and run
 * times, and saves a new interval counted in days. On the first render, InitializeDetails fetches
 * the task on a background thread, fills the interval box, and calls UpdateRunStatus to show the
 * run times. The loaded task stays in SyncTaskInfo. SaveDetails compares the box against it and
 * writes to the scheduler only when there is no task yet or the interval changed.
 */
using GingerEx.Settings;
using GingerExLib.Scheduler;
using GingerEx.Utilities;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using PlannerAddIn.BE;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for SyncSettingsUI
    /// </summary>
    public partial class SyncSettingsUI : MetroWindow
    {
        /// <summary>
        /// Null until loading finishes, and also when the scheduler has no sync task.
        /// </summary>
        ScheduleTaskInfo SyncTaskInfo;
        ScopeConfig Scope;

        public SyncSettingsUI(ScopeConfig scope)
        {
            InitializeComponent();
            Scope = scope;
        }

        /// <summary>
        /// Makes sure the load runs only on the first render.
        /// </summary>
        private bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
                return;
            _shown = true;

            // Because InitializeDetails is async void, this catch sees only errors raised before
            // its first await; later errors are handled inside it.
            try
            {
                InitializeDetails();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Common.GetDetailedMsg(ex), Ginger.LanguageHandler.GetString(2486), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void InitializeDetails()
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                // The call runs off the UI thread, and execution returns to the UI thread so the
                // controls below can be set.
                SyncTaskInfo = await Task.Run(() => SchedulerApi.GetScheduleTaskById(GETask.SyncData.ToString()));
                // Falls back to 4 when no task exists.
                nudTaskSyncInterval.Value = SyncTaskInfo != null ? (int)SyncTaskInfo.Interval : 4;
                UpdateRunStatus();
                progressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Collapsed;
                Tracer.LogException(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Ginger.LanguageHandler.GetString(2486), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            SaveDetails();
        }

        private async void SaveDetails()
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;

                ScheduleTaskInfo syncTaskInfo = new ScheduleTaskInfo();
                // An empty box makes .Value throw; the catch shows the error and DialogResult
                // stays unset.
                syncTaskInfo.Interval = nudTaskSyncInterval.Value.Value;
                syncTaskInfo.IntervalUnit = TimeFormat.Days;
                syncTaskInfo.TaskId = GETask.SyncData.ToString();
                syncTaskInfo.TaskName = GETask.SyncData.ToString();
                syncTaskInfo.DomainName = Scope.OrganizationName;
                // Keeps the last run time of the loaded task, or null when there was none.
                syncTaskInfo.LastRunTime = SyncTaskInfo?.LastRunTime;

                // For example, a loaded interval of 4 with the box at 4 skips the save, while 7
                // saves.
                if (SyncTaskInfo == null || (SyncTaskInfo.Interval != syncTaskInfo.Interval))
                {
                    await Task.Run(() => { SchedulerApi.Save(syncTaskInfo); });
                }

                // Also reached when nothing needed saving.
                DialogResult = true;
                progressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Collapsed;
                Tracer.LogException(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Ginger.LanguageHandler.GetString(2486), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateRunStatus()
        {
            // The panel appears only if at least one run time is known.
            if (SyncTaskInfo != null && (SyncTaskInfo.LastRunTime != null || SyncTaskInfo.NextRunTime != null))
            {
                spRunInfo.Visibility = Visibility.Visible;
                tbLastRunInfo.Text = SyncTaskInfo.LastRunTime != null ? SyncTaskInfo.LastRunTime.ToString() : "-";
                // A disabled task shows "Disabled" even if it has a next run time.
                tbNextRunInfo.Text = SyncTaskInfo.IsEnabled ? (SyncTaskInfo.NextRunTime != null ? SyncTaskInfo.NextRunTime.ToString() : "-") : "Disabled";

                if (SyncTaskInfo.LastRunTime != null)
                {
                    tbLastRunInfo.ToolTip = "Last checked on " + SyncTaskInfo.LastRunTime.ToString() + " with Status: " + SyncTaskInfo.Status;
                }
            }
            else
            {
                spRunInfo.Visibility = Visibility.Collapsed;
            }
        }
    }
}
