/*
 * Exports task data to an Excel workbook on a BackgroundWorker while the window shows an
 * indeterminate progress bar. Either constructor stores its inputs and wires the same DoWork and
 * RunWorkerCompleted handlers, but the work starts only when the Loaded handler calls
 * RunWorkerAsync. DoWork turns the input into a DataTable and writes it into a copy of a template
 * workbook. It records any failure in errortMsg instead of letting it escape, so
 * RunWorkerCompleted closes the window and picks an error or success message from that field.
 */
using ClosedXML.Excel;
using PlannerAddIn.BE;
using PlannerLib.UI.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for ExportForm.xaml
    /// </summary>
    public partial class ExportForm : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// The delegates are created in each constructor so DoWork, which runs off the UI thread,
        /// can hand them to Dispatcher.BeginInvoke.
        /// </summary>
        MoveProgressBarDelegate moveProgressBar;
        DisableCancelButtonDelegate disableCancelButton;

        string filePath;
        /// <summary>
        /// Holds either a List&lt;ResolvedTaskWrapper&gt; or a DataTable; DoWork checks for the
        /// list and otherwise casts, so any other type ends in an InvalidCastException that becomes
        /// the error message.
        /// </summary>
        object exportData;
        /// <summary>
        /// Extra column names appended after the fixed ones in GetTasksAsDataTable; null means
        /// none.
        /// </summary>
        List<string> customColumns;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        System.ComponentModel.BackgroundWorker backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Set only by the plan-based constructor; DoWork's table export runs only when it is
        /// false.
        /// </summary>
        private bool isBulkExport;
        private string selectedPlan = string.Empty;
        private bool isIncludeCompletedTasks;
        /// <summary>
        /// Written on the worker thread and read in RunWorkerCompleted, which BackgroundWorker
        /// raises after DoWork returns; DoWork clears it at the start of each run so an earlier
        /// message cannot carry over.
        /// </summary>
        string errortMsg = string.Empty;

        private delegate void DisableCancelButtonDelegate();
        private delegate void MoveProgressBarDelegate();

        /// <summary>
        /// Constructor for exporting a given table or task list; it leaves isBulkExport false and
        /// selectedPlan empty.
        /// </summary>
        public ExportForm(string filepath, object exportdata, List<string> _customColumns = null)
        {
            InitializeComponent();
            filePath = filepath;
            exportData = exportdata;
            customColumns = _customColumns;
            moveProgressBar = new MoveProgressBarDelegate(MoveProgressBar);
            disableCancelButton = new DisableCancelButtonDelegate(DisableCancelButton);
            this.backgroundWorker1.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(
            BackgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(
            BackgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Constructor for a plan-based export started from BulkExport; it stores the plan and
        /// completed-tasks choice and sets isBulkExport.
        /// </summary>
        public ExportForm(string filepath, string _selectedPlan, bool _isIncludeCompletedTasks)
        {
            InitializeComponent();
            filePath = filepath;
            this.selectedPlan = _selectedPlan;
            this.isIncludeCompletedTasks = _isIncludeCompletedTasks;
            this.isBulkExport = true;
            moveProgressBar = new MoveProgressBarDelegate(MoveProgressBar);
            disableCancelButton = new DisableCancelButtonDelegate(DisableCancelButton);
            this.backgroundWorker1.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(
            BackgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(
            BackgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.WorkerSupportsCancellation = true;
        }

        private void BackgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // BeginInvoke queues the progress-bar change onto the UI thread without waiting,
            // because WPF controls may only be touched from the thread that owns them.
            this.Dispatcher.BeginInvoke(this.moveProgressBar);
                try
                {
                    errortMsg = string.Empty;
                    if (!isBulkExport)
                    {
                        DataTable rdt;
                        //Export Resolved Tasks
                        if (exportData is List<ResolvedTaskWrapper>)
                        {
                            rdt = GetTasksAsDataTable((List<ResolvedTaskWrapper>)exportData);
                        }
                        else
                        {
                            rdt = (DataTable)exportData;
                        }
                        rdt = ExcelHelper.ReplaceSpecialChars(rdt);
                        // The template next to the executing assembly is copied onto filePath,
                        // overwriting any existing file. Its TasksTemplate sheet is then deleted
                        // and replaced by a new sheet of the same name built from the table, so
                        // any other sheets in the template are kept.
                        File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"TasksTemplate.xlsx"), filePath, true);
                        var doc = new XLWorkbook(filePath);
                        doc.Worksheets.Delete("TasksTemplate");
                        var ws = doc.Worksheets.Add(rdt, "TasksTemplate");
                        ws.Position = 0;
                        ExcelHelper.UpdateDateOnlyColumnFormat(ws);
                        // Save writes back to filePath, the copy opened above, not to the
                        // template.
                        doc.Save();
                    }
                }
                catch (Exception ex)
                {
                    // Catching here instead of leaving the exception to BackgroundWorker keeps
                    // e.Error null in RunWorkerCompleted, so the message travels through errortMsg
                    // while the log keeps the full exception.
                    errortMsg = BE.Common.GetDetailedMsg(ex);
                    Log.Error(ex);
                }
        }

        private void BackgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The window is closed before the message box, so the result is shown without the
            // progress window behind it.
            if (!e.Cancelled)
            {

                this.Close();
                if (!string.IsNullOrEmpty(errortMsg))
                {
                    System.Windows.MessageBox.Show(errortMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else {
                    System.Windows.MessageBox.Show(Properties.Resources.m_exportsucess, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
             

            }
        }

        private void MoveProgressBar()
        {
            this.progressBar1.IsIndeterminate = true;
        }

        private void DisableCancelButton()
        {
            this.btCancel.IsEnabled = false;
        }


        private void ExportForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructors only wire the worker; the export itself starts here, after the
            // window has loaded.
            this.backgroundWorker1.RunWorkerAsync();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending on the worker; the window is closed at
            // once either way.
            this.backgroundWorker1.CancelAsync();
            this.Close();

        }

        #region Private Methods

        /// <summary>
        /// Builds a table with one row per task: seventeen fixed columns in a set order, then one
        /// column per custom column name. Columns are added by name only, so every column holds
        /// strings. A custom name equal to an existing column name makes Columns.Add throw
        /// DuplicateNameException. An empty task list returns the columns with no rows.
        /// </summary>
        public DataTable GetTasksAsDataTable(List<ResolvedTaskWrapper> tasks)
        {
            DataTable reportData = new DataTable();

            #region Create Columns
            reportData.Columns.Add("Title");
            reportData.Columns.Add("Board");
            reportData.Columns.Add("Bucket");
            reportData.Columns.Add("Users");
            reportData.Columns.Add("Start");
            reportData.Columns.Add("Due");
            reportData.Columns.Add("m_AssignedBy");
            reportData.Columns.Add("m_AssignedDate");
            reportData.Columns.Add("Created By");
            reportData.Columns.Add("Progress");
            reportData.Columns.Add("Completed");
            reportData.Columns.Add("id");
            reportData.Columns.Add("m_CompletedBy");
            reportData.Columns.Add("m_Category");
            reportData.Columns.Add("m_Notes");
            reportData.Columns.Add("m_checklist");
            reportData.Columns.Add("m_att");
            if (customColumns != null)
            {
                foreach (var item in customColumns)
                {
                    reportData.Columns.Add(item);
                }
            }
            #endregion

            try
            {
                if (tasks.Count > 0)
                {
                    foreach (var task in tasks)
                    {
                        var row = reportData.NewRow();
                        row["Title"] = task.title;
                        row["Board"] = task.planName;
                        row["Bucket"] = task.bucketId;
                        row["Users"] = task.assignedTo;
                        row["Start"] = task.startDateTime;
                        row["Due"] = task.dueDateTime;
                        row["m_AssignedBy"] = task.assignedBy;
                        row["m_AssignedDate"] = task.assignedDateTime;
                        row["Created By"] = task.createdBy;
                        row["Progress"] = task.Progress;
                        row["Completed"] = task.completedDateTime;
                        row["id"] = task.id;
                        row["m_CompletedBy"] = task.completedBy;
                        row["m_Category"] = task.exp_categories;
                        row["m_Notes"] = task.description;
                        row["m_checklist"] = task.exp_checklist;
                        row["m_att"] = task.exp_attachments;
                        // Custom values are copied only for names present in the task's
                        // customFields; other custom cells stay DBNull. For example, with custom
                        // columns A and B and a task holding only A, the row gets A's value and B
                        // stays empty.
                        if (customColumns != null && task.customFields != null)
                        {
                            foreach (var item in customColumns)
                            {
                                if (task.customFields.ContainsKey(item))
                                {
                                    row[item] = task.customFields[item];
                                }
                            }
                        }

                        reportData.Rows.Add(row);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown; when this is called from DoWork they land in
                // that method's catch and in errortMsg.
                Log.Error(ex);
                throw ex;
            }

            //End of Task Details

            return reportData;
        }

        /// <summary>
        /// Returns the first row whose id column, read as a string, equals parenTaskID, or null
        /// when that id is empty or no row matches.
        /// </summary>
        private DataRow GetParentTaskRow(string id, List<ResolvedTaskWrapper> tasks, DataTable reportData)
        {
            var parenTaskID = string.Empty;
            foreach (var t in tasks)
            {
            }

            if (!string.IsNullOrEmpty(parenTaskID))
            {
                return reportData.AsEnumerable().FirstOrDefault(r => r["id"].ToString() == parenTaskID);
            }

            return null;
        }


        #endregion


    }
}
