/*
 * Runs the report grid's user commands: context-menu and double-click actions on selected rows,
 * importing a CSV to reselect rows, and printing, sending or exporting the visible report. The
 * action handlers turn grid rows into lists of string dictionaries, let the user confirm or edit
 * that list, collect the action's inputs through ActionSettingsUtil, and run it in an
 * ActionPerformer dialog, or pass it to PlannerAction for ETW actions. After an action has run,
 * RefreshReport reloads the affected data behind a Loader dialog and regenerates the report with
 * KeepView set. The print, send and export paths each halve the rows for trial licences.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using ValtaDex.UtilityUI;
using GingerEx.UtilityUI.ActionUI;
using GingerEx;
using GingerEx.Utilities;
using System.Linq;
using Telerik.Windows.Controls;
using DataTable = System.Data.DataTable;
using GingerEx.Reports;
using Telerik.Windows.Controls.GridView;
using ElreVan.Reports;
using GingerEx.ExchAudit;
using ValtaDex.UtilityUI.ActionUI;
using GingerEx.Database;
using GingerEx.Settings;
using System.Management.Automation.Runspaces;
using PlannerAddIn.UI;
using Microsoft.Win32;
using ClosedXML.Excel;
using ElreVan.Utilities;
using Application = System.Windows.Application;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Newtonsoft.Json;
using ActionPerformer = ValtaDex.UtilityUI.ActionPerformer;
using Telerik.Windows.Controls.RibbonView;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : System.Windows.Controls.UserControl
    {
        private void tsmiEditAction_Click(object sender, System.EventArgs e)
        {

            // The menu item's Tag must be a List<object> whose first element is the
            // ActionSettings. Any other Tag makes the cast throw here, outside DoThisAction's
            // exception handling. The bool that DoThisAction returns is not used.
            ActionSettings actionSettings = (ActionSettings)((List<object>)((MenuItem)sender).Tag)[0];

                DoThisAction(actionSettings);
        }

        /// <summary>
        /// WPF Report View Double Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click with a configured double-click action does anything.
            // Other buttons, and grids without such an action, fall through silently.
            if (doubleClickAction != null && e.ChangedButton == MouseButton.Left)
            {
                var parent = e.OriginalSource as FrameworkElement;
                if (parent != null)
                {
                    // Telerik's ParentOfType walks up the visual tree from the clicked element.
                    // Clicks on headers or empty grid space find no GridViewRow, so they are
                    // ignored.
                    var dataRow = parent.ParentOfType<GridViewRow>();

                    if ((dataRow != null) && (dataRow.Item != null))
                    {
                        List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
                        try
                        {
                            // The clicked row is converted to the key/value dictionary the action
                            // expects. A row that is not a DataRowView is passed on as null.
                            Dictionary<string, string> selectedObject = GetSelectedObject((dataRow.Item as DataRowView), doubleClickAction);
                            SelectedObjects.Add(selectedObject);
                            // ETW actions run through PlannerAction with a one-item list. Every
                            // other feature goes through the edit flow for that single row.
                            if(doubleClickAction.Feature == Feature.ETW)
                            {
                                if (PlannerAction.ExecuteAction(Scope, doubleClickAction, SelectedObjects))
                                {
                                    //refresh report 
                                    var options = new ReportStartOptions
                                    {
                                        KeepView = true
                                    };
                                    // The report is regenerated only when PlannerAction reports
                                    // success. KeepView asks the regeneration to keep the current
                                    // view.
                                    StartReportGeneration(options);
                                }
                            }
                            else //just do the Edit
                                DoThisEditAction(doubleClickAction, (dataRow.Item as DataRowView));
                        }
                        catch (Exception ex)
                        {
                            ElreVan.Utilities.Tracer.LogException(ex);
                            // Exceptions are logged and shown in a message box, so a failed action
                            // never escapes the event handler.
                            MessageBox.Show(ex.Message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Do This Action
        /// </summary>
        /// <param name="actionSettings"></param>
        /// <returns> bool </returns>
        private bool DoThisAction(ActionSettings actionSettings)
        {
            // Nothing sets result to true, so the method returns false on every path shown,
            // whether the action ran or not.
            bool result = false;
            try
            {

                List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
                List<object> requiredInputs = new List<object>();
                if (actionSettings.Feature == Feature.ETW)
                {
                    // ETW path: the grid selection is gathered first. A non-bulk action with more
                    // than one selected row is refused outright, before PlannerAction runs.
                    SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);
                    if (!actionSettings.IsBulkAction && SelectedObjects.Count > 1)
                    {
                        SelectedObjects = new List<Dictionary<string, string>>() { SelectedObjects[0] };
                        MessageBox.Show("Unable to proceed, This Action support only single object", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;

                    }
                    // The report is refreshed only when PlannerAction returns true. The method
                    // then returns without entering the non-ETW branches.
                    if (PlannerAction.ExecuteAction(Scope, actionSettings, SelectedObjects))
                    {
                        //refresh report 
                        var options = new ReportStartOptions
                        {
                            KeepView = true
                        };
                        StartReportGeneration(options);
                    }

                    return result;
                }
                else
                {
                    // Actions that need no row input normally start from an empty object list.
                    // Only "Search For Redundancy" (case-insensitive match) reads the grid
                    // selection here.
                    if (!actionSettings.IsInputRequired)
                    {
                        if (actionSettings.ActionName.Equals("Search For Redundancy", StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);
                        }

                        // GetRequiredObjectSettings returns a list whose first element is the
                        // object list to act on. The later elements are the collected inputs. An
                        // empty list means there is nothing to run, so the method stops.
                        requiredInputs = ActionSettingsUtil.GetRequiredObjectSettings(Scope, actionSettings, SelectedObjects, null);

                        if (requiredInputs.Count == 0)
                            return result;

                        // The object list comes back from the settings utility and is stored both
                        // locally and in the SelectedObjects field. The field holds the list that
                        // later steps read.
                        this.SelectedObjects = SelectedObjects = (List<Dictionary<string, string>>)requiredInputs[0];

                        // The cursor changes only for the time the modal performer dialog is open.
                        // ShowDialog blocks until the user closes it.
                        this.Cursor = Cursors.IBeam;
                        ActionPerformer automationSettings = new ActionPerformer(Scope, actionSettings, SelectedObjects, requiredInputs);
                        automationSettings.ShowDialog();
                        this.Cursor = Cursors.Arrow;

                        RefreshReport(actionSettings);
                    }
                    else
                    {
                        // Row-based actions need a loaded report and loaded report data. Either
                        // being missing ends the action with an explanatory message.
                        if (CurrentReport == null)
                        {
                            MessageBox.Show("Report data is not available. Please reload the exchange data.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                        if (reportData != null && reportData.Data != null)
                        {
                            SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);

                            if (SelectedObjects.Count > 0)
                            {
                                // A first selected object with no keys means the grid columns
                                // produced no names, so the action is refused.
                                if (SelectedObjects[0].Keys.Count > 0)
                                {
                                    // Unlike the ETW path, a non-bulk action with several selected
                                    // rows continues here. It keeps only the first row, and the
                                    // message box just tells the user so.
                                    if (!actionSettings.IsBulkAction && SelectedObjects.Count > 1)
                                    {
                                        SelectedObjects = new List<Dictionary<string, string>>() { SelectedObjects[0] };
                                        MessageBox.Show("Unable to proceed, This Action support only single object", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    // "Get Rule Summary" (exact, case-sensitive match) skips
                                    // confirmation, input collection and the performer dialog. It
                                    // goes straight to the refresh, which reloads exchange data
                                    // for that action.
                                    if (!actionSettings.ActionName.Equals("Get Rule Summary"))
                                    {

                                        if (!actionSettings.IsCustomAction)
                                        {
                                            // Custom actions skip this confirmation. Others show
                                            // ConfirmMsg, or a default built from the action name,
                                            // for example "Please confirm to proceed to Disable
                                            // for below object(s)." when the action is named
                                            // Disable.
                                            string confirmMessage = string.IsNullOrEmpty(actionSettings.ConfirmMsg) ? "Please confirm to proceed to " + actionSettings.ActionName + " for below object(s)." : actionSettings.ConfirmMsg;
                                            MessageListModal ms = new MessageListModal(SelectedObjects, confirmMessage);
                                            bool? results = ms.ShowDialog();

                                            if (results == true)
                                            {
                                                // The confirmation modal can return a changed list,
                                                // so the user can drop objects before the action
                                                // runs. Cancelling returns false without running
                                                // anything.
                                                SelectedObjects = ms.GetUpdatedObj();
                                            }
                                            else
                                            {
                                                //abort
                                                return false;
                                            }
                                        }
                                        // This catches the case where the user removed every
                                        // object in the confirmation dialog.
                                        if (SelectedObjects.Count == 0)
                                        {
                                            MessageBox.Show("Any item has not been selected to perform this action", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                            return false;
                                        }
                                        List<object> actionInputContext = new List<object>();


                                        // An empty context list is passed in, unlike the no-input
                                        // path, which passes null.
                                        requiredInputs = ActionSettingsUtil.GetRequiredObjectSettings(Scope, actionSettings, SelectedObjects, actionInputContext);
                                        //for These action need dto to set object list preview should not be shown
                                        if (actionSettings.ActionName.Equals("Formate Profile") || actionSettings.ActionName.Equals("Recognize Users") || actionSettings.ActionName.Equals("Update Approval Rules") || actionSettings.ActionName.Equals("Assign Audit Permission"))
                                        {
                                            if (requiredInputs.Count > 0)
                                            {
                                                SelectedObjects = (List<Dictionary<string, string>>)requiredInputs[0];
                                            }

                                        }
                                        if (requiredInputs.Count == 0)
                                        {
                                            return false;
                                        }

                                        this.Cursor = Cursors.IBeam;
                                        ActionPerformer actionPerformer = new ActionPerformer(Scope, actionSettings, SelectedObjects, requiredInputs);
                                        actionPerformer.ShowDialog();

                                        // After a "Co-Manage" run, objects derived from the
                                        // collected inputs are appended. The refresh and the
                                        // stored selection then include them.
                                        if (actionSettings.ActionName == "Co-Manage")
                                            SelectedObjects.AddRange(ActionSettingsUtil.UpdateNewUPNObjects(SelectedObjects, requiredInputs));

                                        this.Cursor = Cursors.Arrow;
                                    }

                                    //need this 
                                    this.SelectedObjects = SelectedObjects;

                                    //Refresh report again
                                    RefreshReport(actionSettings);
                                }
                                else
                                {
                                    MessageBox.Show("Column name should not be blank.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Any item has not been selected to perform this action", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Unable to proceed, Object data not available", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
            }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                // Any exception in the flow, including casts of the settings utility's results, is
                // logged and shown. The method then returns false.
                MessageBox.Show(ex.Message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return result;
        }

        /// <summary>
        /// Do This Action
        /// </summary>
        /// <param name="actionSettings"></param>
        /// <returns> bool </returns>
        private bool DoThisEditAction(ActionSettings actionSettings, DataRowView currentRow)
        {
            // The edit flow acts on exactly one row, the one that was double-clicked. As in
            // DoThisAction, result is never set to true.
            bool result = false;
            try
            {

                List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
                Dictionary<string, string> selectedObject = GetSelectedObject(currentRow, actionSettings);

                //if it's a custom form, we forbid create from icon
                if (actionSettings.IsCustomAction && selectedObject.Keys.Count == 0)
                {
                    MessageBox.Show("Column name should not be blank.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return result;
                }

                SelectedObjects.Add(selectedObject);

                if (!actionSettings.ActionName.Equals("Get Rule Summary") && SelectedObjects.Count > 0)
                {
                    // Confirmation appears only when the action defines ConfirmMsg. There is no
                    // default prompt here, and custom actions are not exempt.
                    if (!String.IsNullOrEmpty(actionSettings.ConfirmMsg))
                    {
                       
                            MessageListModal ms = new MessageListModal(SelectedObjects, actionSettings.ConfirmMsg);
                            bool? results = ms.ShowDialog();

                            if (results == true)
                            {
                                SelectedObjects = ms.GetUpdatedObj();
                            }
                            else
                            {
                                //abort
                                return false;
                            }
                    }

                   
                    // Inputs come from GetEditObjectSettings, which takes the single original row
                    // dictionary. Changes made in the confirmation modal are not used here.
                    List<object> RequiredInputs = ActionSettingsUtil.GetEditObjectSettings(Scope, actionSettings, selectedObject);

                    //for This action need dto to set object list preview should not be shown
                    if (actionSettings.ActionName.Equals("Formate Profile") && RequiredInputs.Count > 0)
                    {
                        SelectedObjects = (List<Dictionary<string, string>>)RequiredInputs[0];
                    }
                    // No inputs means the edit cannot proceed. The method returns before the
                    // performer runs and before any refresh.
                    if (RequiredInputs.Count == 0)
                    {
                        return result;
                    }

                    ActionPerformer automationSettings = new ActionPerformer(Scope, actionSettings, SelectedObjects, RequiredInputs);
                    automationSettings.ShowDialog();
                    // As in the bulk path, "Co-Manage" appends objects derived from the inputs
                    // after the dialog closes.
                    if (actionSettings.ActionName == "Co-Manage")
                        SelectedObjects.AddRange(ActionSettingsUtil.UpdateNewUPNObjects(SelectedObjects, RequiredInputs));
                }

                //need this 
                this.SelectedObjects = SelectedObjects;

                //Refresh report again
                RefreshReport(actionSettings);
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(ex.Message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return result;
        }

        private void RefreshReport(ActionSettings actionSettings)
        {
            // The data reload runs inside a Loader shown as a dialog. The report is regenerated
            // with KeepView set only after that dialog returns.
            Loader loader = new Loader(() =>
            {
                // The selection argument is passed as null, so the reload does not receive the
                // SelectedObjects field.
                RefreshData(Scope, actionSettings, CurrentReport, null); 
            });
            loader.ShowDialog();

            var options = new ReportStartOptions
            {
                KeepView = true
            };
            StartReportGeneration(options);
        }

        private void RefreshData(ScopeConfig scope, ActionSettings actionSettings, GingerExReport report, List<Dictionary<string, string>> selectedObjects)
        {
            // "Get Rule Summary" reloads exchange data for the whole report. Every other action
            // reloads only the targets it lists in UpdateTargets.
            if (actionSettings.ActionName.Equals("Get Rule Summary"))
            {
                ReportGenerator.ReloadExchangeData(scope, report, selectedObjects);
            }
            else if (actionSettings.UpdateTargets.Count > 0)//if only refresh is required for source object
            {
                // The calling thread blocks for four seconds before any target is reloaded.
                // Actions with an empty UpdateTargets list skip both the wait and the reload.
                Thread.Sleep(4000);
                foreach (string target in actionSettings.UpdateTargets)
                {
                    // Settings are loaded again for each target, and the first TargetDetail whose
                    // name matches exactly is used. Each one is stamped with the scope's
                    // organisation name before ExchangeData updates it.
                    TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(td => td.Name == target).FirstOrDefault();
                    targetDetail.OrganisationName = scope.OrganizationName;
                    ExchangeData.UpdateSelectedObjects(scope, targetDetail, selectedObjects);
                }
            }
        }


        /// <summary>
        /// Import CSV
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            List<Dictionary<string, string>> UserObjects = new List<Dictionary<string, string>>();
            List<string> skippedColumns = new List<string>();
            // Importing needs report data already loaded, because the CSV is used only to reselect
            // existing grid rows.
            if (reportData != null && reportData.Data != null)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "CSV files (*.csv)|*.csv";
                openFileDialog.Title = "Import CSV file";

                if (openFileDialog.ShowDialog() == true)
                {
                    // skippedColumns is filled by the extractor through ref but is not used
                    // afterwards.
                    UserObjects = FileExtractor.GetDataFromCsv(openFileDialog.FileName, ref skippedColumns);
                    // Only the first parsed row is checked for a "UPN" column. A file without one,
                    // or with no data rows, gets the format hint instead.
                    if (UserObjects.Count > 0 && UserObjects[0].ContainsKey("UPN"))
                    {
                        GridViewUpdate(UserObjects);
                    }
                    else
                    {
                        MessageBox.Show("Please try with a valid CSV file, which has been exported as report from this app." +
                            "\r\n file should have atleast three columns with headers 'UPN' or 'Name', 'Action' and 'Validation Message'", "Ginger", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                MessageBox.Show("There is no data available to perform this action.", "Hint", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void GridViewUpdate(List<Dictionary<string, string>> UserObjects)
        {
            // The current selection is cleared first, so after the import exactly the matched rows
            // are selected.
            dgvReports.UnselectAll();
            List<DataRowView> gridData = dgvReports.Items.Cast<DataRowView>().ToList();

            List<string> skippedActions = new List<string>();
            foreach (Dictionary<string, string> obj in UserObjects)
            {
                // Grid rows are matched by UPN, ignoring case, and the first match is used. CSV
                // rows without a matching grid row are collected by UPN.
                DataRowView dataRow = gridData.Where(p => p["UPN"].ToString().Equals(obj["UPN"], StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (!(dataRow is null))
                {
                    dgvReports.SelectedItems.Add(dataRow);
                }
                else
                {
                    skippedActions.Add(obj["UPN"]);
                }
            }
            // Focus moves to the grid so the new selection is visible and ready for the next
            // action.
            dgvReports.Focus();

            // When no CSV row matched, one message is shown. When only some were skipped, their
            // UPNs are listed. For example, 5 rows with 2 unmatched selects 3 rows and lists 2.
            if (UserObjects.Count == skippedActions.Count)
            {
                MessageBox.Show("Unable to perform this action, object(s) are not available.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (skippedActions.Count > 0)
            {
                MessageListModal messageListDialog = new MessageListModal(skippedActions);
                messageListDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Print Report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing uses the grid's current items and column names. An empty grid shows a
            // message instead.
            if (dgvReports.Items.Count > 0)
            {
                Collection<string> colNameToHeaderText = GetColumnNames(dgvReports);
                // Each row's string values are turned into object values, because ReportUtil takes
                // dictionaries of objects.
                List<Dictionary<string, object>> dataSource = (from x in GetStringCollectionData(dgvReports, true, "Yes")
                                                               select x.ToDictionary(pair => pair.Key, pair => (object)pair.Value)).ToList();

                String headerText = "Report Date & Time: " + DateTime.Now.ToString() + "\n";                
                // Trial licences print only the first half of the rows, rounded down, and only
                // when there are more than 2. For example, 7 rows print 3 with the note "Preview
                // of 3 items out of 7 items".
                if (LicenseUtil.IsTrialVersion(Scope, true))
                {
                    if (dataSource.Count > 2)
                    {
                        headerText += "*Trial Version - Preview of " +  dataSource.Count / 2 + " items out of " + dataSource.Count + " items\n";
                        dataSource = dataSource.Take(dataSource.Count / 2).ToList();
                    }
                }
               
                // The trimmed rows are converted to a stream with the grid's column headers and
                // shown under the current report's name. The row count passed is the trimmed
                // count.
                Stream reportData = ReportUtil.GetDataAsStream(dataSource, colNameToHeaderText.ToArray());
                ReportUtil.ShowReport(reportData, CurrentReport.ReportName, headerText, dataSource.Count);
            }
            else
            {
                MessageBox.Show("There is no data available to perform this action.", "Print Report", MessageBoxButton.OK);
            }
        }

        private void btnSendReport_Click(object sender, RoutedEventArgs e)
        {
            if (dgvReports.Items.Count > 0)
            {
                // The send dialog collects the recipients and the output format. Only a confirmed
                // dialog (true) goes on to build and send the data.
                SendReportModal sendReportModal = new SendReportModal(CurrentReport.ReportName);

                bool? result = sendReportModal.ShowDialog();
                if (result == true)
                {
                    SendReportDetails sendReportDetails = sendReportModal.sendReportDetails;
                    sendReportDetails.ColumnNames = GetColumnNames(dgvReports);
                    string reportOutputFormat = sendReportDetails.ReportFileType.ToString().ToLower();
                    // Hierarchy is used only for attachments that are not Excel formats. For
                    // example, an HTML attachment gives true, while an xlsx attachment or an
                    // inline report gives false.
                    bool IsReportWithHierarchy = sendReportDetails.IsSendReportAsAttachement ? ((reportOutputFormat.Contains("xlsx") || reportOutputFormat.Contains("xls")) ? false : true) : false;
                    // Any format containing "xls", which includes "xlsx", maps to "xls". "html"
                    // maps to "html". Any other format passes null to GetReportData.
                    string formString = reportOutputFormat.Contains("xlsx") || reportOutputFormat.Contains("xls") ? "xls" : (reportOutputFormat.Contains("html") ? "html" : null);
                    DataTable reportData = GetReportData(dgvReports, IsReportWithHierarchy, formString);
                    sendReportDetails.ReportDescription = "Report Date & Time: " + DateTime.Now.ToString() + "\n";                    
                    // The trial limit works as in printing: more than 2 rows are cut to the first
                    // half, rounded down, and the note is appended to the report description.
                    if (LicenseUtil.IsTrialVersion(Scope, true))
                    {
                        if (reportData.Rows.Count > 2)
                        {
                            sendReportDetails.ReportDescription += "*Trial Version - Preview of " + reportData.Rows.Count / 2 + " items out of " + reportData.Rows.Count + " items\n";
                            reportData = (reportData.Rows.Cast<DataRow>().Take(reportData.Rows.Count / 2)).CopyToDataTable();
                        }
                    }

                    // Sending is handed to a separate window shown non-modally, so the viewer
                    // stays usable while the report is sent.
                    SendReportBgw sendReportBgw = new SendReportBgw(reportData, sendReportDetails);
                    sendReportBgw.Show();
                }
            }
            else
            {
                MessageBox.Show("There is no data available to perform this action.", "Print Report", MessageBoxButton.OK);
            }
        }
        private void BtETWpf_Click(object sender, RoutedEventArgs e)
        {
            // Export needs a bound ItemsSource and at least one item. Otherwise the user gets a
            // message.
            if (dgvReports.ItemsSource != null && dgvReports.Items.Count > 0)
            {
                DataTable wpfDataTable = GetReportDataAsDataTable(dgvReports);
                // For trial licences the halving note is shown in a message box before the save
                // dialog, not written into the exported file.
                if (LicenseUtil.IsTrialVersion(Scope, true))
                {
                    if (wpfDataTable.Rows.Count > 2)
                    {
                        String errorText = "*Trial Version - Preview of " + wpfDataTable.Rows.Count / 2 + " items out of " + wpfDataTable.Rows.Count + " items\n";
                        wpfDataTable = (wpfDataTable.Rows.Cast<DataRow>().Take(wpfDataTable.Rows.Count / 2)).CopyToDataTable();
                        MessageBox.Show(errorText, "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                var sfd = new SaveFileDialog();
                // The filter offers only .xlsx: the export form writes a workbook, and its workbook
                // library refuses .xls and .csv.
                sfd.Filter = "Excel (*.xlsx)|*.xlsx";
                sfd.DefaultExt = "xlsx";
                // The suggested file name is the report name. The dialog adds the .xlsx extension.
                sfd.FileName = CurrentReport.ReportName;

                if (sfd.ShowDialog() == true)
                {
                    // ExportForm receives the chosen path and the possibly trimmed table, and is
                    // shown without blocking the viewer.
                    ExportForm exportForm = new ExportForm(sfd.FileName, wpfDataTable, null);
                    exportForm.Show();
                }
            }
            else
            {
                MessageBox.Show("There is no data available to perform this action.", "Print Report", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
