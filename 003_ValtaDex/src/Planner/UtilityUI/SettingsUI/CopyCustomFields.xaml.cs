/*
 * A WPF dialog that copies custom field definitions from one Planner plan to one or more other
 * plans. On first render it loads a planner scope, logging in if none is stored, then fills the
 * source combo with the organization's selected plans and the target list with the remaining ones.
 * Copying reads the source plan's settings task description and parses its custom fields. For each
 * target it finds or creates that settings task, merges the fields by Id with the source winning,
 * and writes the description back. Graph calls run through Task.Run, while status text and results
 * are queued to the dispatcher.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using PlannerLib;
using PlannerLib.BE;
using PlannerAddIn.Consent;
using GingerEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI.SettingsUI
{
    /// <summary>
    /// Interaction logic for CopyCustomFields.xaml
    /// </summary>
    public partial class CopyCustomFields : MetroWindow
    {
        /// <summary>
        /// Plan id to preselect as the source; it is used only if a loaded plan has exactly this
        /// PlanId, otherwise the first plan is chosen.
        /// </summary>
        private string defaultPlanId;
        /// <summary>
        /// Loaded lazily in OnContentRendered; while it stays null, UpdatePlans shows the
        /// not-logged-in message instead of loading plans.
        /// </summary>
        GingerEx.Settings.ScopeConfig Scope = null;
        /// <summary>
        /// Plans fetched by UpdatePlans, kept so UpdateTargetPlans can rebuild the target list on
        /// each source change without another fetch.
        /// </summary>
        List<PlanInfo> allPlans = new List<PlanInfo>();
        public CopyCustomFields(string _defaultPlanId = null)
        {
            InitializeComponent();
            defaultPlanId = _defaultPlanId;

        }

        /// <summary>
        /// Guards OnContentRendered so scope loading, login and plan loading run once per window,
        /// even if ContentRendered is raised again.
        /// </summary>
        private bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;

            _shown = true;
            try
            {
                // Tries the stored scope first; if none exists it logs in and loads again. If that
                // still yields nothing, Scope stays null and UpdatePlans reports it.
                if (Scope == null)
                {
                    Scope = GingerEx.Settings.PlannerScope.Load().FirstOrDefault();
                    if (Scope == null)
                    {
                        GingerEx.Settings.PlannerScope.LogintoPlanner();
                        Scope = GingerEx.Settings.PlannerScope.Load().FirstOrDefault();
                    }
                }
                UpdatePlans(); // fresh load
            }
            catch (Exception ex)
            {
                // Login or load failures are shown to the user instead of propagating, leaving the
                // window open with empty lists.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdatePlans(bool refresh = false)
        {
            if (Scope != null)
            {
                // Plans *******************************************
                cmbSourcePlans.Items.Clear();

                allPlans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);

                if (allPlans.Count > 0)
                {
                    cmbSourcePlans.ItemsSource = allPlans.ToList();
                    // Equals is an exact string match, so a default id that is absent from the
                    // loaded plans falls back to index 0.
                    if (defaultPlanId != null && allPlans.Any(a => a.PlanId.Equals(defaultPlanId)))
                    {
                        cmbSourcePlans.SelectedValue = defaultPlanId;
                    }
                    else
                    {
                        cmbSourcePlans.SelectedIndex = 0;
                    }
                    // Rebuilds the target list so the plan just chosen as source is excluded from
                    // it.
                    UpdateTargetPlans();
                }
                else
                {
                    MessageBox.Show("No plans found in Planner.", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("Ginger Planner is not logged in.", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void UpdateTargetPlans()
        {
            // Plans *******************************************
            if (allPlans.Count > 0)
            {
                // Both maps are keyed by PlanName, so plans that share a name collapse to one
                // entry, and the last one in allPlans wins.
                Dictionary<string, object> currentPlans = new Dictionary<string, object>();
                Dictionary<string, object> selectedPlans = new Dictionary<string, object>();
                foreach (PlanInfo a in allPlans)
                {
                    // Every plan except the current source is a target candidate; with no source
                    // selected, all plans qualify.
                    if (cmbSourcePlans.SelectedValue == null || cmbSourcePlans.SelectedValue.ToString() != a.PlanId)
                    {
                        currentPlans[a.PlanName] = a.PlanId;
                        if (cmbTargetPlans.SelectedItems != null)
                        {
                            // Targets that were already checked stay checked if they are still
                            // candidates; a plan that has just become the source drops out of the
                            // selection.
                            if (cmbTargetPlans.SelectedItems.Values.Cast<object>().Select(p => p.ToString()).ToList().Contains(a.PlanId))
                            {
                                selectedPlans[a.PlanName] = a.PlanId;
                            }
                        }
                    }
                }
                // SetSource replaces the items, which is why the preserved selection is assigned
                // only afterwards.
                cmbTargetPlans.SetSource(currentPlans, "Target Plans", false);
                cmbTargetPlans.SelectedItems = selectedPlans;
            }
        }

        private void cmbSourcePlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTargetPlans();
        }

        private void btnCopyFields_Click(object sender, RoutedEventArgs e)
        {
            if (cmbSourcePlans.SelectedItem == null)
            {
                MessageBox.Show("Source plan is not selected", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (cmbTargetPlans.SelectedItems == null || cmbTargetPlans.SelectedItems.Count == 0)
            {
                MessageBox.Show("Target plan is not selected", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                ShowProgressBar(true);
                // CopyFields is async void and reports its own errors, so this catch covers only
                // ShowProgressBar and building the arguments.
                CopyFields(cmbSourcePlans.SelectedValue.ToString(), cmbTargetPlans.SelectedItems.Values.Cast<object>().Select(a => a.ToString()).ToList());
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);
                ElreVan.Utilities.Tracer.LogException(ex);
            }
        }

        private async void CopyFields(string sourcePlanId, List<string> targetPlanIds)
        {
            // Background priority queues the status behind pending rendering work; updates posted
            // later at the same priority run in order.
            this.BeginInvoke(new Action(() => UpdateProgressStatus("Fetching plan custom fields...")), System.Windows.Threading.DispatcherPriority.Background);
            try
            {
                PlannerCustomSettings powerAppProSetting = new PlannerCustomSettings();
                PlannerAddIn.Consent.PlannerTask2 App4ProTaskW = null;
                // SearchTask runs on the thread pool, fills App4ProTaskW through ref and returns
                // the details of the task titled DescriptionSettingTaskTitle, or null.
                var App4ProTaskDetail = await System.Threading.Tasks
                        .Task.Run<Microsoft.Graph.PlannerTaskDetails>(() => PlannerLib.Consent.GraphApi.SearchTask(sourcePlanId, Constants.DescriptionSettingTaskTitle, ref App4ProTaskW));
                if (App4ProTaskDetail != null && !string.IsNullOrEmpty(App4ProTaskDetail.Description))
                {
                    try
                    {
                        // A parse failure is only logged, so the empty settings lead to the
                        // no-custom-fields message below.
                        powerAppProSetting = PlannerCustomSettings.GetCustomSettingsFromDescription(App4ProTaskDetail.Description);
                    }
                    catch (Exception e)
                    {
                        ElreVan.Utilities.Tracer.LogException(e);
                    }
                }

                List<PlannerLib.BE.CustomField> sourceFields = new List<PlannerLib.BE.CustomField>();
                // Also covers a null result from GetCustomSettingsFromDescription; copying stops
                // here without touching any target.
                if (powerAppProSetting != null && powerAppProSetting.plannerTemplate != null && powerAppProSetting.plannerTemplate.CustomFields != null && powerAppProSetting.plannerTemplate.CustomFields.Count > 0)
                {
                    sourceFields = powerAppProSetting.plannerTemplate.CustomFields.ToList();
                }
                else
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        ShowProgressBar(false);
                        MessageBox.Show("No custom fields are defined for the source plan", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    return;
                }

                // The status lambda reads the shared counter i when the dispatcher runs it, not
                // when it is queued.
                int i = 0;
                foreach (var planId in targetPlanIds)
                {
                    this.BeginInvoke(new Action(() => UpdateProgressStatus("Saving custom fields on target plan #" + (i) + "/" + targetPlanIds.Count + "...")), System.Windows.Threading.DispatcherPriority.Background);
                    i++;
                    // Targets are processed one after another; an exception on one jumps to the
                    // catch below and skips the remaining targets.
                    await CopyFieldsToThisPlan(planId, sourceFields);
                }
                this.BeginInvoke(new Action(() =>
                {
                    ShowProgressBar(false);
                    MessageBox.Show("Custom fields copied to target plan successfully.\nRe-Open the plan after 2 mins to see the changes.", "Plans", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Setting DialogResult closes the dialog with a positive result after the user
                    // dismisses the message.
                    this.DialogResult = true;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                this.BeginInvoke(new Action(() =>
                {
                    ShowProgressBar(false);
                    ElreVan.Utilities.Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Copy Custom Fields", MessageBoxButton.OK, MessageBoxImage.Information);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The result is true whenever the method returns; a plan that no longer exists is skipped
        /// without changes, and Graph exceptions propagate to CopyFields.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CopyFieldsToThisPlan(string planId, List<PlannerLib.BE.CustomField> sourceFields)
        {
            bool planExists = await System.Threading.Tasks
                    .Task.Run<bool>(() => PlannerLib.Consent.GraphApi.CheckIfPlanExists(planId));
            if (planExists)
            {
                PlannerCustomSettings powerAppProSetting = new PlannerCustomSettings();
                PlannerAddIn.Consent.PlannerTask2 App4ProTaskW = null;
                var App4ProTaskDetail = await System.Threading.Tasks
                        .Task.Run<Microsoft.Graph.PlannerTaskDetails>(() => PlannerLib.Consent.GraphApi.SearchTask(planId, Constants.DescriptionSettingTaskTitle, ref App4ProTaskW));
                if (App4ProTaskDetail != null && !string.IsNullOrEmpty(App4ProTaskDetail.Description))
                {
                    try
                    {
                        powerAppProSetting = PlannerCustomSettings.GetCustomSettingsFromDescription(App4ProTaskDetail.Description);
                    }
                    catch (Exception e)
                    {
                        ElreVan.Utilities.Tracer.LogException(e);
                    }
                }
                #region Add settings task if it doesn't exist
                // A null task means SearchTask found no settings task in this plan, so one is
                // created and marked 100 percent complete.
                if (App4ProTaskW == null)
                {
                    // create task
                    var tw = new PlannerAddIn.Consent.PlannerTask2();
                    tw.Title = Constants.DescriptionSettingTaskTitle;
                    tw.PercentComplete = 100;
                    tw.PlanId = planId;
                    try
                    {
                        // get default bucket ID
                        var buckets = await System.Threading.Tasks
                        .Task.Run<List<Microsoft.Graph.PlannerBucket>>(() => PlannerLib.Consent.GraphApi.GetBuckets(planId));
                        // Puts the task in the first bucket returned; if fetching buckets fails,
                        // the error is ignored and the task is added without a BucketId.
                        if (buckets != null && buckets.Count() > 0)
                        {
                            tw.BucketId = buckets[0].Id;
                        }
                    }
                    catch
                    {

                    }
                    var addTaskResult = await System.Threading.Tasks.Task.Run<PlannerAddIn.Consent.PlannerTask2>(() => PlannerLib.Consent.GraphApi.AddTask(tw));
                    if (addTaskResult != null)
                    {
                        // reload task details
                        App4ProTaskW = addTaskResult;
                        // The new task's details are fetched so the update below has an existing
                        // details object to modify.
                        App4ProTaskDetail = await System.Threading.Tasks.Task.Run<Microsoft.Graph.PlannerTaskDetails>(() => PlannerLib.Consent.GraphApi.GetTaskDetailForNewTask(addTaskResult.Id));
                    }
                }
                #endregion
                // If adding the task failed, the details stay null and this plan is left
                // unchanged.
                if (App4ProTaskDetail != null)
                {
                    // merge fields
                    List<PlannerLib.BE.CustomField> allFields = new List<PlannerLib.BE.CustomField>();
                    // Merge example: target fields {A, B} and source fields {B', C} with B'
                    // sharing B's Id give {A, B', C}; target fields not present in the source are
                    // kept.
                    if (powerAppProSetting.plannerTemplate.CustomFields != null && powerAppProSetting.plannerTemplate.CustomFields.Count > 0)
                    {
                        allFields = powerAppProSetting.plannerTemplate.CustomFields.ToList();
                    }
                    foreach (var sf in sourceFields)
                    {
                        allFields.RemoveAll(a => a.Id.Equals(sf.Id));
                    }
                    allFields.AddRange(sourceFields);
                    // The merged list replaces the collection, and the whole settings object is
                    // then serialized back into the task description.
                    powerAppProSetting.plannerTemplate.CustomFields = new System.Collections.ObjectModel.ObservableCollection<PlannerLib.BE.CustomField>(allFields);
                    var newTd = new Microsoft.Graph.PlannerTaskDetails();
                    newTd.Description = PlannerCustomSettings.GetDescriptionForCustomSettings(powerAppProSetting);
                    var result = await System.Threading.Tasks.Task.Run<Microsoft.Graph.PlannerTaskDetails>(() => PlannerLib.Consent.GraphApi.UpdateTaskDetails(App4ProTaskDetail, newTd));
                }
            }
            return true;
        }
        /// <summary>
        /// Showing reveals only the bar; the status text appears with the first
        /// UpdateProgressStatus call. Hiding collapses both.
        /// </summary>
        private void ShowProgressBar(bool status)
        {
            if (status && !progressBar.IsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else if (!status)
            {
                tb_Status.Visibility = Visibility.Collapsed;
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        public void UpdateProgressStatus(string message)
        {
            try
            {
                // Messages are ignored while the bar is hidden, so a status update that arrives
                // after ShowProgressBar(false) does not show the text again.
                if (!string.IsNullOrEmpty(message) && progressBar.Visibility == Visibility.Visible)
                {
                    tb_Status.Visibility = Visibility.Visible;
                    tb_Status.Text = message;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
