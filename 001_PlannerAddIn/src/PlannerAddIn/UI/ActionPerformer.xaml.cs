/*
 * A progress window runs one Planner task operation on a background worker and shows its per-task
 * results in a searchable, exportable grid. Each constructor fills the fields for one operation:
 * an import, a named action, or a delete, move, assign, progress or tag change on wrapped tasks.
 * Loading the window starts the worker, and DoWork picks the operation from whichever fields are
 * set. While the operation runs, PlannerManager reports results through the callback;
 * SetActionResult marshals them to the UI thread, rebuilds the grid columns and rebinds rows from
 * a DataTable. When the worker completes, the final message is set, the progress bar is hidden and
 * the last result list is shown.
 */
using Microsoft.Win32;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Reflection;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for ActionPerformer.xaml
    /// </summary>
    public partial class ActionPerformer
    {
        #region Instance Variables
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Rows for an import or a named action, one dictionary of header to value per task; DoWork
        /// treats non-empty rows without an action name as an import.
        /// </summary>
        private List<Dictionary<string, string>> objects;
        /// <summary>
        /// Extra arguments passed unchanged to the named action.
        /// </summary>
        private List<object> targetObjects;
        private string actionName = string.Empty;
        /// <summary>
        /// Tasks targeted by the task-operation constructors; only their planId and id reach
        /// PlannerManager.
        /// </summary>
        private List<TaskWrapper> _taskwrapper;
        private string _bucket;
        private List<UserDetails> _assignees;
        private int _progress;
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private List<int> _categories;
        /// <summary>
        /// DoWork checks this flag before the other operation fields, so a delete wins even if
        /// another field were set.
        /// </summary>
        private bool _isDelete;
        /// <summary>
        /// Latest result list from PlannerManager, or a single "Internal Error" row if DoWork
        /// threw; the completion handler shows it.
        /// </summary>
        private List<Dictionary<string, object>> actionResults;
        /// <summary>
        /// Column count used to split the window width; it stays zero until a grid has been built.
        /// </summary>
        private int noOFGridColumns;
        /// <summary>
        /// View that the search box filters; it is built from a separate DataTable from the one
        /// first bound to the grid.
        /// </summary>
        private DataView dgvReportData;
        private ActionUpdateDelegate adu;
        /// <summary>
        /// Set in DoWork to SetActionResult so PlannerManager can push partial results while it
        /// runs.
        /// </summary>
        public ActionUpdateDelegate callback { get => adu; set => adu = value; }
        private BackgroundWorker backgroundWorker1 = new BackgroundWorker();
        private static Random rng = new Random();
        #endregion

        #region Constructor 
        public ActionPerformer(System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> actionObjects)
        {
            // InitializeComponent must run before lbMessage is touched, otherwise the named
            // element is still null.
            InitializeComponent();

            objects = actionObjects;
            lbMessage.Text = "Task(s) are being imported into the Plan ...";
        }

        public ActionPerformer(string _actionName, List<Dictionary<string, string>> actionObjects, System.Collections.Generic.List<object> args)
        {
            InitializeComponent();
            actionName = _actionName;
            objects = actionObjects;
            targetObjects = args;
            lbMessage.Text = "Action '" + actionName + "' is being performed on Task(s) ...";
        }

        public ActionPerformer(List<TaskWrapper> actionObjects, bool isDelete)
        {
            InitializeComponent();
            _taskwrapper = actionObjects;
            _isDelete = true;
            lbMessage.Text = "Task(s) are being deleted from current bucket ...";
        }

        public ActionPerformer(List<TaskWrapper> actionObjects, string bucketId)
        {
            InitializeComponent();
            _taskwrapper = actionObjects;
            _bucket = bucketId;
            lbMessage.Text = $"Task(s) are being moved to Bucket ...";
        }

        public ActionPerformer(List<TaskWrapper> actionObjects, List<UserDetails> assignee)
        {
            InitializeComponent();
            _taskwrapper = actionObjects;
            _assignees = assignee;
            lbMessage.Text = $"Worker/Person allocated to the Task(s) is being modified ...";
        }

        public ActionPerformer(List<TaskWrapper> actionObjects, int progress)
        {
            InitializeComponent();
            _taskwrapper = actionObjects;
            _progress = progress;
            lbMessage.Text = $"Progress for the Task(s) is being updated ...";
        }

        public ActionPerformer(List<TaskWrapper> actionObjects, List<int> categories)
        {
            InitializeComponent();
            _taskwrapper = actionObjects;
            _categories = categories;
            lbMessage.Text ="Tag(s) for the Task(s) are being modified ...";
        }

        #endregion

        #region Event Handlers

        private void ActionPerformer_Load(object sender, RoutedEventArgs e)
        {
            // A new worker replaces the field initializer's instance, so the handlers are attached
            // only to the worker that actually runs.
            backgroundWorker1 = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            backgroundWorker1.DoWork +=
              new DoWorkEventHandler(BackgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted +=
            new RunWorkerCompletedEventHandler(BackgroundWorker1_RunWorkerCompleted);
            // Returns at once; DoWork runs on a pool thread, and because the call is made from the
            // UI thread, RunWorkerCompleted is raised back on it.
            backgroundWorker1.RunWorkerAsync();
        }

        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The delegate is created on the worker thread, but SetActionResult only touches
                // controls through the Dispatcher, so calls from PlannerManager's thread are
                // marshalled.
                callback = new ActionUpdateDelegate(SetActionResult);
                // Reset the shared cancel flag before starting, so a cancel from an earlier window
                // does not stop this run.
                PlannerManager.ActionThreadCancelled = false;
                // A named action takes precedence; an import runs only when no action name was
                // given and objects is non-empty, and the task operation only when neither is.
                if (!string.IsNullOrEmpty(actionName))
                {
                    ActionCallBackInfo callBackInfo = new ActionCallBackInfo()
                    {
                        ActionUpdateDelegate = callback,
                    };
                    actionResults = PlannerManager.UpdateTaskActions(actionName, objects, targetObjects, callBackInfo);
                }
                else if (objects != null && objects.Count > 0)
                {
                    actionResults = PlannerManager.ImportTasks(objects, callback);
                }
                else if (_taskwrapper != null && _taskwrapper.Count > 0)
                {
                    // The task constructors run their operation as the matching named action on
                    // the tasks' plan and task IDs; a label number is the category ID plus one.
                    List<Dictionary<string, string>> tasks = _taskwrapper.Select(t => new Dictionary<string, string> { { Constants_Headers.PlanIdHeader, t.planId }, { Constants_Headers.TaskIdHeader, t.id } }).ToList();
                    // One callback info is shared by every branch below; each branch passes its
                    // argument list with a single element shaped for that action.
                    ActionCallBackInfo callBackInfo = new ActionCallBackInfo() { ActionUpdateDelegate = callback };
                    if (_isDelete)
                        actionResults = PlannerManager.UpdateTaskActions("Delete_Task", tasks, null, callBackInfo);
                    else if (_bucket != null)
                        actionResults = PlannerManager.UpdateTaskActions("Update_Bucket", tasks, new List<object> { new Microsoft.Graph.PlannerBucket { Id = _bucket } }, callBackInfo);
                    else if (_assignees != null)
                        actionResults = PlannerManager.UpdateTaskActions("Update_AssigneTo", tasks, new List<object> { _assignees.Select(u => new Microsoft.Graph.User { Id = u.Id }).ToList() }, callBackInfo);
                    else if (_categories != null)
                        actionResults = PlannerManager.UpdateTaskActions("Update_Category", tasks, new List<object> { _categories.Select(c => new TaskCategory { Id = (c - 1).ToString() }).ToList() }, callBackInfo);
                    else
                        actionResults = PlannerManager.UpdateTaskActions("Update_Progress", tasks, new List<object> { _progress }, callBackInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors do not propagate to RunWorkerCompleted; instead they become a one-row
                // result with Task "Internal Error" and the detailed message.
                Log.Error(ex);
                List<Dictionary<string, object>> details = new List<Dictionary<string, object>>();
                Dictionary<string, object> detail = new Dictionary<string, object>();
                detail["Task"] = "Internal Error";
                detail["Error"] = Common.GetDetailedMsg(ex);
                details.Add(detail);
                actionResults = details;
            }
        }

        private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns, whether the work finished normally or
            // failed into an error row.
            if (!string.IsNullOrEmpty(actionName))
                lbMessage.Text = actionName + " has been performed on the selected Task(s).";

            else if (objects != null && objects.Count > 0)
                lbMessage.Text = "Task(s) have been imported into the Plan.";

            else if (_taskwrapper != null && _taskwrapper.Count > 0 && _assignees == null)
            {
                if (_assignees != null && _assignees.Count > 0)
                {
                    lbMessage.Text = "Selected Task's person/worker have been modified.";
                }
                else if (_bucket != null)
                {
                    lbMessage.Text = "Selected Task's have been Moved to the selected Bucket.";
                }
                else if (_progress != 0)
                {
                    lbMessage.Text = "Selected Task's progress have been updated.";
                }
                else
                {
                    lbMessage.Text = "Selected Task's tag(s) have been modified.";
                }
            }
            // Always runs, so the button turns into Close and the final actionResults replace any
            // partial rows pushed earlier.
            StopProcessandUpdateResults();
        }

        #endregion

        private void StopProcessandUpdateResults()
        {           
            btCancel.Content = "Close";
            pbProgress.Visibility = Visibility.Collapsed;
            // With no results, the grid keeps whatever the callbacks last bound, and only the
            // count label is refreshed.
            if (actionResults != null && actionResults.Count > 0)
            {
                LoadDataGrid(actionResults);
                dgvReports.ItemsSource = GetDataAsDataTable(actionResults).DefaultView;
                dgvReportData = GetDataAsDataTable(actionResults).DefaultView;
            }
            // The count is read from the grid's items, so after a search it reflects the filtered
            // view.
            lbActionResults.Text = "Tasks No.: " + dgvReports.Items.Count.ToString();
        }

        /// <summary>
        /// Builds the grid columns as the union of keys across all result dictionaries, in
        /// first-seen order. Each column is bound by name to the DataRowView column of the same
        /// name. Any existing binding and the search view are cleared first, because the column set
        /// can change between callbacks.
        /// </summary>
        private void LoadDataGrid(List<Dictionary<string, object>> actionResults)
        {
            var result = actionResults;
            if (result != null && result.Count > 0)
            {
                dgvReports.Columns.Clear();
                dgvReports.ItemsSource = null;
                dgvReportData = null;
                foreach (Dictionary<string, object> obj in result)
                {
                    foreach (var colum in obj)
                    {
                        // Headers are compared as strings, so a key shared by several rows creates
                        // one column.
                        if (!dgvReports.Columns.Any(a => a.Header.ToString() == colum.Key.ToString()))
                        {
                            DataGridTextColumn column = GetColumnForSelectedName(colum.Key.ToString());
                            dgvReports.Columns.Add(column);
                        }
                    }
                }

                noOFGridColumns = dgvReports.Columns.Count;
                SetGridColumnsWidth();
            }

        }

        /// <summary>
        /// Splits the window width, minus 20, evenly across the columns. For example, a width of
        /// 820 with 4 columns gives each column 200.
        /// </summary>
        private void SetGridColumnsWidth()
        {
            // Skipped until columns exist and the window has been laid out, which avoids dividing
            // by zero and giving columns a negative width.
            if (noOFGridColumns != 0 && this.ActualWidth > 0)
            {
                for (int idx = 0; idx < dgvReports.Columns.Count; idx++)
                {
                    dgvReports.Columns[idx].Width = (this.ActualWidth - 20) / noOFGridColumns;
                }
            }
        }

        DataGridTextColumn GetColumnForSelectedName(string name)
        {
            return new DataGridTextColumn()
            {
                Header = name,
                Binding = new System.Windows.Data.Binding(name)
            };
        }

        public void SetActionResult(List<Dictionary<string, object>> result)
        {

            try
            {
                // Queued at Send priority, the highest dispatcher priority, so updates run ahead
                // of pending rendering and input while the caller's thread continues without
                // waiting.
                Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (result != null)
                    {
                        LoadDataGrid(result);
                        dgvReports.ItemsSource = GetDataAsDataTable(result).DefaultView;
                        dgvReportData = GetDataAsDataTable(result).DefaultView;
                    }
                    lbActionResults.Text = "Tasks No.: " + dgvReports.Items.Count.ToString();
                }), DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Progress messages only replace the status text, and an empty message keeps the current
        /// text; other infos rebuild the grid from ResultInfo.
        /// </summary>
        public void SetActionResult(ActionResultInfo actionRstInfo)
        {

            try
            {
                Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (actionRstInfo != null)
                    {
                        if (actionRstInfo.IsProgressMsg)
                        {
                            lbMessage.Text = string.IsNullOrEmpty(actionRstInfo.Message) ? lbMessage.Text : actionRstInfo.Message;
                            // Leave early so a progress message never clears or rebinds the grid.
                            return;
                        }
                        if (actionRstInfo.ResultInfo != null)
                        {
                            LoadDataGrid(actionRstInfo.ResultInfo);
                            dgvReports.ItemsSource = GetDataAsDataTable(actionRstInfo.ResultInfo).DefaultView;
                            dgvReportData = GetDataAsDataTable(actionRstInfo.ResultInfo).DefaultView;
                        }
                       
                        lbActionResults.Text = "Tasks No.: " + dgvReports.Items.Count.ToString();
                    }
                }), DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Converts the result dictionaries to a table with one string column per distinct key. A
        /// key missing from a dictionary leaves that cell DBNull. Any failure is logged, and a
        /// partly filled or empty table is returned instead.
        /// </summary>
        public DataTable GetDataAsDataTable(List<Dictionary<string, object>> results)
        {
            System.Data.DataTable data = new System.Data.DataTable();
            try
            {
                if (results.Count > 0)
                {
                    // for searching issue, retrieve distinct keys of all dict as columns
                    bool oneMoreAccount = false;
                    // The flag becomes true as soon as any key repeats across dictionaries, which
                    // happens once two rows share a key.
                    foreach (Dictionary<string, object> result in results)
                    {
                        foreach (KeyValuePair<string, object> item in result)
                        {
                            if (!data.Columns.Contains(item.Key))
                                data.Columns.Add(item.Key);
                            else
                                oneMoreAccount = true;
                        }
                    }

                    // Moves Task to the last column. For example, rows {Task, Error} and {Task,
                    // Status} give the columns Error, Status, Task.
                    data.Columns["Task"].SetOrdinal(data.Columns.Count - 1);

                    // Add specified ordered list of items
                    var breakOutItem = oneMoreAccount ? results.OrderBy(x => !x.ContainsKey("Task") || x["Task"].ToString().StartsWith("--Hierarchy--") ? string.Empty : x["Task"]).ToList() : results;
                    foreach (Dictionary<string, object> result in breakOutItem)
                    {
                        DataRow datarow = data.NewRow();
                        foreach (DataColumn column in data.Columns)
                        {
                            if (result.Keys.Contains(column.ColumnName))
                            {
                                datarow[column] = result[column.ColumnName];
                            }
                        }
                        data.Rows.Add(datarow);
                    }
                }                
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return data;
        }
       
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // The button reads Cancel only while work runs; StopProcessandUpdateResults changes it
            // to Close, so a second click closes the window.
            if (btCancel.Content.Equals("Cancel"))
            {
                // CancelAsync only sets the worker's pending flag, which DoWork never reads;
                // stopping relies on the shared PlannerManager flag set below.
                backgroundWorker1.CancelAsync();
                lbMessage.Text = "Cancelling the ongoing Task Action could take time. Please wait ...";
                StopProcessandUpdateResults();
                PlannerManager.ActionThreadCancelled = true;
                return;
            }
            Close();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The chosen path and the grid data are handed to ExportForm, which writes the file.
            saveFileDialog.Filter = "Excel Files|*.csv";        
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                Export(saveFileDialog.FileName);
            }
        }

        void Export(string filePath)
        {
            DataTable dt = GetReportData();
            // Show is non-modal, so this window stays usable while the export window is open.
            ExportForm wnd = new ExportForm(filePath, dt, null);
            wnd.Show();
        }

        /// <summary>
        /// ToTable copies only rows passing the current RowFilter, so a search narrows the export.
        /// Collapsed grid columns are then dropped by matching header text to column name.
        /// </summary>
        public DataTable GetReportData()
        {
            DataTable reportData = ((DataView)dgvReports.ItemsSource).ToTable();
            foreach (DataGridColumn column in dgvReports.Columns)
            {
                if (column.Visibility == Visibility.Collapsed)
                {
                    reportData.Columns.Remove(column.Header.ToString());
                }
            }
            return reportData;
        }

        private void btnRetryProcess_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Code to be written for Retry process btn click");
        }

        /// <summary>
        /// Filters the grid to rows where any column contains the typed text, by setting a DataView
        /// RowFilter built from LIKE terms.
        /// </summary>
        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = (sender as TextBox).Text;
            if (dgvReportData != null)
            {
                var dv = dgvReportData;
                StringBuilder sb = new StringBuilder();
                foreach (DataColumn dc in dv.Table.Columns)
                {
                    // Each column gets a LIKE term joined by OR. For columns Task and Error with
                    // text a'b this gives "[Task] like '%a''b%' OR [Error] like '%a''b%'".
                    sb.AppendFormat("[{0}] like '%{1}%' OR ", dc.ColumnName, EscapeLikeValue(textbox));
                }
                // Strip the trailing "OR " so the filter ends in a complete term; the trailing
                // space left behind is harmless.
                sb.Remove(sb.Length - 3, 3);
                dv.RowFilter = sb.ToString();
                // Binds the filtered view in place of the current grid source, so later exports
                // and counts use the filtered rows.
                dgvReports.ItemsSource = dv;
                dgvReports.Items.Refresh();
            }
        }

        /// <summary>
        /// Escapes text for a DataView LIKE pattern. The wildcards * and % and the brackets are
        /// wrapped in brackets so they match literally, and a single quote is doubled to stay
        /// inside the string literal. For example, 50%'s becomes 50[%]''s. Null is treated as
        /// empty.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes column widths whenever the window is resized, so the columns keep filling
            // the width.
            SetGridColumnsWidth();
        }
    }
}
