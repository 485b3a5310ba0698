/*
 * A dialog that collects an AD domain name, a DC server name and optional credentials, and on
 * Update validates them, checks that the server can be reached, authenticates against the scope
 * and then saves it. The window then closes with a true dialog result. SetDomainDetails prefills
 * the fields from an existing scope and switches the caption and title to edit mode. The username
 * and password boxes are enabled only while the authentication checkbox is ticked.
 * CheckAuthenticationControls re-syncs them at construction, after prefill and on each checkbox
 * click.
 */
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex.UtilityUI;
using MahApps.Metro.Controls;
using System.Windows;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ADConfigWiz.xaml
    /// </summary>
    public partial class ADConfigWin : MetroWindow
    {
        public ADConfigWin()
        {
            InitializeComponent();
            // Matches the credential boxes to whatever initial checkbox state the XAML sets.
            CheckAuthenticationControls();
        }

        public void SetDomainDetails(ScopeConfig domainDetail)
        {
            this.tbDomainName.Text = domainDetail.OrganizationName;
            this.tbDCName.Text = domainDetail.DCName;
            // Both values are needed to tick the box. For example, a stored username with an empty
            // password leaves the box unchecked and both credential fields blank.
            if (!string.IsNullOrEmpty(domainDetail.UserName) && !string.IsNullOrEmpty(domainDetail.Password))
            {
                tbUsername.Text = domainDetail.UserName;
                tbPassword.Password = domainDetail.Password;
                cbAuthentication.IsChecked = true;
            }
            else
            {
                cbAuthentication.IsChecked = false;
            }
            // Runs after IsChecked is set in code, because that assignment does not raise the
            // checkbox's Click handler.
            CheckAuthenticationControls();
            tbUpdateText.Text = "Update";
            Title = "Edit AD Domain";
        }

        /// <summary>
        /// Validation, connection check and authentication run in that order, and each later step
        /// runs only if the earlier one succeeds. A failure shows the message text that the failing
        /// call filled in and keeps the dialog open.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            ScopeConfig scopeDetail = GetScopeDetail();
            if (scopeDetail != null)
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                if (PSRunspaceUtil.CheckADServerConnection(scopeDetail, ref message))
                {
                    // Organization name, DC name and user name are passed by ref, so any values
                    // the call writes back are the ones Save stores.
                    if (CheckADAuthentication.IsAuthenticatedADScope(ref scopeDetail.OrganizationName, ref scopeDetail.DCName, ref scopeDetail.UserName, scopeDetail.Password, ref message))
                    {
                        ScopeConfig.Save(scopeDetail);
                        Cursor = System.Windows.Input.Cursors.Arrow;
                        // Setting DialogResult on a modally shown WPF window closes it.
                        DialogResult = true;
                    }
                    else
                    {
                        Cursor = System.Windows.Input.Cursors.Arrow;
                        System.Windows.MessageBox.Show(message, "AD Domain Connection", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(message, "AD Domain Configure Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Resets the cursor on every path after a non-null scope, including a failed
                // connection check, where no earlier reset happens.
                Cursor = System.Windows.Input.Cursors.Arrow;
            }

        }

        /// <summary>
        /// Shows a message and returns null at the first empty required field. Credentials are
        /// copied only when authentication is ticked, so otherwise UserName and Password keep the
        /// new object's defaults.
        /// </summary>
        private ScopeConfig GetScopeDetail()
        {
            ScopeConfig scopeDetail = new ScopeConfig();
            scopeDetail.OrganizationName = tbDomainName.Text;
            scopeDetail.DCName = tbDCName.Text;
            scopeDetail.ScopeType = ScopeType.AD;

            if (string.IsNullOrEmpty(tbDomainName.Text))
            {
                System.Windows.MessageBox.Show("AD Domain Name cannot be empty.", "Validation required", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            if (string.IsNullOrEmpty(tbDCName.Text))
            {
                System.Windows.MessageBox.Show("DC Server Domain Name cannot be empty.", "Validation required", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            if (cbAuthentication.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(tbUsername.Text))
                {
                    System.Windows.MessageBox.Show("Username cannot be empty.", "Validation required", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                if (string.IsNullOrEmpty(tbPassword.Password))
                {
                    System.Windows.MessageBox.Show("Password cannot be empty.", "Validation required", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }

                scopeDetail.UserName = tbUsername.Text;
                scopeDetail.Password = tbPassword.Password;
            }
            return scopeDetail;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cbAuthentication_Click(object sender, RoutedEventArgs e)
        {
            CheckAuthenticationControls();
        }

        private void CheckAuthenticationControls()
        {
            tbUsername.IsEnabled = cbAuthentication.IsChecked.Value;
            tbPassword.IsEnabled = cbAuthentication.IsChecked.Value;
        }

        private void AdPsRemot_Click(object sender, RoutedEventArgs e)
        {
            // The help text is loaded from a file in an AD subfolder beside the executing path.
            HelpTextControl helpText = new HelpTextControl(System.IO.Path.Combine(StringResolver.ExecutingPath, @"AD\Enable-PSRemotingForAds.txt"));
            helpText.ShowDialog();
        }
    }
}
