/*
 * Runs an Action on a BackgroundWorker thread while showing a message, then closes itself when the
 * action finishes. The action either comes through the first constructor, which starts the worker
 * at once, or is assigned by the caller and started by the Loaded handler. Code inside the action
 * reports progress through ReportOptions or StatusCallBackInfo, whose delegates post text back to
 * the message block on the UI dispatcher. An exception from the action is shown in a message box
 * before closing.
 */
using GingerEx.Utilities;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Windows;

namespace ValtaDex.UtilityUI
{
    public partial class Loader : MetroWindow
    {
        /// <summary>
        /// Must be set before the worker starts, since DoWork invokes it with no null check.
        /// </summary>
        public Action Action;

        BackgroundWorker bgw1;

        public Loader(Action method, string message = null)
        {
            InitializeComponent();
            Action = method;
            Initialize(message);
        }


        public Loader(string message = null)
        {
            InitializeComponent();
            // Action is assigned after construction here, so the worker starts once the window loads.
            Loaded += (s, e) => Initialize(message);
        }

        private void Initialize(string message = null)
        {
            bgw1 = new BackgroundWorker();
            bgw1.DoWork += Bgw1_DoWork;
            bgw1.RunWorkerCompleted += Bgw1_RunWorkerCompleted;
            bgw1.RunWorkerAsync();
            bgw1.WorkerSupportsCancellation = true;

            if (!string.IsNullOrEmpty(message))
            {
                tbMsg.Text = message;
            }
        }

        public GingerEx.Utilities.ReportOptions ReportOptions
        {
            // Each read builds a new object whose callback is UpdateReportStatus, so the action
            // can be given it to push messages into this window.
            get { return new GingerEx.Utilities.ReportOptions() { CallBackInfo = new GingerEx.Utilities.ReportCallBackInfo() { ReportControl = this, ReportUpdateDelegate = UpdateReportStatus } }; }
        }

        public PlannerAddIn.BE.StatusCallBackInfo StatusCallBackInfo
        {
            // Same pattern as ReportOptions, wired to UpdateStatusInfo instead.
            get { return new PlannerAddIn.BE.StatusCallBackInfo() { ReportControl = this, StatusUpdateDelegate = UpdateStatusInfo }; }
        }


        private void Bgw1_DoWork(object sender, DoWorkEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                // Runs on a thread-pool thread, so the action should update the window only
                // through the callback properties.
                Action.Invoke();
            }

            catch (Exception ex)
            {
                Tracer.LogException(ex);
                // Rethrowing lets BackgroundWorker capture the exception and pass it to
                // RunWorkerCompleted as e.Error.
                throw ex;
            }
            Tracer.LogExit();
        }


        private void Bgw1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tracer.LogEntrace();
            // DoWork never sets e.Cancel, so this also closes the window when the action threw,
            // after showing its error.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                this.Close();
            }
            Tracer.LogExit();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // CancelAsync only sets CancellationPending, and nothing in DoWork reads it, so the
            // window closes while the action may still be running.
            bgw1.CancelAsync();
            this.Close();
            Tracer.LogExit();
        }


        private void UpdateReportStatus(GingerEx.Utilities.ResultInfo resultInfo)
        {
            if (!string.IsNullOrEmpty(resultInfo.Message))
            {
                // Called from the worker thread, so the update is posted to the window's
                // dispatcher at Background priority; a null or empty message keeps the previous
                // text.
                this.BeginInvoke(new Action(() => { tbMsg.Text = resultInfo.Message; }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateStatusInfo(PlannerAddIn.BE.StatusInfo statusInfo)
        {
            if (!string.IsNullOrEmpty(statusInfo.StatusMessage))
            {
                this.BeginInvoke(new Action(() => { tbMsg.Text = statusInfo.StatusMessage; }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
    }
}
