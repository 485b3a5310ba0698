/*
 * Runs a modal dialog that collects SharePoint server credentials plus the SQL database details
 * behind that server. On Update, the SharePoint fields are validated, the host name is resolved,
 * and the server connection is tested. Only then are the SQL fields validated and tested, and only
 * if both tests pass is the config saved, kept in SavedScope and the dialog closed with a true
 * result. SetServerDetails pre-fills the fields from an existing config. The populate button asks
 * the server for its SQL connection string and splits it into the SQL fields.
 */
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using MahApps.Metro.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for SharePtConfigWin.xaml
    /// </summary>
    public partial class SharePtConfigWin : MetroWindow
    {
        /// <summary>The settings saved by Update, or null while none were.</summary>
        public ScopeConfig SavedScope { get; private set; }

        public SharePtConfigWin()
        {
            InitializeComponent();
            // Index 0 means SQL authentication and any other index Windows NT authentication, the
            // same mapping SetServerDetails and GetShareDBPointConfig use.
            cmbAuthMode.SelectedIndex = 0;
        }
        public void SetServerDetails(ScopeConfig serverDetail)
        {
            tbSPServer.Text = serverDetail.SharePointServer;
            // Credentials are copied only when both user name and password are non-empty;
            // otherwise both fields keep their current text.
            if (!string.IsNullOrEmpty(serverDetail.UserName) && !string.IsNullOrEmpty(serverDetail.Password))
            {
                tbUsername.Text = serverDetail.UserName;
                tbPassword.Password = serverDetail.Password;
            }

            // Without a DB config the SQL fields stay as they are and the combo stays at index 0.
            if (serverDetail.SharePointDBConfig != null)
            {
                tbSqlServerName.Text = serverDetail.SharePointDBConfig.ServerName;
                tbSqlDBName.Text = serverDetail.SharePointDBConfig.DatabaseName;
                tbSqlUserName.Text = serverDetail.SharePointDBConfig.UserName;
                cmbAuthMode.SelectedIndex = serverDetail.SharePointDBConfig.AuthenticationMode == SQLDBAuthenticationMode.SQLAuthentication ? 0 : 1;
                tbSqlPassword.Password = serverDetail.SharePointDBConfig.Password;
            }

            // Switches the button text and window title to the texts for editing saved settings.
            tbUpdateText.Text = Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsUpdateBtnText];
            this.Title = Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsTitle];
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Filled by the connection tests through ref and shown as the error message body.
            string resultText = string.Empty;

            ScopeConfig serverDetail = GetSharePointConfig();
            if (serverDetail != null)
            {
                this.Cursor = Cursors.Wait;
                // The resolved host name replaces both server and organisation name, so the saved
                // config carries it rather than the typed text.
                serverDetail.SharePointServer = serverDetail.OrganizationName = NetworkUtil.ResolveHostName(serverDetail.SharePointServer);

                // The SQL fields are validated only after the SharePoint test succeeds.
                if (PSRunspaceUtil.CheckSharePointServerConnection(serverDetail, ref resultText))
                {
                    SharePointDBDetail sqlDetail = GetShareDBPointConfig();
                    // A null here means GetShareDBPointConfig has already shown why, so the dialog
                    // stays open.
                    if (sqlDetail != null)
                    {
                        if (SharePointSettings.SharePtSQlDBTestConnection(sqlDetail, ref resultText))
                        {
                            serverDetail.SharePointDBConfig = sqlDetail;
                            // Reached only when both tests pass; setting DialogResult closes the
                            // modal window.
                            ScopeConfig.Save(serverDetail);
                            SavedScope = serverDetail;
                            this.Cursor = Cursors.Arrow;
                            DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(resultText, Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsSQLConnError1], MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(resultText, Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsConnError1], MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Restores the cursor on every failure path that leaves the window open.
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Checks server, user name and password in that order, shows the first failing message and
        /// returns null. Only the user name is trimmed: a server of three spaces passes, while "
        /// alice " is stored as "alice".
        /// </summary>
        private ScopeConfig GetSharePointConfig()
        {
            ScopeConfig SPConfig = null;

            if (String.IsNullOrEmpty(tbSPServer.Text))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidation1], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return SPConfig;
            }

            if (String.IsNullOrEmpty(tbUsername.Text.Trim()))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidation2], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return SPConfig;
            }

            if (String.IsNullOrEmpty(tbPassword.Password))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidation3], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return SPConfig;
            }

            SPConfig = new ScopeConfig();
            SPConfig.SharePointServer = tbSPServer.Text;
            SPConfig.OrganizationName = tbSPServer.Text;
            // OrganizationName starts as the typed server text; btnUpdate_Click overwrites it with
            // the resolved host name.
            SPConfig.ScopeType = ScopeType.SharePoint;
            SPConfig.UserName = tbUsername.Text.Trim();
            SPConfig.Password = tbPassword.Password;
            return SPConfig;
        }

        /// <summary>
        /// Checks follow the same pattern across four fields and return null after the first
        /// message. User name and password are required even when Windows NT authentication is
        /// chosen.
        /// </summary>
        private SharePointDBDetail GetShareDBPointConfig()
        {
            SharePointDBDetail sqlDBConfig = null;

            if (String.IsNullOrEmpty(tbSqlServerName.Text))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsSQLValidation1], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return sqlDBConfig;
            }

            if (String.IsNullOrEmpty(tbSqlDBName.Text))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsSQLValidation2], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return sqlDBConfig;
            }

            if (String.IsNullOrEmpty(tbSqlUserName.Text))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsSQLValidation3], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return sqlDBConfig;
            }

            if (String.IsNullOrEmpty(tbSqlPassword.Password))
            {
                MessageBox.Show(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsSQLValidation4], Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsValidationTitle], MessageBoxButton.OK, MessageBoxImage.Information);
                return sqlDBConfig;
            }

            sqlDBConfig = new SharePointDBDetail();
            sqlDBConfig.ServerName = tbSqlServerName.Text;
            sqlDBConfig.DatabaseName = tbSqlDBName.Text;
            sqlDBConfig.AuthenticationMode = cmbAuthMode.SelectedIndex == 0 ? SQLDBAuthenticationMode.SQLAuthentication : SQLDBAuthenticationMode.WindowsNTAuthentication;
            sqlDBConfig.UserName = tbSqlUserName.Text.Trim();
            sqlDBConfig.Password = tbSqlPassword.Password;
            return sqlDBConfig;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with a false result and leaves SavedScope unchanged.
            DialogResult = false;
        }
        private void RpShell_Click(object sender, RoutedEventArgs e)
        {
            // The help file path is the executing path joined with a configured relative path.
            ValtaDex.UtilityUI.HelpTextControl windowHelp = new ValtaDex.UtilityUI.HelpTextControl(System.IO.Path.Combine(StringResolver.ExecutingPath, Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsHelpfulpath]));
            windowHelp.ShowDialog();
        }

        private void btPopulateDB_Click(object sender, RoutedEventArgs e)
        {
            // Only the SharePoint fields are validated, since this action fills in the SQL fields
            // itself.
            ScopeConfig config = GetSharePointConfig();
            if(config != null)
            {
                string sConString = string.Empty;
                string details = string.Empty;

                // On success sConString holds the connection string and details a second value
                // passed on; on failure sConString itself becomes the error message text.
                if (SharePointSettings.GetSharePtConnectionStr(config.SharePointServer, config.UserName, config.Password, ref sConString, ref details))
                {
                    SetSQLServerInfo(sConString, details);
                }
                else
                {
                    MessageBox.Show(sConString, Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsMessage], MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }
        }
        /// <summary>
        /// Splits the string on ';' and compares each segment's start with four configured property
        /// names; a match fills its field. Only the text between the first and second '=' is used,
        /// so a matching "K=a=b" yields "a". Segments that match nothing are skipped, and a later
        /// match overwrites an earlier one for the same field.
        /// </summary>
        internal void SetSQLServerInfo(string connectionString, string version)
        {
            List<string> conData = connectionString.Split(';').ToList();

            foreach (string value in conData)
            {
                if (value.StartsWith(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsProperty1]))
                {
                    tbSqlServerName.Text = value.Split('=')[1];
                }
                else if (value.StartsWith(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsProperty2]))
                {
                    tbSqlDBName.Text = value.Split('=')[1];
                }
                else if (value.StartsWith(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsProperty3]))
                {
                    tbSqlUserName.Text = value.Split('=')[1];
                }
                else if (value.StartsWith(Definitions.SharePointWindowTexts[SharePointWindowText.SharePtSetgsProperty4]))
                {
                    tbSqlPassword.Password = value.Split('=')[1];
                }
            }
        }
    }
}
