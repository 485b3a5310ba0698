/*
 * A MetroWindow dialog where the user picks a template, a target plan and, optionally, one bucket,
 * then loads that template's tasks into TemplateTasks. On first render it resolves a scope and
 * fills the template list, then the plan list. Selecting a plan fetches its buckets on a
 * background task while a progress bar shows. Import validates the selections, passes them to
 * GetTemplateTasks, and closes the dialog with DialogResult true when at least one task comes
 * back, so callers read TemplateTasks after ShowDialog returns true.
 */
using MahApps.Metro.Controls;
using System;
using PlannerLib.Consent;
using PlannerLib;
using PlannerAddIn.Consent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.Planner
{
    public partial class ImportTemplateUI : MetroWindow
    {
        /// <summary>
        /// Each dictionary is one task returned by GetTemplateTasks; it is only reassigned by the
        /// import button.
        /// </summary>
        public List<Dictionary<string, string>> TemplateTasks = new List<Dictionary<string, string>>();
        GingerEx.Settings.ScopeConfig Scope;
        /// <summary>
        /// Set on the first OnContentRendered so the scope lookup and list loading run only once.
        /// </summary>
        private bool _shown;

        /// <summary>
        /// The scope is optional; when null, it is looked up after the window first renders.
        /// </summary>
        public ImportTemplateUI( GingerEx.Settings.ScopeConfig _scope = null)
        {
            
            InitializeComponent();
            Scope = _scope;
          
        }
        
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The window is already on screen when the scope lookup, a possible login and the
            // template and plan queries run.
            if (this._shown)
                return;
            this._shown = true;
            try
            {
                if (Scope == null)
                {
                    Scope = GingerEx.Settings.PlannerScope.Load().FirstOrDefault();
                    if (Scope == null)
                    {
                        // If no stored scope exists, LogintoPlanner runs and the load is tried
                        // again; if Scope is still null, UpdateTemplates and UpdatePlans each show
                        // "Select Scope".
                        GingerEx.Settings.PlannerScope.LogintoPlanner();
                        Scope = GingerEx.Settings.PlannerScope.Load().FirstOrDefault();
                    }
                }
                // Templates load before plans, because filling the plans selects the first one and
                // starts the bucket load.
                UpdateTemplates();
                UpdatePlans();
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or loading is shown, and the dialog stays open
                // with whatever lists were filled.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdatePlans(bool refresh=false)
        {
            if (Scope != null)
            {
                // Cleared first so a refresh does not append duplicates; the clear also raises
                // SelectionChanged with no selection.
                cmbPlans.Items.Clear();
                var shedule_plans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
                if (shedule_plans.Count > 0)
                {
                    foreach (PlanInfo item in shedule_plans)
                    {
                        // Tag holds the plan id, which cmbPlans_SelectionChanged passes to
                        // InitializeBuckets.
                        GingerEx.Utilities.ListBoxItemObject cbb = new GingerEx.Utilities.ListBoxItemObject
                        {
                            Tag = item.PlanId,
                            Text = item.PlanName
                        };
                        cmbPlans.Items.Add(cbb);
                    }
                    // Selecting index 0 raises cmbPlans_SelectionChanged, so buckets for the first
                    // plan start loading at once.
                    cmbPlans.SelectedIndex = shedule_plans.Count > 0 ? 0 : -1;
                }
                else
                {
                    MessageBox.Show("No Plans found in Planner portfol;io, Please ensure that you have imported plans in planner portfol;io", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("Select Scope", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void UpdateTemplates()
        {
            if (Scope != null)
            {
                var templates = GingerExLib.GExManagement.Planner.PlanTemplateUtil.GetTemplateNames(Scope, false);

                foreach (string item in templates)
                {
                    GingerEx.Utilities.ListBoxItemObject cbb = new GingerEx.Utilities.ListBoxItemObject
                    {
                        Tag = item,
                        Text = item
                    };
                    cmbTmpls.Items.Add(cbb);
                }
                // Preselects the first template, or nothing when the list is empty.
                cmbTmpls.SelectedIndex = templates.Count > 0 ? 0 : -1;
            }
            else
            {
                MessageBox.Show("Select Scope", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnImportTemplate_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (Validate(out message))
            {
                try
                {
                    string template_plan_name = cmbTmpls.SelectedItem.ToString();                
                    string selectedPlanName = cmbPlans.SelectedItem.ToString();
                    string selectedPlanId = cmbPlans.SelectedValue.ToString();
                    // A bucket is used only when the checkbox is ticked and a bucket is selected;
                    // otherwise an empty name is passed on.
                    var SelectedBucket = cbSpecificBucket.IsChecked.Value && ddbtnAllBuckets.SelectedItem != null ? ddbtnAllBuckets.SelectedItem as Microsoft.Graph.PlannerBucket : null;
                    var SelectedBucketName = SelectedBucket != null ? SelectedBucket.Name : string.Empty;
                    TemplateTasks = GingerExLib.GExManagement.Planner.PlanTemplateUtil.GetTemplateTasks(Scope, template_plan_name, selectedPlanName, selectedPlanId, SelectedBucketName);
                    if (TemplateTasks.Count > 0)
                    {
                        // Setting DialogResult closes the window and makes ShowDialog return true;
                        // with zero tasks the dialog stays open and shows a message instead.
                        DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show("No tasks found in template : " + cmbTmpls.SelectedItem.ToString(), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    ElreVan.Utilities.Tracer.LogException(ex);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, whose text goes into message; the
        /// bucket choice is not checked here.
        /// </summary>
        private bool Validate(out string message)
        {
            bool IsValidate = true;
            message = string.Empty;
            if (cmbTmpls.Items == null || cmbTmpls.Items.Count == 0)
            {
                message = "Templates not found.";
                return false;
            }
            else if (cmbTmpls.SelectedItem == null)
            {
                message = "Please select a template.";
                return false;
            }
            else if (cmbPlans.SelectedItem == null)
            {
                message = "Please select a plan.";
                return false;
            }
            return IsValidate;
        }

        private void btnRefreshPlans_Click(object sender, RoutedEventArgs e)
        {
            UpdatePlans(refresh: false);
        }

        private void cmbPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the null selection raised when UpdatePlans clears the items.
            if (cmbPlans.SelectedItem != null)
            {
                var item = cmbPlans.SelectedItem as GingerEx.Utilities.ListBoxItemObject;
                if (item != null)
                {
                    // Shown here and hidden by InitializeBuckets in its finally block, even on
                    // failure.
                    ShowProgressBar(true);
                    InitializeBuckets(item.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Being async void, it catches its own exceptions; GetBuckets runs on the thread pool, and
        /// the rest resumes on the UI thread to set the dropdown.
        /// </summary>
        private async void InitializeBuckets(string selectedPlan)
        {
            try
            {
                List<Microsoft.Graph.PlannerBucket> pBucketList = await System.Threading.Tasks.Task.Run(() => GraphApi.GetBuckets(selectedPlan));
                // A null or empty result clears the dropdown; otherwise the first bucket is
                // preselected so import has a bucket when the checkbox is ticked.
                if (pBucketList != null && pBucketList.Any())
                {
                    ddbtnAllBuckets.ItemsSource = pBucketList;
                    ddbtnAllBuckets.SelectedIndex = 0;
                }
                else
                {
                    ddbtnAllBuckets.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ElreVan.Utilities.Tracer.LogException(ex);
            }
            finally
            {
                ShowProgressBar(false);
            }
        }

        private void btnRefreshTmpls_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Only toggles the dropdown and the checkbox text; import reads IsChecked itself to decide
        /// whether the bucket applies.
        /// </summary>
        private void cbSpecificBucket_Click(object sender, RoutedEventArgs e)
        {
            if (cbSpecificBucket.IsChecked.Value)
            {
                ddbtnAllBuckets.Visibility = Visibility.Visible;
                cbSpecificBucket.Content = "Uncheck to import all buckets";
            }
            else
            {
                ddbtnAllBuckets.Visibility = Visibility.Collapsed;
                cbSpecificBucket.Content = "Check to include only a specific bucket.";
            }
        }
        /// <summary>
        /// Visibility is changed only when it differs from the requested state, so repeated calls
        /// are harmless.
        /// </summary>
        private void ShowProgressBar(bool status)
        {
            if (status && !progressBar.IsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else if (!status && progressBar.IsVisible)
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }
    }
}
