/*
 * Builds a plan template either from the tasks of a chosen plan or from tasks the caller passes
 * in, then saves it as a new template or over an existing one. On first render it resolves the
 * scope, fills the plan list only when no tasks were passed in, and fills the template list.
 * Saving validates the inputs, checks for a duplicate name, and gathers tasks on a worker thread
 * while progress messages are posted back to the UI thread. It then shows the tasks for
 * confirmation and only writes the template once they are confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PlannerLib;
using GingerExLib.GExManagement.Planner;
using GingerEx.Utilities;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using PlannerAddIn.BE;
using GingerEx.Settings;

namespace ValtaDex.Planner
{
    /// <summary>
    /// Interaction logic for CreateTemplateUI.xaml
    /// </summary>
    public partial class CreateTemplateUI
    {
        /// <summary>
        /// May still be null after the first render; the list-filling methods then show a login
        /// message or do nothing.
        /// </summary>
        ScopeConfig Scope;
        /// <summary>
        /// Stays null unless the caller's list is non-empty, and that null switches the dialog into
        /// plan-based mode.
        /// </summary>
        List<Dictionary<string, string>> selectedTasks;
        /// <summary>
        /// OnContentRendered can run more than once, so this flag limits the setup to the first
        /// call.
        /// </summary>
        bool _shown = false;

        public CreateTemplateUI(ScopeConfig _scope = null, List<Dictionary<string, string>> _selectedTasks = null)
        {            
            InitializeComponent();
            Scope = _scope;
            // Only the first dictionary is checked for the ID key; later entries are accepted as
            // they are.
            if (_selectedTasks != null && _selectedTasks.Count > 0 && _selectedTasks[0].ContainsKey(PlannerEntityUtils.IDKey))
            {
                selectedTasks = _selectedTasks;
            }
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
            {
                return;
            }
            _shown = true;
            try
            {

                if (Scope == null)
                {
                    // Takes the first stored scope; if none exists, it logs in and loads again,
                    // and the result can still be null.
                    Scope = PlannerScope.Load().FirstOrDefault();
                    if (Scope == null)
                    {
                        PlannerScope.LogintoPlanner();
                        Scope = PlannerScope.Load().FirstOrDefault();
                    }
                }
                if (selectedTasks != null && selectedTasks.Count > 0)
                {
                    // With tasks supplied no plan is needed, so the first two grid rows collapse
                    // and the window shrinks by 50 to match.
                    grid.RowDefinitions[0].Height = new GridLength(0);
                    grid.RowDefinitions[1].Height = new GridLength(0);
                    Height -= 50;
                    Title = "Create plan template";
                }
                else
                {
                    UpdatePlans();
                }

                UpdateTemplates();
            }
            catch (Exception ex)
            {
                // A setup failure is reported, but the window stays open with whatever lists were
                // already filled.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdatePlans(bool refresh = false)
        {
            if (Scope != null)
            {
                // The list is cleared first so a refresh does not duplicate entries.
                cmbPlans.Items.Clear();
                var selectedPlans = PM_Settings.GetSelectedPlans(Scope.OrganizationName);
                if (selectedPlans.Count > 0)
                {
                    foreach (var plan in selectedPlans)
                    {
                        ListBoxItemObject p = new ListBoxItemObject() { Tag = plan.PlanId, Text = plan.PlanName };
                        cmbPlans.Items.Add(p);
                    }
                    cmbPlans.SelectedIndex = selectedPlans.Count > 0 ? 0 : -1;
                }
                else
                {
                    MessageBox.Show("No plan selected at organization level. Please configure at organization settings", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("Please login to planner before reportings", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Appends items without clearing, so it depends on running only once, from the guarded
        /// first render.
        /// </summary>
        void UpdateTemplates()
        {
            if (Scope != null)
            {
                var templates = PlanTemplateUtil.GetTemplateNames(Scope, false);
                foreach (string template in templates)
                {
                    ListBoxItemObject p = new ListBoxItemObject() { Tag = template, Text = template };
                    cmbTmpls.Items.Add(p);
                }
                cmbTmpls.SelectedIndex = templates.Count > 0 ? 0 : -1;
            }
        }

        private async void btnSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (!Validate(out message))
            {
                MessageBox.Show(message, "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                // In new mode the name is the trimmed text box value; otherwise it is the selected
                // template item's text.
                string templatename = rbCreateNewTemplate.IsChecked.Value ? tbFilePath.Text.Trim() : cmbTmpls.SelectedItem.ToString();
                // Overwrite is requested in existing-template mode, or when a duplicate new name is
                // confirmed.
                bool isOverRide = rbExistinTemplate.IsChecked.Value  ? true : false;
                if (rbCreateNewTemplate.IsChecked.Value)
                {
                    var templates = PlanTemplateUtil.GetTemplateNames(Scope, false);
                    // string.Equals here is ordinal and case-sensitive, so "Plan" and "plan" are
                    // not treated as duplicates.
                    if (templates != null && templates.Any(x => x.Equals(templatename)))
                    {
                        if (MessageBox.Show($"Template name '{templatename}' already exists do you want to Override.", "Planner", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        // The user confirmed replacing the duplicate, so CreateTemplate is told to
                        // overwrite.
                        isOverRide = true;
                    }
                }
                // In selected-tasks mode no plan may be selected, so planId can be null.
                var planId = cmbPlans.SelectedValue?.ToString();
                bool includeCT = cbIsExportCompletedTasks.IsChecked.Value;
                ShowProgressBar(true);
                // Gives the worker this window and UpdateReportStatus so it can report progress
                // while it runs.
                var callBackInfo = new ReportCallBackInfo() { ReportControl = this, ReportUpdateDelegate = UpdateReportStatus };
                // The gathering runs off the UI thread; the await resumes on the UI thread, so the
                // following UI calls are on the right thread.
                List<Dictionary<string, object>> planTasks = await Task.Run(() =>
                {
                    return PlanTemplateUtil.GetTasksToCreateTemplate(Scope, templatename, planId, includeCT, selectedTasks, callBackInfo);
                });
                ShowProgressBar(false);
                ValtaDex.UtilityUI.ActionConfirmGrid grid = new ValtaDex.UtilityUI.ActionConfirmGrid(planTasks, $"Following tasks are available to create '{templatename}' plan template");
                grid.ShowDialog();
                // DialogResult is nullable, so only an explicit true proceeds; closing or
                // cancelling leaves this window open and writes nothing.
                if (grid.DialogResult != null && grid.DialogResult.Value)
                {
                    PlanTemplateUtil.CreateTemplate(Scope, templatename, planTasks, isOverRide);
                    string msg = rbCreateNewTemplate.IsChecked.Value ? "Template created successfully." : "Template updated successfully.";
                    MessageBox.Show(msg, "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Setting DialogResult to true closes this window and reports success to
                    // whoever opened it.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Hides the progress bar in case the exception came while tasks were being
                // gathered.
                ShowProgressBar(false);
                Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool Validate(out string message)
        {
            bool isValidate = true;
            message = string.Empty;
            // Supplied tasks make the plan check unnecessary, so only the name check below
            // applies.
            if (selectedTasks != null && selectedTasks.Count > 0)
            {
                //plan selection is not needed when tasks are given
            }
            else if (cmbPlans.SelectedItem == null)
            {
                message = "Please select plan";
                return false;
            }

            // This checks the untrimmed text, while the name actually used is the trimmed value
            // from the save handler.
            if (rbCreateNewTemplate.IsChecked.Value && string.IsNullOrEmpty(tbFilePath.Text))
            {
                message = "Please enter new template name.";
                return false;
            }
            return isValidate;
        }

        private void btnRefreshPlans_Click(object sender, RoutedEventArgs e)
        {
            UpdatePlans(true);
        }

        private void rbCreateNewTemplate_Click(object sender, RoutedEventArgs e)
        {
            tbFilePath.Visibility = Visibility.Visible;
            cmbTmpls.Visibility = Visibility.Collapsed;
        }

        private void rbExistinTemplate_Click(object sender, RoutedEventArgs e)
        {
            // With no existing templates, the dialog switches back to new-template mode instead of
            // showing an empty list.
            if (cmbTmpls.Items != null && cmbTmpls.Items.Count > 0)
            {
                cmbTmpls.Visibility = Visibility.Visible;
                tbFilePath.Visibility = Visibility.Collapsed;
            }
            else
            {
                MessageBox.Show("No templates available", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                rbCreateNewTemplate.IsChecked = true;
            }
        }

        #region UI Status Localization Common Methods
        private void ShowProgressBar(bool status)
        {
            // Checking the current visibility keeps the 20-pixel height changes paired, so
            // repeated calls with the same status do not resize twice.
            if (status && !progressPnl.IsVisible)
            {
                progressPnl.Visibility = Visibility.Visible;
                Height += 20;
            }
            else if (!status && progressPnl.IsVisible)
            {
                progressPnl.Visibility = Visibility.Collapsed;
                Height -= 20;
            }
        }

        /// <summary>
        /// Called from the worker through the callback, so it is not on the UI thread.
        /// </summary>
        private void UpdateReportStatus(ResultInfo resultInfo)
        {
            if (!string.IsNullOrEmpty(resultInfo.Message))
            {
                // BeginInvoke queues the label update on the UI thread at Background priority;
                // messages that are empty or null are ignored.
                this.BeginInvoke(new Action(() =>
                {
                    lbMsg.Text = resultInfo.Message;
                }), DispatcherPriority.Background);
            }
        }
        #endregion

    }
}
