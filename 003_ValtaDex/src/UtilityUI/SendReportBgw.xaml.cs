/*
 * Sends a report by mail on a BackgroundWorker behind a small progress window. Loading the window
 * starts the worker, which builds the report as a mail body, an attachment or both, connects to
 * the mail server and mails each recipient in turn. Status text goes back to the UI thread through
 * Dispatcher calls. The worker keeps each recipient's outcome and any overall error in fields. The
 * completion handler reads these on the UI thread to close the window, show one message and, when
 * stored server settings are in use, record the last-run status.
 */
using ElreVan.Utilities;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using GingerEx.Utilities;
using GingerEx.Settings;
using MahApps.Metro.Controls;

namespace ValtaDex.UtilityUI
{
    public partial class SendReportBgw : MetroWindow
    {
        SendReportStatusDelegate sendReportStatusDelegate;
        ThisSettingsDelegate thisSettings;
        SendReportDetails sendReportDetails;
        BackgroundWorker bgw1;
        DataTable dataToSend;
        /// <summary>
        /// Holds the outcome per recipient address: "1" when the mail went, else its error message;
        /// a repeated address keeps only its last outcome.
        /// </summary>
        Dictionary<string, string> lastRunStatus = new Dictionary<string, string>();
        /// <summary>
        /// Set only by the outer catch in DoWork, for failures outside the per-recipient loop, such
        /// as report generation or the server connection.
        /// </summary>
        string errorMsg = string.Empty;
        /// <summary>
        /// window constructor
        /// </summary>
        public SendReportBgw(DataTable reportdata, SendReportDetails senddetails)
        {
            Tracer.LogEntrace();
            InitializeComponent();
            // Cancellation support is enabled so btnCancel_Click can call CancelAsync; the worker
            // is started from MetroWindow_Loaded, not here.
            bgw1 = new BackgroundWorker();
            dataToSend = reportdata;
            sendReportDetails = senddetails;
            bgw1.DoWork += new DoWorkEventHandler(Bgw1_DoWork);
            bgw1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw1_RunWorkerCompleted);
            bgw1.WorkerSupportsCancellation = true;
            Tracer.LogExit();
        }

        private void Bgw1_DoWork(object sender, DoWorkEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SendReportUtil sendReportUtil = new SendReportUtil(sendReportDetails, dataToSend);
                // DoWork runs off the UI thread, so status and progress updates are queued to the
                // window's Dispatcher instead of touching controls directly.
                Dispatcher.BeginInvoke(this.sendReportStatusDelegate, "Please Wait...  Generating report");
                Dispatcher.BeginInvoke(this.thisSettings);

                // Cancellation is checked once before the report is generated and again before
                // each recipient; a send already in progress is not interrupted.
                if (!bgw1.CancellationPending)
                {
                    Tracer.Log("IsSendReportAsMailBody : ", sendReportDetails.IsSendReportAsMailBody);
                    if (sendReportDetails.IsSendReportAsMailBody)
                    {
                        sendReportUtil.GenerateReportsWithMailBody();
                    }

                    Tracer.Log(" Isreportasattchmnt : ", sendReportDetails.IsSendReportAsAttachement);
                    if (sendReportDetails.IsSendReportAsAttachement)
                    {
                        sendReportUtil.GenerateReportsAsFile();
                    }

                    Tracer.Log("Count of EmailID to send : ", sendReportDetails.MailIDList.Count);
                    if (sendReportDetails.MailIDList.Count > 0)
                    {
                        // Connecting and attaching the generated file happen once for all
                        // recipients; an exception here skips the loop and lands in the outer
                        // catch, so only errorMsg is set.
                        sendReportUtil.ConnectMailServer();

                        if (sendReportDetails.IsSendReportAsAttachement)
                        {
                            sendReportUtil.AddAttachmentFile();
                        }

                        // A fresh dictionary, so only this run's outcomes reach the completion
                        // handler.
                        lastRunStatus = new Dictionary<string, string>();

                        for (int i = 0; i < sendReportDetails.MailIDList.Count; i++)
                        {
                            if (bgw1.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }

                            Dispatcher.BeginInvoke(this.sendReportStatusDelegate, "Please Wait...  Sending email to (" + sendReportDetails.MailIDList[i] + ")");

                            // A failure for one address is recorded and the loop goes on; for
                            // example, if addresses a and b are sent and only b fails, the
                            // dictionary holds a as "1" and b as the exception message.
                            try
                            {
                                sendReportUtil.SendReports(sendReportDetails.MailIDList[i], sendReportDetails.IsSendReportAsAttachement);
                                lastRunStatus[sendReportDetails.MailIDList[i]] = "1";
                            }
                            catch (Exception ex)
                            {
                                Tracer.LogCriticalInfo("Send report failed for Mail ID " + sendReportDetails.MailIDList[i]);
                                Tracer.LogException(ex);
                                lastRunStatus[sendReportDetails.MailIDList[i]] = ex.Message;
                            }
                        }
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                errorMsg = ex.Message;
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns. If any address has "1", the run counts as a
        /// success; otherwise the first failure message the dictionary yields is shown and stored.
        /// With no per-address outcomes, errorMsg decides; when it is empty too, for example with
        /// an empty address list, the success message is shown.
        /// </summary>
        private void Bgw1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tracer.LogEntrace();
            // After Cancel, e.Cancelled is true and no message is shown; btnCancel_Click has
            // already closed the window.
            if (!e.Cancelled)
            {
                this.Close();
                if (lastRunStatus.Keys.Count > 0)
                {
                    if (lastRunStatus.Values.Any(value => value.Equals("1")))
                    {
                        // SendReportModal leaves MailServerData null only when the stored server
                        // settings are used, so the stored last-run status is written only for
                        // those settings.
                        if (sendReportDetails.MailServerData == null)
                        {
                            MailServerSettings.UpdateLastRunStatus("1");
                        }
                        MessageBox.Show("Report emails are sent successfully.", "Send Report Mail Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (sendReportDetails.MailServerData == null)
                        {
                            MailServerSettings.UpdateLastRunStatus(lastRunStatus.Values.FirstOrDefault(value => !value.Equals("1")));
                        }
                        MessageBox.Show(lastRunStatus.Values.FirstOrDefault(value => !value.Equals("1")), "Problem with sending report", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else if (!string.IsNullOrEmpty(errorMsg))
                {
                    MessageBox.Show(errorMsg, "Problem with sending report", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MessageBox.Show("Report emails are sent successfully.", "Send Report Mail Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            Tracer.LogExit();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // Both delegates must exist before the worker starts, because DoWork posts them to the
            // Dispatcher at once.
            this.sendReportStatusDelegate = new SendReportStatusDelegate(SetInfo);
            this.thisSettings = new ThisSettingsDelegate(this.ProgressControlSettings);
            bgw1.RunWorkerAsync();
            Tracer.LogExit();
        }

        private delegate void SendReportStatusDelegate(string message);
        private delegate void ThisSettingsDelegate();

        private void ProgressControlSettings()
        {
            Tracer.LogEntrace();
            this.tbInfo.Visibility = Visibility.Visible;
            this.progressBar1.Visibility = Visibility.Visible;
            Tracer.LogExit();
        }

        private void SetInfo(string message)
        {
            Tracer.LogEntrace(message);
            this.tbInfo.Text = message;
            Tracer.LogExit();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // CancelAsync only sets CancellationPending; the worker stops at its next check, and
            // closing the window here does not wait for it.
            bgw1.CancelAsync();
            this.Close();
            Tracer.LogExit();
        }
    }
}
