/*
 * Dialog that collects Office 365 account credentials and a proxy flag, then stores them as a
 * scope configuration. Fields are prefilled either by SetConfigDetail or, if the username is still
 * empty when the window loads, from the first saved Office 365 scope config. Save rejects an empty
 * username or password and builds a new ScopeConfig. It then tests the connection through
 * PSRunspaceUtil and persists the config and closes with DialogResult true only when that test
 * succeeds. On failure it shows the message the test returned, and Cancel closes with false.
 */
using MahApps.Metro.Controls;
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Linq;
using System.Management.Automation;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for Office365ConfigUI.xaml
    /// </summary>
    public partial class Office365ConfigUI : MetroWindow
    {
        public Office365ConfigUI()
        {
            InitializeComponent();
        }

        public void SetConfigDetail(ScopeConfig config)
        {
            // A null config leaves the fields untouched, so the load handler can still fill them
            // from saved settings.
            if (config != null)
            {
                tbUserName.Text = config.Office365Account;
                tbPassword.Password = config.Office365Password;
                cbUseProxy.IsChecked = config.IsUseProxy;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Either empty field stops the save before any connection attempt is made.
            if (string.IsNullOrEmpty(tbUserName.Text))
            {
                MessageBox.Show("Office365 Username should not empty.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                MessageBox.Show("Office365 Password should not empty.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The wait cursor covers the synchronous connection check below and is reset to Arrow
            // in both outcomes.
            this.Cursor = Cursors.Wait;
            var config = new ScopeConfig();
            // The organization name is derived from the username, so the two fields always come
            // from the same input.
            config.OrganizationName = StringResolver.GetDomainNameFromUserName(tbUserName.Text);
            config.ScopeType = ScopeType.Office365;
            config.Office365Account = tbUserName.Text.Trim();
            config.Office365Password = tbPassword.Password;
            config.IsUseProxy = cbUseProxy.IsChecked.Value;
            string messsge=string.Empty;
            // Config and message are passed by ref, so the check can update the config and supply
            // the error text; the config is saved only when it returns true.
            if (PSRunspaceUtil.CheckOffice365Connection(ref config, ref messsge))
            {
                this.Cursor = Cursors.Arrow;
                ScopeConfig.Save(config);
                // A true result closes the dialog and tells the caller the settings were saved.
                this.DialogResult = true;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show(messsge, "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Office365Config_Load(object sender, RoutedEventArgs e)
        {
            // The fields are loaded only when still empty, so values already set through
            // SetConfigDetail are not overwritten.
            if (string.IsNullOrEmpty(tbUserName.Text))
            {
                // Only the first saved Office 365 scope config is used; if none exists, the fields
                // stay blank.
                var conf = ScopeConfig.Load().Where(i => i.ScopeType == ScopeType.Office365).FirstOrDefault();
                if (conf != null)
                {
                    tbUserName.Text = conf.Office365Account;
                    tbPassword.Password = conf.Office365Password;
                    cbUseProxy.IsChecked = conf.IsUseProxy;
                }
            }
        }
    }
}
