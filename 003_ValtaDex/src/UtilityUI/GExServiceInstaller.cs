/*
 * Shows whether the service named in Common is installed and running, and offers the matching
 * action: install, start or uninstall. CheckServiceStatus reads the service state, and
 * SetServiceStatus relabels the two buttons and stores the action in each button's Tag. The click
 * handlers read that Tag to decide what to do, then call CheckServiceStatus again so the labels
 * follow the new state.
 */
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using GingerEx.Utilities;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for GExServiceInstaller.xaml
    /// </summary>
    public partial class GExServiceInstaller : MetroWindow
    {
        static bool isServiceInstalled;

        public GExServiceInstaller()
        {
            InitializeComponent();
            lbService.Text = Common.ServiceDisplayName;
        }

        /// <summary>
        /// Must be called after construction to set labels and tags, because the constructor fills
        /// in only the service name.
        /// </summary>
        public void CheckServiceStatus()
        {
            if (ServiceUtility.IsServiceInstalled(Common.ServiceName))
            {
                ServiceController sc = new ServiceController(Common.ServiceName);

                // Only Running and Stopped relabel the window; any other state, such as a pending
                // start, leaves the previous labels in place.
                switch (sc.Status)
                {
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        SetServiceStatus(sc.Status.ToString());
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        SetServiceStatus(sc.Status.ToString());
                        break;
                }
            }
            else
            {
                SetServiceStatus("Not Installed");
            }
        }

        /// <summary>
        /// Expects the strings "Not Installed", "Stopped" or "Running", matched without regard to
        /// case; any other string changes nothing.
        /// </summary>
        private void SetServiceStatus(string status)
        {
            if (status.Equals("Not Installed", StringComparison.OrdinalIgnoreCase))
            {
                lbStatusDetail.Text = "Not installed on this machine";
                btnInstall.Tag = "Install";
                tbInstall.Text = "Install";
                imgInstall.Source = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.add);
                btnCancel.Tag = "Close";
                tbCancel.Text = "Close";
            }
            else if (status.Equals("Stopped", StringComparison.OrdinalIgnoreCase))
            {
                lbStatusDetail.Text = "Installed but not Running";
                btnInstall.Tag = "Start";
                tbInstall.Text = "Start";
                imgInstall.Source = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.refresh);
                // The Tag text "UINstallService" must match the check in btnCancel_Click, apart
                // from case.
                btnCancel.Tag = "UINstallService";
                tbCancel.Text = "UINstallService";
            }
            else if (status.Equals("Running", StringComparison.OrdinalIgnoreCase))
            {
                lbStatusDetail.Text = "Installed and Running";
                btnInstall.Tag = "Close";
                tbInstall.Text = "Close";
                imgInstall.Source = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.Ok);
                btnCancel.Tag = "UINstallService";
                tbCancel.Text = "UINstallService";
            }
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // The Tag set by SetServiceStatus picks the action; "Close" only shuts the window.
            string btnTag = (sender as Button).Tag.ToString();
            if (btnTag.Equals("Install", StringComparison.OrdinalIgnoreCase))
            {
                // The install runs only when CheckUAC returns true; otherwise nothing changes.
                if (SchedulerApi.CheckUAC("install"))
                {
                    SchedulerApi.InstallService();
                    CheckServiceStatus();
                }
            }
            else if (btnTag.Equals("Close", StringComparison.OrdinalIgnoreCase))
            {
                this.Close();
            }
            else if (btnTag.Equals("Start", StringComparison.OrdinalIgnoreCase))
            {
                if (SchedulerApi.CheckUAC("start"))
                {
                    SchedulerApi.StartService();
                    CheckServiceStatus();
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Only the uninstall tag triggers an action; "Close" or a missing tag closes the
            // window with a false dialog result.
            if (btn.Tag != null && btn.Tag.ToString().Equals("UINstallService", StringComparison.OrdinalIgnoreCase))
            {
                if (SchedulerApi.CheckUAC("uninstall"))
                {
                    SchedulerApi.UnInstallService();
                    CheckServiceStatus();
                }
            }
            else
            {
                this.DialogResult = false;
                this.Close();
            }
        }

    }
}
