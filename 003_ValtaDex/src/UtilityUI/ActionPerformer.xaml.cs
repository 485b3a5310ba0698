/*
 * Runs one configured action on a background worker and shows its result rows in a searchable,
 * exportable grid. The constructor stores the inputs and lets CheckLicense trim them on a trial
 * license; the window's load handler then starts the worker, which picks a manager by PowerShell
 * module and action name. Managers that take a callback push partial results through the
 * SetActionResult overloads, which marshal onto the UI thread and rebuild the grid. Completion or
 * Cancel calls StopProcessandUpdateResults, after which the same button closes the window. The
 * search box filters a DataView, and export copies that filtered view without collapsed columns.
 */
using Ginger;
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using GingerEx.GExManagement;
using GingerEx;
using GingerExLib.GExManagement.GraphApi;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for ActionPerformer.xaml
    /// </summary>
    public partial class ActionPerformer : MetroWindow
    {
        /// <summary>
        /// Action name, feature and PowerShell module; these choose both the trial limits and the
        /// manager the worker calls.
        /// </summary>
        ActionSettings actionSettings;
        GingerEx.Settings.ScopeConfig scope;
        /// <summary>
        /// Assigned to a SetActionResult overload just before a SharePoint or Graph API run, so
        /// that manager can report results as they arrive.
        /// </summary>
        public GingerEx.Utilities.ActionUpdateDelegate callback { get; set; }
        /// <summary>
        /// Same role for Planner runs; this delegate type binds the ActionResultInfo overload of
        /// SetActionResult.
        /// </summary>
        public PlannerAddIn.BE.ActionUpdateDelegate _plannercallback { get; set; }
        /// <summary>
        /// Input rows for the action; CheckLicense may replace this with a shorter list before the
        /// worker reads it.
        /// </summary>
        private List<Dictionary<string, string>> objects;
        /// <summary>
        /// Positional list whose slots 0 and 1 hold action-specific dictionaries or lists;
        /// CheckLicense writes trimmed values back into these slots, changing the caller's list
        /// too.
        /// </summary>
        List<object> targetObjects;
        /// <summary>
        /// Final result of the run, set by DoWork (or the one-row error result) and read by
        /// StopProcessandUpdateResults.
        /// </summary>
        public List<Dictionary<string, object>> actionResults;
        int noOFGridColumns;
        /// <summary>
        /// Base view for the search box; it is rebuilt from a fresh DataTable each time results
        /// change, so a new snapshot drops any earlier filter.
        /// </summary>
        DataView dgvReportData = null;
        /// <summary>
        /// Static, so every window shares one generator for Shuffle.
        /// </summary>
        static Random rng = new Random();
        BackgroundWorker backgroundWorker1 = new BackgroundWorker();


        /// <summary>
        /// The fields must all be set before CheckLicense runs, because it reads scope,
        /// actionSettings, objects and targetObjects and may replace objects or entries of
        /// targetObjects before the worker starts.
        /// </summary>
        public ActionPerformer(GingerEx.Settings.ScopeConfig serverDetail, ActionSettings actionSettings, List<Dictionary<string, string>> actionObjects, List<object> targetObjects)
        {
            Tracer.LogEntrace();
            InitializeComponent();
            dgvReports.Width = this.ActualWidth;
            scope = serverDetail;
            this.actionSettings = actionSettings;
            objects = actionObjects;
            this.targetObjects = targetObjects;
            
            lbMessage.Text = "Performing '" + actionSettings.ActionName + "' Action.Please Wait.";
            CheckLicense();
            
            Tracer.LogExit();
        }

        private void CheckLicense()
        {
            // Only trial licenses are limited; otherwise every input passes through untouched and
            // no message appears.
            if (LicenseUtil.IsTrialVersion(scope,true))
            {
                // Object-count limit for the permission, export and schedule cases.
                int noOfObjectstoshow = 2;
                // Record-count limit for service refresh and the non-SharePoint default case.
                int noOfRecordsToShow = 5;
                string message = string.Empty;
                switch (actionSettings.ActionName)
                {
                    case "Recover Incomplete Parent Runset":
                    case "Recover Incomplete Child Runset":
                        bool falg = false;
                        Dictionary<string, List<Dictionary<string, string>>> AllboundaryList = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
                        // Slot 1 must hold a dictionary keyed by boundary with a list of records
                        // per key; each key with more than one record keeps a random half, for
                        // example 5 records become 2.
                        foreach (KeyValuePair<string, List<Dictionary<string, string>>> Onerecord in (Dictionary<string, List<Dictionary<string, string>>>)targetObjects[1])
                        {
                            if (Onerecord.Value.Count > 1)
                            {
                                int num = Onerecord.Value.Count > 1 ? Onerecord.Value.Count / 2 : Onerecord.Value.Count;
                                AllboundaryList[Onerecord.Key] = Shuffle(Onerecord.Value).Take(num).ToList();
                                falg = true;
                            }
                            else
                            {
                                AllboundaryList[Onerecord.Key] = Onerecord.Value;
                            }                            
                        }
                        // When no key had more than one record, the halving moves to the keys
                        // instead: with 5 keys only the first 2 are kept, with 1 key it is kept
                        // whole.
                        if (!falg && AllboundaryList.Keys.Count>1)
                        {
                            int number = AllboundaryList.Keys.Count / 2;
                            targetObjects[1] = AllboundaryList.Take(number).ToDictionary(pair => pair.Key, pair => pair.Value);
                        }
                        else
                        {
                            targetObjects[1] = AllboundaryList;
                        }                        
                        message += "Trial version allows only 50% of Actions! Use Ginger-EX for Full popup";
                        break;
                    case "Export Report Automation":
                    case "Recover Outdated Schedules":
                    case "Recover Incomplete Schedules":
                        bool flag = false;
                        int count = 0;
                        // The permission dictionary may sit in slot 0 or slot 1; whichever slot
                        // held it is the one overwritten below.
                        Dictionary<string, List<PermissionSettings>> TargetObject = ((targetObjects[0] is Dictionary<string, List<PermissionSettings>>) ? (Dictionary<string, List<PermissionSettings>>)targetObjects[0] : (Dictionary<string, List<PermissionSettings>>)targetObjects[1]);
                        Dictionary<string, List<PermissionSettings>> lst = new Dictionary<string, List<PermissionSettings>>(StringComparer.OrdinalIgnoreCase);
                        foreach (var item in TargetObject)
                        {
                            // Copies the first two entries into lst; only on reaching a third
                            // entry is the trimmed dictionary written back and flag set, so with
                            // two or fewer entries nothing changes and no message is shown.
                            if (count >= noOfObjectstoshow)
                            {
                                flag = true;
                                if (targetObjects[0] is Dictionary<string, List<PermissionSettings>>)
                                {
                                    targetObjects[0] = lst;
                                }
                                else
                                {
                                    targetObjects[1] = lst;
                                }

                                break;
                            }
                            lst[item.Key] = item.Value;
                            count++;
                        }
                        if (actionSettings.ActionName.Equals("Export Report Automation"))
                        {
                            message = flag ? message + "Trial version only supports " + noOfObjectstoshow + " report automations. Unable to add more Automations.\r\nUse Ginger-EX for full popup" : string.Empty;
                        }
                        else
                        {
                            message = flag ? message + "Trial version only supports " + noOfObjectstoshow + " schedule recovery. Unable to recover more schedules.\r\nUse Ginger-EX for full popup" : string.Empty;
                        }
                        break;
                    case "Export Selected Readings":
                    case "Export Session Reading":
                        // These actions trim the object list itself: with 5 objects only the first
                        // 2 run.
                        if (objects.Count > noOfObjectstoshow)
                        {
                            objects = objects.Take(noOfObjectstoshow).ToList();
                            if (actionSettings.ActionName.Equals("Export Selected Readings"))
                            {
                                message += "Trial version allows only " + noOfObjectstoshow + " Automations to be added.\r\nUse Ginger-EX for more Automations.";
                            }
                            else
                            {
                                message += "Trial version allows only " + noOfObjectstoshow + " incomplete run set recovery.\r\nUse Ginger-EX for full popup";
                            }
                        }
                        else message = string.Empty;
                        break;
                    case "Recover completed With issue schedules":
                        if (objects.Count > noOfObjectstoshow)
                        {
                            objects = objects.Take(noOfObjectstoshow).ToList();
                            message += "Trial version allows only " + noOfObjectstoshow + " schedule recovery. Unable to recover more schedules.\r\nUse Ginger-EX for full popup";
                        }
                        else message = string.Empty;
                        break;
                    case "Take LiveAlm QC Service Status":
                    case "Take Remote Machine Service Status":
                        message = string.Empty;//setting message to empty as we have to allow alm & remote helth monitoring when license exp
                        break;
                    case "Refresh Service Status":
                        {
                            // Slot 1 holds the service records here; with 8 records only the first
                            // 5 are monitored.
                            var targetObjectsList = targetObjects[1] as List<Dictionary<string, string>>;
                            if (targetObjectsList.Count > noOfRecordsToShow)
                            {
                                targetObjects[1] = targetObjectsList.Take(noOfRecordsToShow).ToList();
                                message += "Trial version allows only " + noOfRecordsToShow + " Services monitoring. Unable to monitor more then Services.\r\nUse Ginger-EX for full popup";
                            }
                            else message = string.Empty;
                            break;
                        }
                    default:
                        // SharePoint actions are halved at random instead of capped, and only for
                        // the three task actions named below.
                        if (actionSettings.Feature == Feature.Sharepoint)
                        {
                            if (actionSettings.ActionName.Equals("Import-Tasks") || actionSettings.ActionName.Equals("Upload-Tasks") || actionSettings.ActionName.Equals("Import-Tasks-Retry"))
                            {
                                // With more than two objects a random half runs, for example 7
                                // gives 3; Shuffle reorders the existing list in place before Take
                                // copies the front. The message below is added even when nothing
                                // was removed.
                                objects = objects.Count > 2 ? Shuffle(objects).Take(objects.Count()/2).ToList() : objects;
                                message += "\r\nTrial version allows only 50% of Sharepoint Actions! Use Ginger-EX for Full popup"; ;
                            }
                            else message = string.Empty;
                        }
                        else if (objects.Count > noOfRecordsToShow)
                        {
                            objects = objects.Take(noOfRecordsToShow).ToList();
                            message += "Trial version allows only " + noOfRecordsToShow + " records to be processed. Unable to process more records.\r\nUse Ginger-EX for full popup";
                        }
                        else message = string.Empty;
                        break;
                }
                // Each case clears message when it applied no limit, so a popup appears only when
                // something was trimmed or halved.
                if (!string.IsNullOrEmpty(message))
                {
                    MessageBox.Show(message, "Trial Message", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Fisher-Yates shuffle done in place: walking n down from Count-1, each slot swaps with a
        /// random index at or below it, so every order is equally likely. The same list instance is
        /// returned, so callers see their own list reordered.
        /// </summary>
        public static List<T> Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
            return list;
        }
        private void ActionPerformer_Load(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // A new worker replaces the field's initial one; cancellation support must be on,
            // since BackgroundWorker.CancelAsync throws InvalidOperationException otherwise.
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;

            backgroundWorker1.DoWork += BackgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += BackgroundWorker1_RunWorkerCompleted;
            backgroundWorker1.RunWorkerAsync();
            Tracer.LogExit();
        }

        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Tracer.LogEntrace();            
            try
            {
                // SharePoint, Planner and Graph API runs report partial results through
                // SetActionResult; other modules return only once, through ActionManager.
                if (actionSettings.PSModule == PowershellModule.Sharepoint)
                {
                    callback = SetActionResult;
                    // These static flags are shared by every window and are set true by Cancel, so
                    // each run clears its own module's flag before starting.
                    SharepointManager.ActionThreadCancelled = false;
                    actionResults = SharepointManager.ExecuteAction(scope, actionSettings, objects, targetObjects, callback);
                }
                else if (actionSettings.PSModule == PowershellModule.Planner)
                {
                    _plannercallback = SetActionResult;
                    PlannerAddIn.BE.PlannerManager.ActionThreadCancelled = false;
                    // Planner action names choose the manager method; any name not listed goes to
                    // UpdateTaskActions with the callback wrapped in an ActionCallBackInfo.
                    if (actionSettings.ActionName == "Import-Tasks" || actionSettings.ActionName == "Upload-Tasks" || actionSettings.ActionName == "UploadAndRetry-Tasks" || actionSettings.ActionName == "Import-Tasks-Retry")
                    {
                        actionResults = PlannerAddIn.BE.PlannerManager.ImportTasks(objects, _plannercallback);
                    }
                    else if (actionSettings.ActionName == "Update-Tasks-Details")
                    {
                        actionResults = PlannerAddIn.BE.PlannerManager.UpdateTasks(objects, _plannercallback);
                    }
                    else if (actionSettings.ActionName == "Update-Task-Changes")
                    {
                        actionResults = PlannerAddIn.BE.PlannerManager.UpdateTaskChanges(targetObjects, _plannercallback);
                    }
                    else if (actionSettings.ActionName == "AddNewBucket")
                    {
                        actionResults = PlannerAddIn.BE.PlannerManager.AddNewBucket(objects, targetObjects, _plannercallback);
                    }
                    else if (actionSettings.ActionName == "AddOrRemovePlanMember")
                    {
                        actionResults = PlannerAddIn.BE.PlannerManager.AddorRemovePlanMembers(objects, targetObjects, _plannercallback);
                    }
                    else
                    {
                        PlannerAddIn.BE.ActionCallBackInfo callBackInfo = new PlannerAddIn.BE.ActionCallBackInfo();
                        callBackInfo.ActionUpdateDelegate = _plannercallback;
                        actionResults = PlannerAddIn.BE.PlannerManager.UpdateTaskActions(actionSettings.ActionName, objects, targetObjects, callBackInfo);
                    }
                }
                else if (actionSettings.PSModule == PowershellModule.GraphApi)
                {
                    callback = SetActionResult;
                    GraphApiManager.ActionThreadCancelled = false;
                    actionResults = GraphApiManager.ExecuteAction(scope, actionSettings, objects, targetObjects, callback);
                }
                else
                {
                    actionResults = ActionManager.ExecuteAction(scope, actionSettings, objects, targetObjects);
                }
            }
            catch (Exception ex)
            {
                List<Dictionary<string, object>> excResult = new List<Dictionary<string, object>>();
                Dictionary<string, object> dicExcord = new Dictionary<string, object>();
                // The error row carries its message in SessionID, the column shown last, and the
                // detail beside it.
                dicExcord["SessionID"] = "An Exception Occured";
                dicExcord["ErrorDetail"] = PlannerAddIn.BE.Common.GetDetailedMsg(ex);
                excResult.Add(dicExcord);
                actionResults = excResult;
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// The worker was created on the UI thread, so this runs there and may touch controls; it
        /// also fires after a Cancel once DoWork returns, replacing the cancel message.
        /// </summary>
        private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tracer.LogEntrace();
            lbMessage.Text = actionSettings.ActionName + " Action completed. You can export the report or close the window.";
            StopProcessandUpdateResults();
            Tracer.LogExit();
        }

        private void StopProcessandUpdateResults()
        {
            // btCancel checks this text, so from here on the button closes the window instead of
            // cancelling.
            tbCancelText.Text = "Close";
            tbCancelText.ToolTip = "Close";
            pbProgress.Visibility = Visibility.Hidden;
            // A null or empty result leaves whatever the callbacks last put in the grid.
            if (actionResults != null && actionResults.Count > 0)
            {
                LoadDataGrid(actionResults);
                // Two separate tables are built: one backs the grid and the other is kept for the
                // search filter, which later becomes the grid source.
                dgvReports.ItemsSource = GetDataAsDataTable(actionResults).DefaultView;
                SetColumnWidth();
                dgvReportData = GetDataAsDataTable(actionResults).DefaultView;
            } 
            // Counts grid items, so it reflects any active search filter.
            lbActionResults.Text = "Total results: " + dgvReports.Items.Count;
        }
        private void LoadDataGrid(List<Dictionary<string, object>> actionResults)
        {

            if (actionResults != null && actionResults.Count > 0)
            {
                // Columns are rebuilt from scratch on each call, since later snapshots may bring
                // keys earlier ones lacked.
                dgvReports.Columns.Clear();
                dgvReports.ItemsSource = null;
                dgvReportData = null;
                foreach (var resdata in actionResults.ToList())
                {
                    foreach (var colum in resdata)
                    {
                        // One text column per distinct key in first-seen order; SessionID and
                        // RowData-prefixed keys get no text column, matching the table built in
                        // GetDataAsDataTable.
                        if (!colum.Key.ToString().Equals("SessionID", StringComparison.OrdinalIgnoreCase) && !colum.Key.ToString().StartsWith("RowData") && !dgvReports.Columns.Any(a => a.Header.ToString() == colum.Key.ToString()))
                        {
                            DataGridTextColumn gridcolumn = GetColumnForSelectedName(colum.Key.ToString());
                            gridcolumn.ElementStyle = Application.Current.Resources["NoPaddingTextBlockStyle"] as System.Windows.Style;
                            dgvReports.Columns.Add(gridcolumn);
                        }
                    }
                }
                // SessionID is always added last as a template column from the dtNoCompileResult
                // resource, even when no row has that key.
                DataGridTemplateColumn dcNoCompileReport = new DataGridTemplateColumn();
                dcNoCompileReport.Header = "SessionID";
                DataTemplate noReportResultTemplate = this.Resources["dtNoCompileResult"] as DataTemplate;
                dcNoCompileReport.CellTemplate = noReportResultTemplate;
                dgvReports.Columns.Add(dcNoCompileReport);
                noOFGridColumns = dgvReports.Columns.Count;
            }
        }
        private DataGridTextColumn GetColumnForSelectedName(string name)
        {
            // The binding path is the key, which resolves against the DataRowView's column of the
            // same name in the DataTable that GetDataAsDataTable builds.
            DataGridTextColumn dataGridColumn = new DataGridTextColumn()
            {
                Header = name,
                Binding = new Binding(name)
            };
            return dataGridColumn;
        }
        /// <summary>
        /// Called by the SharePoint and Graph API managers, likely from the worker thread, so all
        /// grid work is queued to the dispatcher at Send, its highest priority; the catch covers
        /// only the queuing, not errors inside the queued work.
        /// </summary>
        public void SetActionResult(List<Dictionary<string, object>> result)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    {
                        if (result != null)
                        {
                            LoadDataGrid(result);
                            dgvReports.ItemsSource = GetDataAsDataTable(result).DefaultView;
                            SetColumnWidth();
                            dgvReportData = GetDataAsDataTable(result).DefaultView;
                        }
                        lbActionResults.Text = "Total results: " + dgvReports.Items.Count;

                        
                        if (actionSettings != null && result != null)
                        {
                            if (actionSettings.ActionName.Equals("Recover Incomplete Parent Runset") || actionSettings.ActionName.Equals("Recover Incomplete Child Runset"))
                            {
                                long totalCount = result.Count;
                                // Rows whose SessionID is not Started count as finished: with 10
                                // rows of which 3 say Started, the label reads 7 Out Of 10. Rows
                                // without SessionID count toward the total only.
                                long recoverCount = result.Where(a => a.ContainsKey("SessionID") && !a["SessionID"].ToString().Equals("Started")).Count();
                                lbMessage.Text = string.Format("Performing Incomplete Runsets Recovery..{0} Runset(s) Recovery Finished Out Of {1}", recoverCount, totalCount);
                            }
                        }
                    }
                }), DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        /// <summary>
        /// Planner's callback carries either a progress message or a full result snapshot, and both
        /// are applied on the UI thread.
        /// </summary>
        public void SetActionResult(PlannerAddIn.BE.ActionResultInfo actionRstInfo)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    {
                        if (actionRstInfo != null)
                        {
                            if (actionRstInfo.IsProgressMsg)
                            {
                                // An empty progress message keeps the current label text.
                                lbMessage.Text = string.IsNullOrEmpty(actionRstInfo.Message) ? lbMessage.Text : actionRstInfo.Message;
                            }
                            else
                            {
                                if (actionRstInfo.ResultInfo != null)
                                {
                                    LoadDataGrid(actionRstInfo.ResultInfo);
                                    dgvReports.ItemsSource = GetDataAsDataTable(actionRstInfo.ResultInfo).DefaultView;
                                    SetColumnWidth();
                                    dgvReportData = GetDataAsDataTable(actionRstInfo.ResultInfo).DefaultView;
                                }
                                lbActionResults.Text = "Total results: " + dgvReports.Items.Count;
                                // After a result snapshot the label returns to the waiting text,
                                // since the run is still going.
                                lbMessage.Text = "Performing '" + actionSettings.ActionName + "' Action.Please Wait.";
                            }
                        }
                    }
                }), DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }
        /// <summary>
        /// Builds a string-column table from the union of all keys, skipping RowData* keys. Keys a
        /// row lacks stay DBNull. A SessionID column goes last (Planner's rows have none).
        /// </summary>
        public DataTable GetDataAsDataTable(List<Dictionary<string, object>> results)
        {
            DataTable respTable = new DataTable();
            try
            {
                if (results.Count > 0)
                {
                    // Set when any key is skipped, either a RowData key or one already added, so
                    // it is true as soon as two rows share a key.
                    bool isColumExists = false;
                    foreach (Dictionary<string, object> result in results)
                    {
                        foreach (var colum in result)
                        {
                            if (!(colum.Key.StartsWith("RowData") || respTable.Columns.Contains(colum.Key)))
                            {
                                respTable.Columns.Add(colum.Key);
                            }
                            else
                            {
                                isColumExists = true;
                            }
                        }
                    }
                    // SessionID, if present, is moved to the last position, lining up with the
                    // template column LoadDataGrid adds last.
                    respTable.Columns["SessionID"]?.SetOrdinal(respTable.Columns.Count - 1);
                    // For the two runset recovery actions rows are sorted by SessionID, with a
                    // missing or RowData-prefixed SessionID treated as empty so those rows lead;
                    // for example SessionIDs B, RowData1, none, A come out as RowData1, none, A,
                    // B, because OrderBy is stable.
                    foreach (Dictionary<string, object> result in
                        actionSettings != null && (actionSettings.ActionName.Equals("Recover Incomplete Parent Runset") || actionSettings.ActionName.Equals("Recover Incomplete Child Runset"))
                        && isColumExists ? results.OrderBy(x => x.ContainsKey("SessionID") ? (x["SessionID"].ToString().StartsWith("RowData") ? string.Empty : x["SessionID"]) : string.Empty).ToList() : results)
                    {
                        var dr = respTable.NewRow();
                        foreach (DataColumn colname in respTable.Columns)
                        {
                            // Only keys with a column are copied, so RowData values never reach
                            // the table.
                            if (result.Keys.Contains(colname.ColumnName))
                            {
                                dr[colname] = result[colname.ColumnName];
                            }
                        }
                        respTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception) { };
            return respTable;

        }
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // The button text tells a running action from a finished one;
            // StopProcessandUpdateResults sets it to Close.
            if (tbCancelText.Text.Equals("Cancel"))
            {
                // DoWork never reads CancellationPending, so stopping depends on the managers
                // seeing the static flags set below; all three are set whatever the module.
                backgroundWorker1.CancelAsync();
                lbMessage.Text = "Action was cancelled before completion.";
                // Shows whatever results arrived so far and turns the button into Close.
                StopProcessandUpdateResults();
                SharepointManager.ActionThreadCancelled = true;
                GraphApiManager.ActionThreadCancelled = true;
                PlannerAddIn.BE.PlannerManager.ActionThreadCancelled = true;
            }
            else
            {
                Close();
            }
            Tracer.LogExit();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt and opened on every click; each item only asks for a path and
            // hands it to Export.
            MenuItem miCSV = new MenuItem
            {
                Header = "CSV",
                Tag = "CSV"
            };
            miCSV.Click += MiCSV_Click;

            MenuItem miPDF = new MenuItem
            {
                Header = "PDF",
                Tag = "PDF"
            };
            miPDF.Click += MiPDF_Click;

            MenuItem miHTML = new MenuItem
            {
                Header = "HTML",
                Tag = "HTML"
            };
            miHTML.Click += MiHTML_Click;


            MenuItem miEXCEL = new MenuItem
            {
                Header = "EXCEL",
                Tag = "EXCEL"
            };
            miEXCEL.Click += MiEXCEL_Click;
            ContextMenu cm = new ContextMenu();
            cm.Items.Add(miCSV);
            cm.Items.Add(miPDF);
            cm.Items.Add(miHTML);
            cm.Items.Add(miEXCEL);
            btnExport.ContextMenu = cm;
            btnExport.ContextMenu.IsOpen = true;
        }
        private void MiEXCEL_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                // Only the Excel dialog sets a default extension; the others rely on the filter
                // alone.
                SaveFileDialog.Filter = "EXCEL Files (*.xlsx)|*.xlsx";
                SaveFileDialog.DefaultExt = ".xlsx";
                if (SaveFileDialog.ShowDialog() == true)
                {
                    Export(SaveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }
        private void MiHTML_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                SaveFileDialog.Filter = "HTML Files (*.html)|*.html";
                if (SaveFileDialog.ShowDialog() == true)
                {
                    Export(SaveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void MiPDF_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                SaveFileDialog.Filter = "Pdf Files (*.pdf)|*.pdf";
                if (SaveFileDialog.ShowDialog() == true)
                {
                    Export(SaveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void MiCSV_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                SaveFileDialog.Filter = "CSV Files (*.csv)|*.csv";
                if (SaveFileDialog.ShowDialog() == true)
                {
                    Export(SaveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void Export(string filePath)
        {
            // The export window gets a copy of the grid's current data, so it matches the visible
            // filter and columns.
            ExportReport ER = new ExportReport(GetReportData(), filePath, actionSettings.ActionName, new List<string>());
            ER.Show();
        }

        public DataTable GetReportData()
        {
            // DataView.ToTable keeps only rows passing the RowFilter, so an active search limits
            // the export; with no results ItemsSource is null and the exception is logged by the
            // menu handler's catch.
            DataTable dt = ((DataView)dgvReports.ItemsSource).ToTable();
            foreach (DataGridColumn column in dgvReports.Columns)
            {
                if (column.Visibility == Visibility.Collapsed)
                {
                    // Grid headers equal DataTable column names, which is how a collapsed grid
                    // column maps to a table column.
                    dt.Columns.Remove(column.Header.ToString());
                }
            }
            return dt;
        }

        private void btnRetryProcess_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Sorry, this functionality is not yet supported.");
        }
        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchText = (sender as TextBox).Text;
            if (dgvReportData != null)
            {

                DataView dv = dgvReportData;
                StringBuilder sb = new StringBuilder();
                string escapedSearchText = EscapeLikeValue(searchText);
                foreach (DataColumn dc in dv.Table.Columns)
                {
                    // Each column gets a LIKE test and all are ORed, so a row matches if any
                    // column contains the text.
                    sb.AppendFormat("[{0}] like '%{1}%' OR ", dc.ColumnName, escapedSearchText);
                }
                // Drops the trailing OR; for columns A and B with text x the filter becomes [A]
                // like '%x%' OR [B] like '%x%' followed by a space.
                sb.Remove(sb.Length - 3, 3);
                dv.RowFilter = sb.ToString();
                dgvReports.ItemsSource = dv;
            }
        }

        /// <summary>
        /// Makes text literal inside a DataView LIKE pattern: wildcards and brackets are wrapped in
        /// brackets, and single quotes are doubled to stay inside the quoted literal; for example
        /// 50% becomes 50[%] and O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        escaped.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        escaped.Append("''");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid stays 10 pixels narrower than the window, and SetColumnWidth takes 20 more.
            dgvReports.Width = this.ActualWidth - 10;
            SetColumnWidth();
        }
        private void SetColumnWidth()
        {
            // Columns share the width equally: a 1030-pixel window gives a 1020-pixel grid, so 5
            // columns get (1020 - 20) / 5 = 200 each.
            double reportActualWidth = dgvReports.Width - 20;
            foreach (DataGridColumn dc in dgvReports.Columns)
            {
                dc.Width = (reportActualWidth) / dgvReports.Columns.Count;
            }
        }

    }

}
