/*
 * Lets the user pick one of their Planner plans, load the custom field definitions kept in the
 * description of a task titled "A4P Custom Fields" in that plan, add, edit or delete them, and
 * save them back. After the first render, InitializePlan loads the plans off the UI thread and
 * selects the first one, which raises SelectionChanged and so runs InitializeCustomFileds to find
 * that task and parse its description. The add, edit and delete handlers change only the working
 * settings object. btSave_Click creates the task if none was found, then calls
 * DeleteChangedFields, which compares the working settings with the snapshot taken at load and
 * drops database columns for removed or retyped fields. It then writes the description and takes a
 * new snapshot.
 */
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using ElreVan.Utilities;
using PlannerLib;
using PlannerLib.BE;
using PlannerLib.Consent;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using dataTable = System.Data.DataTable;
using GingerEx.Database;

namespace ValtaDex.Planner.UtilityUI.SettingsUI
{
    /// <summary>
    /// Interaction logic for CustomFieldsConfig.xaml
    /// </summary>
    public partial class CustomFieldsConfig : MetroWindow
    {
        /// <summary>
        /// Plans offered in the combo box, filled once by InitializePlan.
        /// </summary>
        ObservableCollection<Plan> _allPlans = new ObservableCollection<Plan>();
        /// <summary>
        /// Snapshot of the settings as last loaded or saved; DeleteChangedFields compares against
        /// it, and it stays null when the plan had no readable settings.
        /// </summary>
        PlannerCustomSettings old_plannerCustomSettings = new PlannerCustomSettings();
        /// <summary>
        /// Working settings that the grid shows and the add, edit and delete handlers change.
        /// </summary>
        PlannerCustomSettings plannerCustomSettings = new PlannerCustomSettings();

        /// <summary>
        /// Task that holds the settings, filled by SearchTask or by the save that creates it; while
        /// it is null, saving creates a new one.
        /// </summary>
        PlannerTask2 DorviFenTaskW;
        /// <summary>
        /// Details of that task, whose Description stores the serialized settings and is the target
        /// of UpdateTaskDetails.
        /// </summary>
        PlannerTaskDetails DorviFenTaskDetail;

        public CustomFieldsConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes sure the plan load runs only once, even if the window renders its content again.
        /// </summary>
        bool _shown = false;

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (this._shown)
                return;

            this._shown = true;

            // InitializePlan is async void, so this catch only sees exceptions thrown before its
            // first await; later ones are handled by its own catch.
            try
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                InitializePlan();
            }
            catch (Exception ex)
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                MessageBox.Show(Common.GetDetailedMsg(ex), "Initialize Custom Fields", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private async void InitializePlan()
        {
            try
            {
                // GetMyPlans runs on the thread pool so the window stays responsive, and the await
                // resumes on the UI thread, where the combo box can be set.
                _allPlans = await System.Threading.Tasks.Task.Run(() =>
                {
                    ObservableCollection<Plan> plans = new ObservableCollection<Plan>(GraphApi.GetMyPlans());
                    return plans;
                });

                if (_allPlans!=null&&_allPlans.Count > 0)
                {
                    // Clearing ItemsSource first makes the combo rebind even if it held a list
                    // before.
                    cmbPlans.ItemsSource = null;
                    cmbPlans.ItemsSource = _allPlans;
                    // Selecting the first plan raises SelectionChanged, which loads that plan's
                    // fields; with no plans nothing is selected and the starting empty settings
                    // stay in use.
                    cmbPlans.SelectedItem = _allPlans[0];
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            finally
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Every change of plan reloads the fields from Planner, so unsaved edits to the previous
        /// plan are discarded.
        /// </summary>
        private void cmbPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            progressBar.Visibility = System.Windows.Visibility.Visible;
            InitializeCustomFileds();
        }

        private async void InitializeCustomFileds()
        {
            try
            {
                // These are cleared first so a failed load never leaves the previous plan's fields
                // showing or used as the baseline. The finally block puts an empty settings object back so the add, edit
                // and delete handlers have something to work on.
                old_plannerCustomSettings = null;
                plannerCustomSettings = null;
                dgCustomFields.ItemsSource = null;
                if (cmbPlans.SelectedItem != null)
                {
                    var selectedPlan = cmbPlans.SelectedItem as Plan;

                    if (selectedPlan != null)
                    {
                        // The existence check runs on the UI thread before the background search.
                        if (GraphApi.CheckIfPlanExists(selectedPlan.PlanId))
                        {
                            DorviFenTaskDetail = await System.Threading.Tasks.Task.Run(() =>
                            {
                                // The search also fills DorviFenTaskW through ref. Saving creates
                                // a new hidden task only while DorviFenTaskW is still null.
                                return GraphApi.SearchTask(selectedPlan.PlanId, "A4P Custom Fields", ref DorviFenTaskW);
                            });

                            // With no task or an empty description, plannerCustomSettings stays
                            // null and the finally block gives an empty one, while the snapshot
                            // stays null so a save drops no columns.
                            if (DorviFenTaskDetail != null && !string.IsNullOrEmpty(DorviFenTaskDetail.Description))
                            {
                                try
                                {
                                    // If parsing fails, the message is shown and the settings stay
                                    // null, which the finally block then handles like a plan with
                                    // no fields.
                                    plannerCustomSettings = PlannerCustomSettings.GetCustomSettingsFromDescription(DorviFenTaskDetail.Description);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("No custom fields exists in selected plan. ", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                                    Tracer.LogException(ex);
                                }

                                if (plannerCustomSettings != null && plannerCustomSettings.plannerTemplate != null && plannerCustomSettings.plannerTemplate.CustomFields != null)
                                {
                                    // The snapshot is taken only when a usable field list was
                                    // parsed, and it becomes the baseline for the next save.
                                    old_plannerCustomSettings = PlannerCustomSettings.CloneWrapper(plannerCustomSettings);
                                    dgCustomFields.ItemsSource = plannerCustomSettings?.plannerTemplate?.CustomFields;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Selected plan does not exist.", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                        }                       
                    }
                }

            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            finally
            {
                // Only replaces the settings when loading produced none, so parsed settings are
                // never overwritten.
                if (plannerCustomSettings == null)
                {
                    plannerCustomSettings = new PlannerCustomSettings();
                    dgCustomFields.ItemsSource = plannerCustomSettings?.plannerTemplate?.CustomFields;
                }
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }       

        private void btnEditField_Click(object sender, RoutedEventArgs e)
        {
            Button btEdit = sender as Button;

            // The button's Tag carries the field Id, which picks the field out of the working
            // list.
            CustomField customField = plannerCustomSettings.plannerTemplate.CustomFields.FirstOrDefault(ct => ct.Id.Equals(btEdit.Tag.ToString()));

            if (!customField.FieldSetting.IsExpression)
            {
                var updateWin = new UpdateCustomField(customField);
                bool? res = updateWin.ShowDialog();

                if (res == true)
                {
                    int index = plannerCustomSettings.plannerTemplate.CustomFields.IndexOf((customField));
                    // Only the type and the required flag are taken from the dialog; any other
                    // change made there is not applied.
                    customField.FieldSetting.FieldType = updateWin.CurrentField.FieldSetting.FieldType;
                    customField.FieldSetting.IsRequired = updateWin.CurrentField.FieldSetting.IsRequired;
                    // Removing the field and inserting it again at the saved index keeps its place
                    // in the list.
                    plannerCustomSettings.plannerTemplate.CustomFields.Remove(customField);
                    plannerCustomSettings.plannerTemplate.CustomFields.Insert(index, customField);
                }
            }
            else
            {
                MessageBox.Show("Cannot edit Expression type field", "Custom Fields", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnDeleteField_Click(object sender, RoutedEventArgs e)
        {
            Button btDelete = sender as Button;

            // The removal affects only the working list; the database column and saved report
            // columns are dropped when the user saves.
            CustomField customField = plannerCustomSettings.plannerTemplate.CustomFields.FirstOrDefault(ct => ct.Id.Equals(btDelete.Tag.ToString()));

            if (!customField.FieldSetting.IsExpression)
            {
                plannerCustomSettings.plannerTemplate.CustomFields.Remove(customField);                
            }
            else
            {
                MessageBox.Show("Cannot delete Expression type field", "Custom Fields", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            if (cmbPlans.SelectedItem == null)
            {
                MessageBox.Show("Please select plan to save custom fields.", "Custom Fields", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The plan Id is read here on the UI thread because controls cannot be read inside the
            // background task.
            string planId = (cmbPlans.SelectedItem as Plan).PlanId;
            progressBar.Visibility = System.Windows.Visibility.Visible;
            // The task is not awaited; every UI change inside it goes back through BeginInvoke.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    if(DorviFenTaskW == null)
                    {
                        if (GraphApi.CheckIfPlanExists(planId))
                        {
                            PlannerTask2 plannerTask = new PlannerTask2();
                            plannerTask.Title = "A4P Custom Fields";
                            // The new task is created already marked 100 percent complete.
                            plannerTask.PercentComplete = 100;
                            plannerTask.PlanId = planId;

                            try
                            {
                                // The task goes into the plan's first bucket if there is one; any
                                // failure while reading buckets is ignored, and the task is added
                                // without a bucket.
                                List<PlannerBucket> buckets = GraphApi.GetBuckets(planId);
                                if (buckets != null && buckets.Count() > 0)
                                {
                                    plannerTask.BucketId = buckets[0].Id;
                                }
                            }
                            catch { }

                            PlannerTask2 newTask = GraphApi.AddTask(plannerTask);

                            if (newTask != null)
                            {
                                DorviFenTaskW = newTask;
                                // The details of the new task are needed because the settings are
                                // written into its description.
                                DorviFenTaskDetail = GraphApi.GetTaskDetailForNewTask(newTask.Id);
                            }
                        }
                        else
                        {
                            throw new Exception("Cannot save custom fields to plan as selected plan does not exist.");
                        }
                    }

                    if (DorviFenTaskDetail != null)
                    {
                        // Runs before the description is written, so the snapshot still holds the
                        // previously saved fields to compare against.
                        DeleteChangedFields();

                        PlannerTaskDetails studioTaskDetail = new PlannerTaskDetails();                        
                        // A fresh details object carries only the new description, and
                        // UpdateTaskDetails receives both the existing details and this one.
                        studioTaskDetail.Description = PlannerCustomSettings.GetDescriptionForCustomSettings(plannerCustomSettings);
                        GraphApi.UpdateTaskDetails(DorviFenTaskDetail, studioTaskDetail);
                        // The snapshot is refreshed so that a later save compares against what was
                        // just written.
                        old_plannerCustomSettings = PlannerCustomSettings.CloneWrapper(plannerCustomSettings);
                        this.BeginInvoke(() =>
                            {
                                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                                MessageBox.Show("Custom fields configuration saved.", "Planner", MessageBoxButton.OK, MessageBoxImage.Information);
                                // Setting DialogResult closes the window and reports success to
                                // its caller.
                                this.DialogResult = true;
                            }, DispatcherPriority.Background);
                    }
                    else
                    {
                        throw new Exception("Unable to search or create custom data task.");
                    }
                    
                }
                catch (Exception ex)
                {
                    this.BeginInvoke(() =>
                    {
                        progressBar.Visibility = System.Windows.Visibility.Collapsed;
                        Tracer.LogException(ex);
                        MessageBox.Show(Common.GetDetailedMsg(ex), "Custom Fields", MessageBoxButton.OK, MessageBoxImage.Information);
                    }, DispatcherPriority.Background
                   );
                }                

            });
        }


        /// <summary>
        /// Fields are matched by DisplayName, not Id. For example, old "Cost" as int and new "Cost"
        /// as Boolean give "int NULL" and "Bit NULL DEFAULT(0)", so the Cost column is dropped.
        /// Renaming Cost to Price finds no match for Cost, so its column is dropped and it is also
        /// removed from saved report columns. Fields that exist only in the new list are ignored
        /// here.
        /// </summary>
        private void DeleteChangedFields()
        {
            // A null snapshot means no settings were loaded for this plan, so there is nothing to
            // drop.
            if (old_plannerCustomSettings != null)
            {
                List<string> deleteFiledQuery = new List<string>();
                List<string> deleteSavedFiledQuery = new List<string>();
                List<string> updateSavedFiledQuery = new List<string>();

                foreach (CustomField oldCf in old_plannerCustomSettings.plannerTemplate.CustomFields)
                {
                    CustomField newcf = plannerCustomSettings.plannerTemplate.CustomFields.FirstOrDefault(ct => ct.DisplayName.Equals(oldCf.DisplayName));
                    if (newcf == null)
                    {
                        deleteFiledQuery.Add(oldCf.DisplayName);

                        deleteSavedFiledQuery.Add(oldCf.DisplayName);
                    }
                    else
                    {
                        string oldDBType = GetDBType(oldCf.FieldSetting.FieldType);
                        string newDBType = GetDBType(newcf.FieldSetting.FieldType);

                        if (!oldDBType.Equals(newDBType))
                        {
                            deleteFiledQuery.Add(oldCf.DisplayName);
                        }
                    }
                }

                // Called even when the list is empty.
                DBManager.DeleteCustomFieldsInDB(deleteFiledQuery);

                // Report column cleanup has its own try so that a failure there is logged and the
                // save still goes on to write the description.
                try
                {
                    // Only reports that target Planner and allow adding or removing columns are
                    // updated.
                    var reportlist = GingerEx.GingerExReport.Load().Where(x => x.Target.Equals(GingerEx.Utilities.Target.Planner.ToString()) && x.AddRemoveColumnEnable == true);
                    foreach (var rep in reportlist)
                    {
                        var savedCols = GingerEx.UserReportColumn.GetSavedColumns(rep.ReportID);

                        // Only deleted or renamed fields leave the saved columns; fields whose
                        // type changed stay listed.
                        foreach (string col in deleteSavedFiledQuery)
                        {
                            savedCols.Remove(col);
                        }

                        GingerEx.UserReportColumn.SavedReportColumns(rep.ReportID, savedCols);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Comparisons are case-sensitive, so "Int" or "boolean" fall through to varchar(max), and
        /// any two types that both map to varchar(max) count as unchanged, so no column is dropped.
        /// </summary>
        private string GetDBType(string filedType)
        {
            string type = "varchar(max) NULL";
            if (filedType.Equals("int"))
            {
                type = "int NULL";
            }
            else if (filedType.Equals("date"))
            {
                type = "date NULL";
            }
            else if (filedType.Equals("Boolean"))
            {
                type = "Bit NULL DEFAULT(0)";
            }
            else
            {
                type = "varchar(max) NULL";
            }

            return type;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the window without saving anything.
            this.DialogResult = false;
        }

        private void btAddNewField_Click(object sender, RoutedEventArgs e)
        {
            // Passing null opens the dialog for a new field; the field is added to the working
            // list and is stored only when the user saves.
            var newField = new UpdateCustomField(null);
            bool? res = newField.ShowDialog();

            if (res == true)
            {
                plannerCustomSettings.plannerTemplate.CustomFields.Add(newField.CurrentField);
            }
        }

        private void btCopyFields_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected plan's Id, or null when none is selected; the dialog's result is
            // not used and the grid is not reloaded afterwards.
            var copyFieldsWin = new CopyCustomFields(cmbPlans.SelectedItem != null ? (cmbPlans.SelectedItem as Plan).PlanId : null);
            copyFieldsWin.ShowDialog();
        }
    }
}
