#pragma warning disable

using GingerEx;
using GingerEx.GExManager;
using GingerEx.Settings;
using ValtaDex.UtilityUI;
using GingerEx.Utilities;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for HybridConfig.xaml
    /// </summary>
    public partial class HybridConfig : MetroWindow
    {
        /// <summary>
        /// Control states are derived from the checkbox values, so they are applied only after the
        /// visual tree exists.
        /// </summary>
        public HybridConfig()
        {
            InitializeComponent();

            // The credentials checkbox starts unchecked, so the username, password and basic-auth
            // controls start disabled until the user ticks it.
            CheckAuthenticationControls();
            ///To ensure setting value in case user dont click root
            cbIsBasicAuthentication.IsChecked = true;
        }
        /// <summary>
        /// this is method to fill configurements details in the form if details are saved earlier
        /// </summary>
        /// <param name="serverDetail">this object is used to check config details if any earlier stored</param>
        public void SetConfigDetails(ScopeConfig serverDetail)
        {
            tbGCServer.Text = serverDetail.GlobalCatalogServer;
            // Credentials are restored only when both the user name and the password are stored.
            // If either is empty, the credentials box stays unchecked and the stored half is not
            // shown.
            if (!string.IsNullOrEmpty(serverDetail.UserName) && !string.IsNullOrEmpty(serverDetail.Password))
            {
                tbUsername.Text = serverDetail.UserName;
                tbPassword.Password = serverDetail.Password;
                cbAuthentication.IsChecked = true;
            }
            else
            {
                cbAuthentication.IsChecked = false;
            }
            cbUseProxy.IsChecked = serverDetail.IsUseProxy;
            cbExchServer.Text = serverDetail.ExchangeServer;
            cbIsBasicAuthentication.IsChecked = serverDetail.IsBasicAuthentication;
            tbOfficeUser.Text = serverDetail.Office365Account;
            tbOfficePwd.Password = serverDetail.Office365Password;
            // Setting IsChecked from code does not raise Click, so the enabled states must be
            // refreshed here by hand.
            CheckAuthenticationControls();
            tbUpdateText.Text = "Add";
            Title = "Add Hybrid Configurations";
        }
        /// <summary>
        /// method to disable\Enable Basic authentication check box
        /// </summary>
        private void CheckAuthenticationControls()
        {
            tbUsername.IsEnabled = cbAuthentication.IsChecked.Value;
            tbPassword.IsEnabled = cbAuthentication.IsChecked.Value;
            cbIsBasicAuthentication.IsEnabled = cbAuthentication.IsChecked.Value;
        }
        /// <summary>
        /// event to close the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// event to save configuration if validation works fine
        ///validation for AD server, O365 Accounts and Exchange(User credentials)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string reason = string.Empty;
            // A null result means a message about the directory fields has already been shown, so
            // nothing more is reported.
            ScopeConfig serverDetail = GetExchangeConfig();
            if (serverDetail != null)
            {
                //check Exchange server
                if (string.IsNullOrEmpty(cbExchServer.Text))
                {
                    MessageBox.Show("Please load Exchange serevr or select one.", "System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Text is used rather than SelectedItem, so a server typed into the editable box
                // is accepted the same as one loaded from the list.
                serverDetail.ExchangeServer = cbExchServer.Text;

                //check Office365 credentails
                if (string.IsNullOrEmpty(tbOfficeUser.Text.Trim()))
                {
                    MessageBox.Show("Please enter Office365 account.", "System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (string.IsNullOrEmpty(tbOfficePwd.Password))
                {
                    MessageBox.Show("Please enter Office365 password.", "System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                serverDetail.Office365Account = tbOfficeUser.Text.Trim();
                serverDetail.Office365Password = tbOfficePwd.Password;

                Cursor = Cursors.Wait;
                //check AD
                if (CheckADAuthentication.IsAuthenticatedExchScope(ref serverDetail, out reason))
                {
                    //check Exchange server connection               
                    if (PSRunspaceUtil.CheckExchangeServerConnection(serverDetail, ref reason))
                    {
                        //Check office365 connection
                        if (PSRunspaceUtil.CheckOffice365Connection(ref serverDetail, ref reason))
                        {
                            // Settings are saved only after all three connections succeed. Setting
                            // DialogResult closes the dialog with a true result.
                            ScopeConfig.Save(serverDetail);
                            Cursor = Cursors.Arrow;
                            DialogResult = true;
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;
                            MessageBox.Show(reason, "Office365 connection failed.", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show(reason, "Exchange Connection failed.", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show(reason, "Active Directory connection failed.", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // This resets the cursor on every path that reaches here, including the directory
                // and Exchange failure paths, which do not reset it themselves.
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// method to get all configuration entered in form
        /// user details, config serverDetail
        /// </summary>
        /// <returns>config object</returns>
        private ScopeConfig GetExchangeConfig()
        {
            ScopeConfig serverDetail = null;

            //Validate GCserver
            if (string.IsNullOrEmpty(tbGCServer.Text))
            {
                MessageBox.Show("Please enter GC server.", "System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                return serverDetail;
            }

            serverDetail = new ScopeConfig() { GlobalCatalogServer = tbGCServer.Text };

            // Proxy, basic authentication and the external scope type are copied only when
            // credentials are used. Otherwise they keep the defaults of a new ScopeConfig.
            if (cbAuthentication.IsChecked.Value)
            {
                //Check user details
                if (string.IsNullOrEmpty(tbUsername.Text.Trim()))
                {
                    MessageBox.Show("Please enter username.", "System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                if (string.IsNullOrEmpty(tbPassword.Password))
                {
                    MessageBox.Show("Please enter password.","System Configurations", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }

                serverDetail.UserName = tbUsername.Text.Trim();
                serverDetail.Password = tbPassword.Password;
                serverDetail.IsBasicAuthentication = cbIsBasicAuthentication.IsChecked.Value;
                serverDetail.IsUseProxy = cbUseProxy.IsChecked.Value;
                serverDetail.ScopeType = ScopeType.External;
            }
            return serverDetail;
        }
        /// <summary>
        /// Event to disable\Enable Basic Authentication
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAuthentication_Click(object sender, RoutedEventArgs e)
        {
            CheckAuthenticationControls();
        }
        /// <summary>
        /// method to call pop up for step to add remote powershell steps
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PsRemot_Click(object sender, RoutedEventArgs e)
        {
            ConnectRemotePowershellHelp();
        }
        /// <summary>
        /// method to connect remote powershell pop up with details\help content in XML
        /// </summary>
        private void ConnectRemotePowershellHelp()
        {
            HelpTextControl helpContorl = new HelpTextControl(
                Path.Combine(StringResolver.ExecutingPath, @"Configurations\HybridConfiguration.xml")
                );

            helpContorl.ShowDialog();
        }
        /// <summary>
        /// event to load exchange servers from GC on click event of button
        /// if all configs are added successfully
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btLoadExchServers_Click(object sender, RoutedEventArgs e)
        {
            // Loading reuses the same field checks as saving, so the global catalog server and any
            // enabled credentials must be filled in first.
            ScopeConfig config = GetExchangeConfig();
            if (config != null)
            {
                try
                {
                    Cursor = Cursors.Wait;
                    List<string> exchangeConfigs = GingerExReporter.GetAllExchangeServers(config);
                    // The list is cleared only after the query returns, so a failed load leaves
                    // the previous entries in place.
                    cbExchServer.Items.Clear();
                    foreach (string item in exchangeConfigs)
                    {
                        cbExchServer.Items.Add(item);
                    }
                    // The first server is selected, which fills the editable text. An empty result
                    // leaves the current text unchanged.
                    if (exchangeConfigs.Count > 0)
                    {
                        cbExchServer.SelectedIndex = 0;
                    }
                    Cursor = Cursors.Arrow;
                }
                catch (Exception ex)
                {
                    Cursor = Cursors.Arrow;
                    Tracer.LogException(ex);
                    MessageBox.Show(ex.Message, "Active Directory connection failed.", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
