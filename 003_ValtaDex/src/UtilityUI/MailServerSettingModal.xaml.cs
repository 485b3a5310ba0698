/*
 * Edits the full mail server settings: the dialog loads the stored values, Save validates and
 * writes them through MailServerSettings.Save, and Test sends a trial mail in the background. Test
 * builds an SMTPMailClient into the shared client field on the UI thread. A BackgroundWorker's
 * DoWork then sends with that client and returns a status string, which RunWorkerCompleted shows
 * in lbTestStatus. The three buttons stay disabled from the start of a test until it finishes, so
 * Save, Cancel or a second test cannot run during the send. Save and Test share
 * ValidiateParameters, which shows its own messages and focuses the field at fault.
 */
using GingerEx.Settings;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace ValtaDex.UtilityUI
{
    public partial class MailServerSettingModal : MetroWindow
    {
        /// <summary>
        /// Set by btTest_Click before the worker starts and then used from the worker thread in
        /// BgwSendMail_DoWork; each test replaces it.
        /// </summary>
        SMTPMailClient client;
        public MailServerSettingModal()
        {
            Tracer.LogEntrace();
            InitializeComponent();
            InitializeDlg();
            // The status line stays hidden until a test is started.
            lbTestStatus.Visibility = Visibility.Collapsed;
            cbServer.Focus();
            Tracer.LogExit();
        }

        public void InitializeDlg()
        {
            Tracer.LogEntrace();

            MailServerSettings msSettings = MailServerSettings.Load();
            tbUserName.Text = msSettings.UserName;
            tbPassword.Password = msSettings.Password;
            nudPort.Value = msSettings.Port;
            nudTimeOut.Value = msSettings.TimeOut;
            cbssl.IsChecked = msSettings.UseSSL;
            cbHighPriority.IsChecked = msSettings.isHighPriority;
            // The server list gets only the stored name; with none stored the combo box starts
            // empty, and its Text is what validation and save read.
            if (!string.IsNullOrEmpty(msSettings.ServerName))
            {
                cbServer.Items.Add(msSettings.ServerName);
                cbServer.SelectedIndex = 0;
            }
            Tracer.LogExit();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if (ValidiateParameters())
            {
                if (nudTimeOut.Value == null)
                {
                    MessageBox.Show("Please provide the TimeOut!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                    nudTimeOut.Focus();
                    Tracer.LogExit("Please provide the TimeOut!");
                    return;
                }
                // Both number boxes are known to have a value here, since validation checks the
                // port and the check above covers the timeout.
                MailServerSettings msSettings = new MailServerSettings() { UserName = tbUserName.Text, Password = tbPassword.Password, Port = nudPort.Value.Value, ServerName = cbServer.Text.ToString(), UseSSL = cbssl.IsChecked.Value, TimeOut = nudTimeOut.Value.Value, isHighPriority = cbHighPriority.IsChecked.Value };
                MailServerSettings.Save(msSettings);

                // DialogResult is set to true, which closes the window, so the caller's ShowDialog
                // returns true after a save.
                DialogResult = true;
            }
            else
            {
                Tracer.LogExit("Validation failed.");
                return;
            }
            Tracer.LogExit();
        }

        private void btTest_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if (ValidiateParameters())
            {
                lbTestStatus.Visibility = Visibility.Visible;
                lbTestStatus.Text = "Please wait..";

                DisableButtons();

                string server = cbServer.Text.Trim();
                // Validation has already rejected a null port, so Value has text to parse; for
                // example a value of 587 gives "587".
                int port = int.Parse(nudPort.Value.ToString());
                string userName = tbUserName.Text.Trim();
                // Both user name and password are trimmed for the test, while Save stores the
                // password as typed.
                string password = tbPassword.Password.Trim();
                string toReceipientEmail = "tempEmail@company.example";
                string from = "mailsender@company.example";
                client = new SMTPMailClient(userName, password, server, port, toReceipientEmail, from, cbssl.IsChecked.Value);
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += BgwSendMail_DoWork;
                bgw.RunWorkerCompleted += BgwSendMail_RunWorkerCompleted;
                // The user name is the worker's argument, and DoWork passes it to SendMail as the
                // sender address.
                bgw.RunWorkerAsync(userName);
            }
            else
            {
                Tracer.LogExit("Validation failed.");
                return;
            }
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no controls. It always sets e.Result to a string,
        /// either the success text or the exception message, so the completion handler always has a
        /// status to show.
        /// </summary>
        private void BgwSendMail_DoWork(object sender, DoWorkEventArgs e)
        {
            string retMsg = string.Empty; ;
            try
            {
                string fromEmailId = e.Argument as string;
                client.SendMail(fromEmailId);
                client.Dispose();
                retMsg = "Mail sent successfully.";
                Tracer.LogExit("Mail sent successfully.");
            }
            catch (Exception ex)
            {
                retMsg = ex.Message;
                Tracer.LogException(ex);
            }
            e.Result = retMsg;
        }

        /// <summary>
        /// Raised back on the UI thread because the worker was started from it, which lets it
        /// update the label and re-enable the buttons.
        /// </summary>
        private void BgwSendMail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string retMsg = e.Result as string;
            lbTestStatus.Text = retMsg;
            EnableButtons();
        }

        private void DisableButtons()
        {
            btTest.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;
        }

        private void EnableButtons()
        {
            btTest.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnCancel.IsEnabled = true;
        }

        /// <summary>
        /// Checks the server, user name, port and then the mail format, in that order, and stops at
        /// the first failure. The format check can still pass if the user accepts an address that
        /// does not match.
        /// </summary>
        private bool ValidiateParameters()
        {
            Tracer.LogEntrace();

            if (string.IsNullOrEmpty(cbServer.Text.Trim()))
            {
                MessageBox.Show("Please provide the Server Name!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                cbServer.Focus();
                Tracer.LogExit("Please provide the Server Name!");
                return false;
            }
            if (string.IsNullOrEmpty(tbUserName.Text.Trim()))
            {
                MessageBox.Show("Please provide the UserName!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                tbUserName.Focus();
                Tracer.LogExit("Please provide the UserName!");
                return false;
            }
            if (nudPort.Value == null)
            {
                MessageBox.Show("Please provide the Port!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                nudPort.Focus();
                Tracer.LogExit("Please provide the Port!");
                return false;
            }

            if (!IsValidMailID(tbUserName.Text.Trim()))
            {
                tbUserName.Focus();
                Tracer.LogExit("Invalid MailID");
                return false;
            }
            Tracer.LogExit();
            return true;
        }

        public static bool IsValidMailID(string mailAddress)
        {
            Tracer.LogEntrace(mailAddress);
            bool isValid = true;
            Regex rg = new Regex(@"^([\w\.]+)@([\w\-]+)((\.(\w){2,3})+)$");
            if (string.IsNullOrEmpty(mailAddress) || !rg.IsMatch(mailAddress))
            {
                if (MessageBox.Show("Email is not valid, Do you want to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    isValid = true;
                }
                else
                {
                    isValid = false;
                }
            }
            Tracer.LogExit(isValid);
            return isValid;
        }
    }
}
