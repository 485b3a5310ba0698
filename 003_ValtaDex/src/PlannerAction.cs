/*
 * Runs the Planner action a user picks, against the rows the user selected. ExecuteAction is the
 * single entry point. It checks the license for the action's feature, makes sure a Graph sign-in
 * exists for the same organisation as the requested scope, and then switches on the action name.
 * Each branch gathers input through a modal dialog, asks for confirmation and hands the work to
 * ActionPerformer, PlannerActionUtil.RunAction or PlanTemplateUtil. The private helpers then write
 * what changed back into the report data through PlannerReporter or ExchangeData. Most branches
 * return true only after the user confirmed and the work was started, and a cancelled dialog
 * leaves the result false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Graph;

using PlannerAddIn;
using PlannerAddIn.Consent;
using PlannerAddIn.UI;

using PlannerLib;

using GingerEx;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerEx.ExchAudit;
using GingerEx.Database;
using GingerEx.Reports;

using GingerExLib.Reports.Planner;
using GingerExLib.GExManagement.Planner;

using ValtaDex.Planner;
using ValtaDex.Planner.UtilityUI;
using ValtaDex.UtilityUI;
using ActionPerformer = ValtaDex.UtilityUI.ActionPerformer;


namespace ValtaDex
{
    /// <summary>
    /// Holds only static methods and no fields. Each call opens its own modal windows with
    /// ShowDialog, so a call blocks until the user has closed every dialog it opened.
    /// </summary>
    public class PlannerAction
    {
        /// <summary>
        /// Rows in selectedObjects are string dictionaries read by key. For task rows, "Id" holds
        /// the plan id and "InternalId" the task id: Edit Task passes them as planId and taskId,
        /// and Update Bucket groups rows by "Id" to find their plan. A row missing the key a branch
        /// reads throws KeyNotFoundException. That exception reaches the caller through the catch
        /// block below.
        /// </summary>
        public static bool ExecuteAction(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects)
        {
            // Stays false on every early return, on any cancelled dialog and on a declined
            // confirmation. It is set to true only after work has actually been handed off.
            bool actionTaken = false;

            try
            {
                // Filled through ref by the license check. It is shown as-is in the "No License"
                // box when the check fails.
                string errorMessage = string.Empty;

                // The license is checked first, per organisation and feature, so an unlicensed
                // user never gets a sign-in prompt.
                bool isLicenseOK = LicenseUtil.CheckLicenseForThisFeature(scope.OrganizationName, actionSettings.Feature, ref errorMessage);
                if (isLicenseOK)
                {
                    if (!PlannerLib.Consent.GraphApi.IsSignedIn())
                    {
                        // Starts the interactive Planner login when no Graph session exists yet.
                        PlannerScope.LogintoPlanner();
                        // Checked a second time because the login can be cancelled or can fail
                        // without throwing. In that case the method stops here and returns false.
                        if (!PlannerLib.Consent.GraphApi.IsSignedIn())
                        {
                            System.Windows.Forms.MessageBox.Show("This Feature Requires sign-in", "Permessions", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            return actionTaken;
                        }
                    }

                    // Check that the requested scope and the current Consent Scope(/tenant) match
                    if (!scope.OrganizationName.Equals(PlannerLib.Consent.GraphApi.LoginInfo.OrganizationName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Organisation names that differ only in letter case count as a match.
                        // Reaching this box means the names really differ, and the method returns
                        // false before any Graph call is made for the action.
                        System.Windows.Forms.MessageBox.Show("You are currently logged in the Planner Scope by the name '" + scope.OrganizationName +
                            "' and requested it in '" + PlannerLib.Consent.GraphApi.LoginInfo.OrganizationName +
                            "'.\r\nPlease sign-in to the Planner by the same Scope you wish to perform this action and try again.\r\n", "Scope Mismatch",
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        return actionTaken;
                    }

                    // Matches ActionName exactly and with case sensitivity. A name that matches no
                    // case falls through the switch and leaves actionTaken false, with no message
                    // shown.
                    switch (actionSettings.ActionName)
                    {
                        case "Add Task":
                            // for Add task consider the selection as the target plan
                            string selectedPlanId = selectedObjects.Select(d => d["Id"]).FirstOrDefault();
                            // With an empty selection, FirstOrDefault gives null, which is
                            // AddTask's own default, so the dialog opens with no plan preset. When
                            // several rows are selected, only the first row's plan is used.
                            actionTaken = AddTask(scope, selectedPlanId);
                            break;

                        case "Add Plan":
                            // Ignores the selection entirely; the CreatePlan dialog decides which
                            // plan gets created.
                            actionTaken = AddPlan(scope, actionSettings);
                            break;

                        case "Edit Plan":
                            // With nothing selected, this branch just breaks: no message is shown
                            // and the result stays false.
                            if (selectedObjects.Count > 0)
                            {
                                // we will select the first instance for now
                                actionTaken = ShowEditPlan(scope, actionSettings, selectedObjects[0]["Id"]);
                            }
                            break;

                        case "Add Bucket":
                            if (selectedObjects.Count > 0)
                            {
                                // Passes every selected plan row, so the new bucket name is
                                // applied to each of those plans.
                                actionTaken = AddNewBucket(scope, actionSettings, selectedObjects);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Plan you wish to perform the required action on, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Manage Member":
                            // The selection check and its "Nothing Selected" message live inside
                            // ManagePlanMembers, not in this branch.
                            actionTaken = ManagePlanMembers(scope, actionSettings, selectedObjects);
                            break;

                        case "Import Task":
                            // The window is built from the scope alone. The Import Template and
                            // Export branches reuse the same window with a file path or template
                            // rows as extra arguments.
                            ImportTasks importWin = new ImportTasks(scope);
                            importWin.ShowDialog();
                            // The WPF DialogResult is a bool?; null or false means the user closed
                            // or cancelled the window.
                            if (importWin.DialogResult != null && (bool)importWin.DialogResult)
                            {
                                // The rows picked in the import window replace the caller's
                                // selection as the objects to process.
                                List<Dictionary<string, string>> selObjects = importWin.GetSelectedObj();
                                if (selObjects.Count > 0)
                                {
                                    // Uses the stored "Import-Tasks" settings rather than the
                                    // caller's "Import Task" settings. UpdateTask then runs
                                    // ActionPerformer with those settings and refreshes the
                                    // report.
                                    PlannerAction.UpdateTask(scope, ActionSettings.GetActionSetting("Import-Tasks"), selObjects, new List<object>());
                                    actionTaken = true;
                                }
                            }
                            break;

                        case "Open Task":
                            if (selectedObjects.Count > 0)
                            {
                                // The count in the prompt is the number of selected rows, for
                                // example "You have selected 4 tasks", so the user confirms before
                                // that many links are opened.
                                if (System.Windows.Forms.MessageBox.Show("You have selected " + selectedObjects.Count + " tasks to open these links, Do you wish to Continue?", "Confirm",
                                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // Goes straight to RunAction with no extra arguments and,
                                    // unlike UpdateTask, makes no report refresh afterwards.
                                    PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>());
                                    actionTaken = true;
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that their Links you wish to Open, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Edit Task":
                            if (selectedObjects.Count > 0)
                            {
                                // we will select the first instance for now
                                actionTaken = ShowEditTask(scope, actionSettings, selectedObjects[0]["Id"], selectedObjects[0]["InternalId"]);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task you wish to edit if from the list of tasks, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Add Label":
                        case "Remove Label":
                            // Both label actions share this branch. The label picker gives the
                            // labels, and the prompt switches between add and remove by exact
                            // match on "Add Label".
                            if (selectedObjects.Count > 0)
                            {
                                // The label list carries the plan's own label names only when
                                // every selected row belongs to one plan. Otherwise the picker
                                // shows the built-in default names.
                                SelectObject winSel = new SelectObject(GetPlanLabels(selectedObjects));
                                bool? resultSel = winSel.ShowDialog();
                                if (resultSel != null && (bool)resultSel)
                                {
                                    // The picked object travels as the single argument in args.
                                    // UpdateTask hands it on to ActionPerformer unchanged.
                                    List<object> selArgs = new List<object> { winSel.SelectedObject };
                                    string confirmMessage = "You are about to " + (actionSettings.ActionName.Equals("Add Label") ? "add" : "remove") + " the selected labels for " + selectedObjects.Count + " " +
                                        "tasks, Do you wish to Continue?";
                                    // In the trial version, a selection of more than two tasks is
                                    // cut to its first half using integer division. For example, 5
                                    // selected gives 5 / 2 = 2 tasks updated, and 3 selected gives
                                    // 1. Two or fewer selected tasks pass unchanged.
                                    if (LicenseUtil.IsTrialVersion(PlannerScope.GetCurrentScope(), true) && selectedObjects.Count > 2)
                                    {
                                        confirmMessage = "The trial version updates only " + (selectedObjects.Count / 2) + " of the " + selectedObjects.Count + " " +
                                            "selected tasks, Do you wish to Continue?";
                                        // Take keeps the first rows in selection order.
                                        // Reassigning the parameter leaves the caller's own list
                                        // untouched.
                                        selectedObjects = selectedObjects.Take(selectedObjects.Count / 2).ToList();
                                    }
                                    if (System.Windows.Forms.MessageBox.Show(confirmMessage, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // Label changes go through UpdateTask. It shows the
                                        // ActionPerformer window and writes the results back into
                                        // the report, which the RunAction branches below do not do
                                        // here.
                                        UpdateTask(scope, actionSettings, selectedObjects, selArgs);
                                        actionTaken = true;
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) you wish to update, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Update Bucket":
                            if (selectedObjects.Count > 0)
                            {
                                // validate that all selected items for the same plan
                                if (selectedObjects.Select(d => d["Id"]).ToList().Distinct().ToArray().Count() == 1)
                                {
                                    // The wait cursor covers only the Graph call. If GetBuckets
                                    // throws, the line that resets the cursor is skipped, and the
                                    // finally block at the end of the method restores it instead.
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                    // Reading the plan from the first row is enough, because the
                                    // distinct-count check above has just proved that every row
                                    // has the same "Id".
                                    List<PlannerBucket> buckets = PlannerLib.Consent.GraphApi.GetBuckets(selectedObjects[0]["Id"]);
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                                    // A null result and an empty list are handled alike, both
                                    // producing the "no Buckets" message.
                                    if (buckets != null && buckets.Count > 0)
                                    {
                                        SelectObject winBucket = new SelectObject(buckets);
                                        bool? resultBucket = winBucket.ShowDialog();
                                        if (resultBucket != null && (bool)resultBucket)
                                        {
                                            // The picker was filled with PlannerBucket objects, so
                                            // the cast recovers the bucket. If the picked object
                                            // were of another type, the cast would give null and
                                            // null would be passed on.
                                            PlannerBucket bucket = winBucket.SelectedObject as PlannerBucket;
                                            if (System.Windows.Forms.MessageBox.Show("You are about to update " + selectedObjects.Count + " " +
                                                "tasks, Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                // The chosen bucket is the single argument, and the
                                                // same bucket applies to every selected task.
                                                PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>() { bucket });
                                                actionTaken = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.Forms.MessageBox.Show("There are no Buckets in the selected Plan", "Nothing Found", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("The selected elements span more than one plan, and therefore you cannot update them to the same bucket.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that their Bucket you wish to update, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Update Percentile":
                            if (selectedObjects.Count > 0)
                            {
                                // Unlike the label and bucket pickers, this window is built from a
                                // mode string instead of a list of objects.
                                SelectObject winp = new SelectObject("Percentile");
                                bool? resultp = winp.ShowDialog();
                                if (resultp != null && (bool)resultp)
                                {
                                    // The picked item is read as a SelectionObject whose Id
                                    // carries the value to apply.
                                    SelectionObject percentile = winp.SelectedObject as SelectionObject;
                                    if (System.Windows.Forms.MessageBox.Show("You are about to update " + selectedObjects.Count + " " +
                                        "tasks, Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // Convert.ToInt32 parses the Id string. A null Id gives 0,
                                        // and non-numeric text throws FormatException, which
                                        // leaves through the catch below.
                                        PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>() { Convert.ToInt32(percentile.Id) });
                                        actionTaken = true;
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that their Progress Status you wish to update, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Update Member":
                            if (selectedObjects.Count > 0)
                            {
                                // validate that all selected items for the same plan
                                string[] selPlans = selectedObjects.Select(d => d["Id"]).ToList().Distinct().ToArray();
                                // Assigning users requires a single plan, because the user list is
                                // fetched from that one plan. Rows from two plans give two
                                // distinct ids, and the user gets the message below.
                                if (selPlans.Count() == 1)
                                {
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                    // Fetches the plan's users under a wait cursor. That cursor is
                                    // also restored by the finally block if the call throws.
                                    List<User> users = PlannerLib.Consent.GraphApi.GetProjectUsers(selPlans[0]);
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                                    if (users.Count() > 0)
                                    {
                                        // Each Graph User is wrapped in a UserWrapper for the
                                        // picker, so SelectedObject later holds a UserWrapper
                                        // rather than a User.
                                        SelectObject winMember = new SelectObject(users.Select(x => new UserWrapper(x)).ToList());
                                        bool? resultMember = winMember.ShowDialog();
                                        if (resultMember != null && (bool)resultMember)
                                        {
                                            if (System.Windows.Forms.MessageBox.Show("You are about to update " + selectedObjects.Count + " " +
                                                "tasks, Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                // The picked wrapper is passed as the single
                                                // argument to every selected task.
                                                PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>() { winMember.SelectedObject });
                                                actionTaken = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.Forms.MessageBox.Show("No Users were found in the selected plan.", "Nothing Found", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("The Selected items belong to multiple plans, and therefore you can not assign them Users from the same Plan!", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that you wish to assign a new user, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Update Due Date":
                            if (selectedObjects.Count > 0)
                            {
                                // Opens the picker in its due-date mode, which collects start and
                                // due dates instead of a list choice.
                                SelectObject winDue = new SelectObject("DueDateInfo");
                                bool? resultDue = winDue.ShowDialog();
                                if (resultDue != null && (bool)resultDue)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("You are about to update " + selectedObjects.Count + " " +
                                        "tasks, Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // Passes StartDueDateInfo, not SelectedObject, because in
                                        // this mode the dates entered are the result.
                                        PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>() { winDue.StartDueDateInfo });
                                        actionTaken = true;
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that their (Start)/Due Dates you wish to update, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Update Category":
                            if (selectedObjects.Count > 0)
                            {
                                // Uses the same 25-label list as Add Label and Remove Label. This
                                // branch calls RunAction directly, so the trial halving applied
                                // there does not happen here.
                                SelectObject win = new SelectObject(GetPlanLabels(selectedObjects));
                                bool? result = win.ShowDialog();
                                if (result != null && (bool)result)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("You are about to update " + selectedObjects.Count + " " +
                                        "tasks, Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        PlannerActionUtil.RunAction(scope, actionSettings, selectedObjects, new List<object>() { win.SelectedObject });
                                        actionTaken = true;
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) that their Categories you wish to update, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Create Template":
                            // The template dialog does its own work. This branch never sets
                            // actionTaken, so the method returns false for Create Template.
                            new CreateTemplateUI(scope, selectedObjects).ShowDialog();
                            break;

                        case "Import Template":
                            // The template importer yields task rows in TemplateTasks, and these
                            // rows feed the import window below.
                            ImportTemplateUI templateImporter= new ImportTemplateUI();
                            templateImporter.ShowDialog();
                            if (templateImporter.DialogResult!=null&& (bool)templateImporter.DialogResult)
                            {
                                List<Dictionary<string, string>> templateTasks = templateImporter.TemplateTasks;
                                if (templateTasks.Count>0)
                                {
                                    // A null second argument means no Excel path. The template
                                    // rows are given as the third argument instead, in contrast to
                                    // the Export branch, which passes a file path.
                                    ImportTasks win = new ImportTasks(scope,null,templateTasks);
                                    win.ShowDialog();
                                    if (win.DialogResult != null && (bool)win.DialogResult)
                                    {
                                        List<Dictionary<string, string>> selObjects = win.GetSelectedObj();
                                        if (selObjects.Count > 0)
                                        {
                                            // Template rows the user kept are pushed with the
                                            // stored "Import-Tasks" settings, the same as a plain
                                            // Import Task.
                                            PlannerAction.UpdateTask(scope, ActionSettings.GetActionSetting("Import-Tasks"), selObjects, new List<object>());
                                            actionTaken = true;
                                        }
                                    }
                                }
                            }
                            break;

                        case "Manage Templates":
                        case "Delete Template":
                            // "Manage Templates" is labelled as plan templates and deletes by
                            // "Id". "Delete Template" is labelled as task templates and deletes by
                            // "InternalId". The label is computed before the selection check
                            // because the empty-selection message uses it too.
                            string itemType = (actionSettings.ActionName.Equals("Manage Templates") ? "Plan Template(s)" : "Task Template(s)");
                            if (selectedObjects.Count > 0)
                            {
                                if (System.Windows.Forms.MessageBox.Show("You are about to Delete " + selectedObjects.Count + " " +
                                        itemType + ".\r\n" +
                                        "This Action cannot be undone.Do you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    if (actionSettings.ActionName.Equals("Manage Templates"))
                                    {
                                        // Distinct collapses rows that share a plan id, so each
                                        // template is passed for deletion only once.
                                        List<string> selObjId = selectedObjects.Select(d => d["Id"]).ToList().Distinct().ToList();
                                        PlanTemplateUtil.DeleteTemplates(scope, selObjId);
                                    }
                                    else
                                    {
                                        List<string> selObjId = selectedObjects.Select(d => d["InternalId"]).ToList().Distinct().ToList();
                                        // Task templates are keyed by "InternalId", deduplicated
                                        // the same way as plan ids above.
                                        PlanTemplateUtil.DeleteTemplateTaks(scope, selObjId);
                                    }
                                    actionTaken = true;
                                }
                            }
                            else
                            {
                                // Shown with an empty selection; it names the item type computed
                                // above.
                                System.Windows.Forms.MessageBox.Show("Select the " + itemType + " From the download list you wish to manage.", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;

                        case "Export Plan":
                        case "Export Task":
                            // The boolean is true only for "Export Task", so one window serves
                            // both export actions.
                            ValtaDex.Planner.UtilityUI.ExcelTemplateMgmnt winTemplate = new ValtaDex.Planner.UtilityUI.ExcelTemplateMgmnt(scope, (actionSettings.ActionName.Equals("Export Task")));
                            winTemplate.ShowDialog();
                            if (winTemplate.DialogResult!=null && (bool)winTemplate.DialogResult)
                            {
                                // An OK result with no template path does nothing, and the result
                                // stays false.
                                if (!string.IsNullOrEmpty(winTemplate.ExcelTemplatePath))
                                {
                                    try
                                    {
                                        // The import window reads the Excel template at that path,
                                        // and the user picks rows from it.
                                        ImportTasks win = new ImportTasks(scope, winTemplate.ExcelTemplatePath);
                                        win.ShowDialog();
                                        if (win.DialogResult != null && (bool)win.DialogResult)
                                        {
                                            List<Dictionary<string, string>> selObjects = win.GetSelectedObj();
                                            if (selObjects.Count > 0)
                                            {
                                                // Exported rows come back through the same
                                                // "Import-Tasks" path as Import Task.
                                                PlannerAction.UpdateTask(scope, ActionSettings.GetActionSetting("Import-Tasks"), selObjects, new List<object>());
                                                actionTaken = true;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // The finally block deletes the template file whether the
                                        // import succeeds, is cancelled or throws. The path must
                                        // therefore point to a file that can be thrown away. A
                                        // failed delete is swallowed so that it cannot replace the
                                        // import's own outcome.
                                        try
                                        {
                                            System.IO.File.Delete(winTemplate.ExcelTemplatePath);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            break;

                        case "Delete Task":
                            if (selectedObjects.Count > 0)
                            {
                                if (System.Windows.Forms.MessageBox.Show("You are about to Delete " + selectedObjects.Count + " " +
                                        "Task(s).\r\n" +
                                        "This Action cannot be reversed" + ".\r\nDo you wish to Continue?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // Deletes by task id ("InternalId"), with duplicates removed
                                    // so each task is passed once.
                                    List<string> selObjId = selectedObjects.Select(d => d["InternalId"]).ToList().Distinct().ToList();
                                    // Uses the same call as Manage Templates, keyed by task ids
                                    // and with the third argument set to true.
                                    PlanTemplateUtil.DeleteTemplates(scope, selObjId, true);
                                    actionTaken = true;
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select the Task(s) you wish to Delete", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            break;
                    }
                }
                else
                {
                    // Reached only when the license check fails. It shows the reason the check
                    // wrote into errorMessage.
                    System.Windows.Forms.MessageBox.Show(errorMessage, "No License", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex0)
            {
                // Exceptions from any branch go back to the caller, and the finally block still
                // runs first.
                throw ex0;
            }
            finally
            {
                // Restores the cursor that the Graph-calling branches set to waiting, in case one
                // of them threw before its own reset.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // Returns false for unknown actions, cancelled dialogs and declined confirmations, and
            // also for Create Template.
            return actionTaken;
        }
        /// <summary>
        /// UcTask reports through ResultData. With an OK result and more than two entries, index 2
        /// holds the resolved task to write into the report. With a non-OK result and exactly two
        /// entries, the task was deleted. Any other outcome leaves the report untouched and returns
        /// false.
        /// </summary>
        private static bool ShowEditTask(ScopeConfig scope, ActionSettings actionSettings, string planId, string taskId)
        {
            bool actionTaken = false;
            UcTask win = new UcTask();
            // The window must be initialised with the plan and task ids before it is shown,
            // because ShowDialog blocks until the user closes it.
            win.InitializeEditTask(planId, taskId);
            bool? winResult = win.ShowDialog();
            if (winResult != null && (bool)winResult)
            {
                // Fewer than three entries means there is no resolved task to store, so an OK
                // result alone does not count as an action.
                if (win.ResultData.Count > 2)
                {
                    actionTaken = true;
                    // The cast gives null if entry 2 is not a ResolvedTaskWrapper. That value is
                    // still passed to the report update.
                    ResolvedTaskWrapper resTaskWrapper = win.ResultData[2] as ResolvedTaskWrapper;
                    // The using block scopes the wait cursor to the report update only.
                    using (new PlannerLib.UI.UIUtil.WaitCursor())
                    {
                        PlannerReporter.UpdateSelectedTaskWrapper(scope, resTaskWrapper);
                    }
                }
            }
            else if (win.ResultData.Count == 2)
            {
                // The window deleted the task: its row goes, as with the Delete Task action.
                PlannerReporter.DeleteTaskRows(scope, new List<string> { taskId });
                // A deletion counts as an action, so the caller's flag is true even though the
                // dialog result was not OK.
                actionTaken = true;
            }

            return actionTaken;
        }
        /// <summary>
        /// Public, so other code can open the add-task window directly. A null targetPlanId leaves
        /// the plan choice to the window. The report is updated only when the window returns OK
        /// with a resolved task at index 2.
        /// </summary>
        public static bool AddTask(ScopeConfig scope, string targetPlanId = null)
        {
            bool actionTaken = false;

            // The window receives the plan id to preset, or null when nothing is preset.
            UcAddTask win = new UcAddTask(targetPlanId);
            bool? ResultWin = win.ShowDialog();
            if (ResultWin != null && (bool)ResultWin)
            {
                // Same ResultData layout as the edit path: fewer than three entries means there is
                // nothing to store.
                if (win.ResultData.Count > 2)
                {
                    actionTaken = true;
                    ResolvedTaskWrapper resTaskWrapper = win.ResultData[2] as ResolvedTaskWrapper;
                    using (new PlannerLib.UI.UIUtil.WaitCursor())
                    {
                        // Passes true as the third argument, which the edit paths leave out, so
                        // the report update can tell an added task from an edited one.
                        PlannerReporter.UpdateSelectedTaskWrapper(scope, resTaskWrapper, true);
                    }
                }
            }
            return actionTaken;
        }

        /// <summary>
        /// The 25 labels of the label pickers (Update Category, Add Label, Remove Label), with the
        /// names the tasks' plan gives them.
        /// </summary>
        private static List<TaskCategory> GetPlanLabels(List<Dictionary<string, string>> selectedObjects)
        {
            // validate that all selected items for the same plan
            string[] selPlans = selectedObjects.Select(d => d["Id"]).ToList().Distinct().ToArray();
            // Stays null unless exactly one plan is selected. A null value makes every label fall
            // back to its default name.
            PlannerPlanDetails2 planDetail = null;
            // An empty selection gives zero distinct plans, and rows from plans A and B give two.
            // In both cases planDetail stays null, and each entry's Name equals its Text.
            if (selPlans.Count() == 1)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // One Graph call fetches the plan's details. Its CategoryDescriptions hold the
                // custom names for category1 to category25.
                planDetail = PlannerLib.Consent.GraphApi.GetProjectDetails(selPlans[0]);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // Builds 25 entries, each with Id one less than the number in its Map; for example, Id
            // "12" pairs with Map "category13". Name takes the plan's description for that slot
            // when it is non-empty, and otherwise copies Text. Every entry starts with Status
            // false.
            return new List<TaskCategory>()
            {
                new TaskCategory() { Id="0", Map="category1", Text="Red category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category1) ? "Red category" : planDetail.CategoryDescriptions.Category1, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 221, 240))},
                new TaskCategory() { Id="1", Map="category2", Text="Purple category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category2) ? "Purple category" : planDetail.CategoryDescriptions.Category2, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233, 199, 205))},
                new TaskCategory() { Id="2", Map="category3", Text="Yellow category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category3) ? "Yellow category" : planDetail.CategoryDescriptions.Category3, Status = false, BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 237, 206))},
                new TaskCategory() { Id="3", Map="category4", Text="Green category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category4) ? "Green category" : planDetail.CategoryDescriptions.Category4, Status = false, BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(189, 218, 155))},
                new TaskCategory() { Id="4", Map="category5", Text="Blue category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category5) ? "Blue category" : planDetail.CategoryDescriptions.Category5, Status = false, BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(208, 231, 248))},
                new TaskCategory() { Id="5", Map="category6", Text="Magenta category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category6) ? "Magenta category" : planDetail.CategoryDescriptions.Category6, Status = false, BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(216, 204, 231))},
                new TaskCategory() { Id="6", Map="category7", Text="Beige category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category7) ? "Beige category" : planDetail.CategoryDescriptions.Category7, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 217, 204))},
                new TaskCategory() { Id="7", Map="category8", Text="Green category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category8) ? "Green category" : planDetail.CategoryDescriptions.Category8, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 242, 211))},
                new TaskCategory() { Id="8", Map="category9", Text="Teal category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category9) ? "Teal category" : planDetail.CategoryDescriptions.Category9, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(194, 231, 231))},
                new TaskCategory() { Id="9", Map="category10", Text="Gray category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category10) ? "Gray category" : planDetail.CategoryDescriptions.Category10, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 228, 227))},
                new TaskCategory() { Id="10", Map="category11", Text="Sky category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category11) ? "Sky category" : planDetail.CategoryDescriptions.Category11, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 238, 239))},
                new TaskCategory() { Id="11", Map="category12", Text="Brown category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category12) ? "Brown category" : planDetail.CategoryDescriptions.Category12, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 209, 203))},
                new TaskCategory() { Id="12", Map="category13", Text="Red category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category13) ? "Red category" : planDetail.CategoryDescriptions.Category13, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(197, 15, 31))},
                new TaskCategory() { Id="13", Map="category14", Text="Orange category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category14) ? "Orange category" : planDetail.CategoryDescriptions.Category14, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(218, 59, 1))},
                new TaskCategory() { Id="14", Map="category15", Text="Dark Orange category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category15) ? "Dark Orange category" : planDetail.CategoryDescriptions.Category15, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 140, 0))},
                new TaskCategory() { Id="15", Map="category16", Text="Gold category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category16) ? "Gold category" : planDetail.CategoryDescriptions.Category16, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 163, 0))},
                new TaskCategory() { Id="16", Map="category17", Text="Green category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category17) ? "Green category" : planDetail.CategoryDescriptions.Category17, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(19, 161, 14))},
                new TaskCategory() { Id="17", Map="category18", Text="Dark Green category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category18) ? "Dark Green category" : planDetail.CategoryDescriptions.Category18, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(11, 106, 11))},
                new TaskCategory() { Id="18", Map="category19", Text="Teal category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category19) ? "Teal category" : planDetail.CategoryDescriptions.Category19, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 183, 195))},
                new TaskCategory() { Id="19", Map="category20", Text="Light Blue category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category20) ? "Light Blue category" : planDetail.CategoryDescriptions.Category20, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 136, 200))},
                new TaskCategory() { Id="20", Map="category21", Text="Blue category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category21) ? "Blue category" : planDetail.CategoryDescriptions.Category21, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 57, 102))},
                new TaskCategory() { Id="21", Map="category22", Text="Purple category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category22) ? "Purple category" : planDetail.CategoryDescriptions.Category22, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(113, 96, 235))},
                new TaskCategory() { Id="22", Map="category23", Text="Magenta category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category23) ? "Magenta category" : planDetail.CategoryDescriptions.Category23, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 0, 77))},
                new TaskCategory() { Id="23", Map="category24", Text="Beige category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category24) ? "Beige category" : planDetail.CategoryDescriptions.Category24, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(122, 117, 11))},
                new TaskCategory() { Id="24", Map="category25", Text="Gray category", Name = planDetail == null || String.IsNullOrEmpty(planDetail.CategoryDescriptions.Category25) ? "Gray category" : planDetail.CategoryDescriptions.Category25, Status = false,  BgColor= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(57, 65, 70))}
            };
        }

        /// <summary>
        /// Public entry used by the label, import and add-plan paths. It shows the ActionPerformer
        /// window with the given settings, rows and arguments. Afterwards it stamps the
        /// organisation on the stored PlannerTask target. Finally, it refreshes the report from the
        /// performer's results when there are any.
        /// </summary>
        public static void UpdateTask(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects, List<object> args)
        {
            ActionPerformer winPerformer = new ActionPerformer(scope, actionSettings, selectedObjects, args);
            // Blocks until the performer window closes, so actionResults is read only after the
            // work has finished.
            winPerformer.ShowDialog();

            // Sets the scope's organisation name on the PlannerTask entry of the loaded target
            // settings. ShowEditPlan does the same for the Planner entry.
            DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.PlannerTask.ToString())).FirstOrDefault().OrganisationName = scope.OrganizationName;
            // When the performer produced no results, the report is left as it was.
            if (winPerformer.actionResults != null)
            {
                using (new PlannerLib.UI.UIUtil.WaitCursor())
                {
                    // Writes the performer's per-task results into the stored report under a
                    // scoped wait cursor.
                    PlannerReporter.UpdateSelectedTaskWs(scope, winPerformer.actionResults);
                }
            }
        }
        /// <summary>
        /// Works like ShowEditTask but returns the edited task itself from ResultData[1]. It
        /// returns null when the dialog is cancelled or yields fewer than three entries. It has no
        /// deletion case, so a task deleted in the window returns null and its row is not removed.
        /// </summary>
        public static PlannerTask2 EditCurrentTask(ScopeConfig scope, ActionSettings actionSettings, string planId, string taskId)
        {
            PlannerTask2 outputResult = null;

            UcTask win = new UcTask();
            win.InitializeEditTask(planId, taskId);
            bool? winResult = win.ShowDialog();
            if (winResult != null && (bool)winResult)
            {
                if (win.ResultData.Count > 2)
                {
                    // Entry 1 holds the task and entry 2 the resolved wrapper used for the report.
                    // The cast gives null if entry 1 has another type.
                    outputResult = win.ResultData[1] as PlannerTask2;
                    ResolvedTaskWrapper resTaskWrapper = win.ResultData[2] as ResolvedTaskWrapper;
                    using (new PlannerLib.UI.UIUtil.WaitCursor())
                    {
                        PlannerReporter.UpdateSelectedTaskWrapper(scope, resTaskWrapper);
                    }
                }
            }

            return outputResult;
        }
        private static bool AddPlan(ScopeConfig scope, ActionSettings actionSettings)
        {
            bool actionTaken = false;

            // The create-plan window is bound to the scope and reports its outcome through NewPlan
            // and TemplateTasks.
            CreatePlan win = new CreatePlan(scope);
            bool? winResult = win.ShowDialog();
            if (winResult != null && (bool)winResult)
            {
                // An OK result with no NewPlan counts as no action, so the template tasks are not
                // pushed either.
                if (win.NewPlan != null)
                {
                    // The result is set before the template tasks are pushed, so the method
                    // reports an action even if the user then closes the performer without
                    // results.
                    actionTaken = true;
                    // apply additional tasks to the plan
                    if (win.TemplateTasks.Count > 0)
                    {
                        // Template tasks are pushed with settings built here rather than the
                        // caller's "Add Plan" settings. This way the performer runs the task
                        // import ("Import-Tasks") for the new plan's tasks.
                        ActionSettings actionSettings2 = new ActionSettings()
                        {
                            ActionName = "Import-Tasks",
                            Feature = GingerEx.Utilities.Feature.Planner,
                            PSModule = PowershellModule.Planner
                        };
                        // The template task rows become the selected objects. No extra arguments
                        // are needed, because the rows carry their own data.
                        UpdateTask(scope, actionSettings2, win.TemplateTasks, new List<object>());
                    }
                }
            }

            return actionTaken;
        }
        /// <summary>
        /// Asks for a bucket name and runs the "AddNewBucket" action over every selected plan row.
        /// The result is true once a non-empty name is entered, and there is no report refresh
        /// afterwards.
        /// </summary>
        private static bool AddNewBucket(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects)
        {
            bool actionTaken = false;

            // A plain text prompt whose Result holds the typed name.
            TextInputHelper inputHelper = new TextInputHelper("New Bucket", "Add Bucket");
            bool? resultInput = inputHelper.ShowDialog();
            if (resultInput != null && (bool)resultInput)
            {
                // An empty or null name is ignored, and the method returns false even though the
                // dialog returned OK.
                if (!string.IsNullOrEmpty(inputHelper.Result))
                {
                    actionTaken = true;
                    // The bucket name is the single argument, applied to each selected plan row.
                    ActionPerformer winPerformer = new ActionPerformer(scope, ActionSettings.GetActionSetting("AddNewBucket"), selectedObjects, new List<object>() { inputHelper.Result });
                    winPerformer.ShowDialog();
                }
            }

            return actionTaken;
        }
        /// <summary>
        /// Opens the plan editor for one plan id. After an OK result, it reloads the Planner target
        /// data through ExchangeData so that the stored report picks up the change.
        /// </summary>
        private static bool ShowEditPlan(ScopeConfig scope, ActionSettings actionSettings, string planId)
        {
            bool actionTaken = false;
            ValtaDex.Planner.UtilityUI.EditPlan win = new ValtaDex.Planner.UtilityUI.EditPlan(planId);
            bool? winResult = win.ShowDialog();
            if (winResult != null && (bool)winResult)
            {
                actionTaken = true;
                // Looks up the Planner target, not PlannerTask, because plan-level data is
                // refreshed here.
                TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.Planner.ToString())).FirstOrDefault();
                // The organisation must be set on the target before the refresh, so that the
                // reload runs for the scope that was edited.
                targetDetail.OrganisationName = scope.OrganizationName;
                // The reload is passed to the Loader as a delegate rather than being run here, and
                // the Loader window runs it.
                Loader ldr = new Loader(() => ExchangeData.UpdateExchangeData(scope, targetDetail));
                // Blocks until the Loader window closes.
                ldr.ShowDialog();

            }
            return actionTaken;
        }
        /// <summary>
        /// Lets the user pick members to add or remove and applies them to every selected plan with
        /// the "AddOrRemovePlanMember" settings. An empty selection shows a message and returns
        /// false.
        /// </summary>
        private static bool ManagePlanMembers(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects)
        {
            bool actionTaken = false;

            if (selectedObjects.Count > 0)
            {
                // In a new expression this name refers to the window class, not to the enclosing
                // method of the same name.
                ManagePlanMembers win = new ManagePlanMembers();
                bool? winResult = win.ShowDialog();
                if (winResult != null && (bool)winResult)
                {
                    actionTaken = true;
                    // The window's SelectedObjects become the arguments list, so every selected
                    // plan receives the same member changes.
                    ActionPerformer winPerformer = new ActionPerformer(scope, ActionSettings.GetActionSetting("AddOrRemovePlanMember"), selectedObjects, win.SelectedObjects);
                    winPerformer.ShowDialog();
                }
            }
            else
            {
                // Shown when nothing is selected; no window opens, and the method returns false.
                System.Windows.Forms.MessageBox.Show("Select the Plan you wish to perform the required action on, then select the required action again.\r\n", "Nothing Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            return actionTaken;
        }
    }
}
