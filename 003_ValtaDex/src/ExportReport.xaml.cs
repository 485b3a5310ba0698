/*
 * Exports a DataTable to a file on a background thread while this window shows progress, then
 * reports how it went. The constructor stores the table, path, report name and description lines
 * and wires the worker, and the Loaded handler starts it. The worker writes .xlsx and .xls files
 * itself and hands every other extension to ReportUtil.Export. Any exception's message is kept in
 * errortMsg, so the completion handler can close the window and show either that error or a
 * success message.
 */
#pragma warning disable
using System.Windows;

using MahApps.Metro.Controls;
using ElreVan.Utilities;
using PlannerLib.UI.Utility;
using ElreVan.Reports;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using System.IO;
using ClosedXML.Excel;
using System.Data;
using System.ComponentModel;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ExportReport.xaml
    /// </summary>
    public partial class ExportReport : MetroWindow
    {

        MoveProgressBarDelegate moveProgressBar;
        DisableCancelButtonDelegate disableCancelButton;
        DataTable reportData;
        string reportName;
        string filePath;
        List<string> description;
        /// <summary>
        /// Written on the worker thread and read in the completion handler. An empty value means
        /// the export succeeded.
        /// </summary>
        string errortMsg = string.Empty;

        BackgroundWorker backgroundWorker1 = new BackgroundWorker();

        public ExportReport(DataTable reportdata, string filepath, string reportname, List<string> description)
        {
            Tracer.LogEntrace();

            InitializeComponent();
            reportData = reportdata;
            this.filePath = filepath;
            this.reportName = reportname;
            this.description = description;
            moveProgressBar = new MoveProgressBarDelegate(MoveProgressBar);
            disableCancelButton = new DisableCancelButtonDelegate(DisableCancelButton);
            backgroundWorker1.DoWork += new DoWorkEventHandler(BackgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker1_RunWorkerCompleted);
            // Without this flag, the CancelAsync call in the Cancel handler would throw
            // InvalidOperationException.
            backgroundWorker1.WorkerSupportsCancellation = true;

            Tracer.LogExit();
        }

        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Tracer.LogEntrace();

            try
            {
                // Cleared at the start of each run so that an earlier run's message cannot be
                // reported again.
                errortMsg = string.Empty;
                // DoWork runs off the UI thread, so the progress bar is changed through the
                // dispatcher and not touched directly.
                Dispatcher.BeginInvoke(moveProgressBar);

                // For example, "Report.XLSX" gives "xlsx", so the extension check does not depend
                // on case.
                string ext = Path.GetExtension(filePath).ToLower().Replace(".", string.Empty);

                if (ext.Equals("xlsx")||ext.Equals("xls"))
                {
                    // The field is replaced by the returned table, so the sheet below is built
                    // from the processed data.
                    reportData = ExcelHelper.ReplaceSpecialChars(reportData);
                    var workbook = new XLWorkbook();
                    // The whole table becomes a single worksheet named "data".
                    workbook.Worksheets.Add(reportData, "data");
                    // Saving by path refuses ".xls"; through a stream the workbook goes under either name.
                    using (FileStream stream = File.Create(filePath))
                    {
                        workbook.SaveAs(stream);
                    }
                }
                else
                {
                    ReportUtil.Export(reportData, filePath, reportName, description, null, null);
                }
            }
            catch (Exception ex)
            {
                // The exception is caught rather than rethrown, so the worker completes normally
                // and the message reaches the user through errortMsg.
                errortMsg = ex.Message;
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tracer.LogEntrace();

            if (!e.Cancelled)
            {
                // The window closes first, so the message box appears after the progress window is
                // gone.
                Close();
                if (!string.IsNullOrEmpty(errortMsg))
                {
                    MessageBox.Show(errortMsg, "Report Export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Completed Successfully!!!", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            Tracer.LogExit();
        }

        private delegate void MoveProgressBarDelegate();

        private void MoveProgressBar()
        {
            Tracer.LogEntrace();

            this.progressBar1.IsIndeterminate = true;
            
            Tracer.LogExit();
        }


        private delegate void DisableCancelButtonDelegate();

        private void DisableCancelButton()
        {
            Tracer.LogEntrace();

            this.btCancel.IsEnabled = false;
            Tracer.LogExit();
        }

        private void ExportReport_Loaded(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            // The export starts as soon as the window has loaded, with no further user action.
            backgroundWorker1.RunWorkerAsync();
            
            Tracer.LogExit();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            // This only requests cancellation. Close returns without waiting for the worker to
            // stop.
            backgroundWorker1.CancelAsync();
            Close();
            
            Tracer.LogExit();
        }
    }
}
