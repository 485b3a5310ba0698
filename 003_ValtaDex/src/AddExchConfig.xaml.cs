/*
 * A WPF dialog that collects an Exchange setup configuration: a global catalog server, optional
 * credentials with a basic-authentication flag, and an Exchange server picked from a list the
 * dialog can load. GetExchangeConfig checks the form fields and builds a ScopeConfig, and both the
 * load-servers button and the add button reuse it. The add button then checks directory
 * authentication and the Exchange connection before saving and closing with DialogResult true. To
 * edit an existing entry, callers call SetServerDetails after construction, which refills the
 * fields and renames the window for an update.
 */
using GingerEx.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for AddExchConfig.xaml
    /// </summary>
    public partial class AddExchConfig : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// These two lists are created in code rather than declared in XAML, and SetServerDetails
        /// fills them with the transport and client access servers of a loaded config.
        /// </summary>
        private ListBox lstTS = new ListBox();
        private ListBox lstCAS = new ListBox();
        public AddExchConfig()
        {

            InitializeComponent();
            // Basic authentication starts checked, and the next call matches the credential
            // controls to the authentication checkbox's initial state.
            this.cbIsBasicAuthentication.IsChecked = true;
            CheckAuthenticationControls();
        }

        private void CheckAuthenticationControls()
        {
            // IsChecked is a nullable bool, so reading Value assumes the checkbox is never left
            // indeterminate.
            this.tbUsername.IsEnabled = this.cbAuthentication.IsChecked.Value;
            this.tbPassword.IsEnabled = this.cbAuthentication.IsChecked.Value;
            this.cbIsBasicAuthentication.IsEnabled = this.cbAuthentication.IsChecked.Value;
        }
        public void SetServerDetails(ScopeConfig serverDetail)
        {
            this.tbGCServer.Text = serverDetail.GlobalCatalogServer;
            // Credentials are restored only when both the user name and the password are
            // non-empty; otherwise authentication is unchecked and the credential text boxes keep
            // their current contents.
            if (!string.IsNullOrEmpty(serverDetail.UserName) && !string.IsNullOrEmpty(serverDetail.Password))
            {
                this.tbUsername.Text = serverDetail.UserName;
                this.tbPassword.Password = serverDetail.Password;
                this.cbAuthentication.IsChecked = true;
            }
            else
            {
                this.cbAuthentication.IsChecked = false;
            }
            // Only the combo box text is set here, because its item list is filled solely by
            // btLoadExchServers_Click.
            this.cbExchServer.Text = serverDetail.ExchangeServer;

            SetServers(lstTS, serverDetail.TransportServers);
            SetServers(lstCAS, serverDetail.ClientAccessServers);
            this.cbIsBasicAuthentication.IsChecked = serverDetail.IsBasicAuthentication;
            // This call runs again because setting IsChecked in code does not raise the Click
            // event, so without it the credential fields would not follow the restored state.
            CheckAuthenticationControls();
            this.tbUpdateText.Text = "Update Exchange Setup Configurations";
            this.Title = "Update Exchange Setup Configurations";
        }

        private void SetServers(ListBox lstBox, List<string> servers)
        {
            // Clearing first keeps repeated calls from piling up entries, and the first server is
            // selected only when the list is non-empty.
            lstBox.Items.Clear();
            foreach (string server in servers)
            {
                lstBox.Items.Add(server);
            }
            if (servers.Count > 0)
            {
                lstBox.SelectedIndex = 0;
            }
        }

        private void cbAuthentication_Click(object sender, RoutedEventArgs e)
        {
            CheckAuthenticationControls();
        }        

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string result = string.Empty;
            // GetExchangeConfig shows its own message and returns null when input is missing, so
            // nothing else happens in that case.
            ScopeConfig scopeConfig = GetExchangeConfig();
            if (scopeConfig != null)
            {
                if (string.IsNullOrEmpty(this.cbExchServer.Text))
                {
                    MessageBox.Show("Please select Exchange Server", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                scopeConfig.ExchangeServer = this.cbExchServer.Text;
                Cursor = Cursors.Wait;
                // The global catalog server and organization name are passed by ref, so the check
                // can rewrite those fields before the config is saved, and result receives the
                // text shown if it fails.
                if (CheckADAuthentication.IsAuthenticatedExchScope(ref scopeConfig.GlobalCatalogServer, scopeConfig.UserName, scopeConfig.Password, ref scopeConfig.OrganizationName, ref result))
                {
                    if (GingerEx.GExManager.PSRunspaceUtil.CheckExchangeServerConnection(scopeConfig, ref result))
                    {
                        ScopeConfig.Save(scopeConfig);
                        Cursor = Cursors.Arrow;
                        // Setting DialogResult closes a window opened with ShowDialog and reports
                        // success to the caller.
                        DialogResult = true;
                    }
                    else
                        MessageBox.Show(result, "Login failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    MessageBox.Show(result, "Login failed", MessageBoxButton.OK, MessageBoxImage.Error);
                // This puts the cursor back on both failure branches; on success it was already
                // reset before the dialog closed.
                Cursor = Cursors.Arrow;
            }
        }

        private GingerEx.Settings.ScopeConfig GetExchangeConfig()
        {
            GingerEx.Settings.ScopeConfig scopeConfig = null;
            if (string.IsNullOrEmpty(this.tbGCServer.Text))
            {
                MessageBox.Show("Please specify Global Catalog Server", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                return scopeConfig;
            }

            scopeConfig = new GingerEx.Settings.ScopeConfig();

            scopeConfig.GlobalCatalogServer = this.tbGCServer.Text;


            // When authentication is off, UserName, Password and IsBasicAuthentication keep
            // whatever defaults ScopeConfig gives them.
            if (this.cbAuthentication.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(this.tbUsername.Text))
                {
                    MessageBox.Show("Please specify User Name", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                if (string.IsNullOrEmpty(this.tbPassword.Password))
                {
                    MessageBox.Show("Please specify Password", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }

                scopeConfig.UserName = this.tbUsername.Text.Trim();
                scopeConfig.Password = this.tbPassword.Password;

                scopeConfig.IsBasicAuthentication = this.cbIsBasicAuthentication.IsChecked.Value;
            }

            return scopeConfig;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void btLoadExchServers_Click(object sender, RoutedEventArgs e)
        {
            GingerEx.Settings.ScopeConfig scopeConfig = GetExchangeConfig();
            if (scopeConfig != null)
            {
                try
                {
                    Cursor = Cursors.Wait;
                    // The combo box is refilled only after the query returns, so a failed query
                    // leaves the previous list in place.
                    List<string> exchServers = GingerEx.GingerExReporter.GetAllExchangeServers(scopeConfig);
                    this.cbExchServer.Items.Clear();
                    foreach (string server in exchServers)
                    {
                        cbExchServer.Items.Add(server);
                    }
                    if (exchServers.Count > 0)
                    {
                        this.cbExchServer.SelectedIndex = 0;
                    }
                    Cursor = Cursors.Arrow;
                }
                catch (Exception ex)
                {
                    // Any failure while loading resets the cursor, logs the exception and shows
                    // its message.
                    Cursor = Cursors.Arrow;
                    ElreVan.Utilities.Tracer.LogException(ex);
                    MessageBox.Show(ex.Message, "Login failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void PsRemot_Click(object sender, RoutedEventArgs e)
        {
            this.ConnectRemotePowershellHelp();
        }
        private void ConnectRemotePowershellHelp()
        {
            // The help text is read from a file located relative to the executing path.
            ValtaDex.UtilityUI.HelpTextControl helpTextControl = new ValtaDex.UtilityUI.HelpTextControl(Path.Combine(GingerEx.Utilities.StringResolver.ExecutingPath, "Connect to Remote PowerShell.txt"));
            helpTextControl.ShowDialog();
        }
    }
}
