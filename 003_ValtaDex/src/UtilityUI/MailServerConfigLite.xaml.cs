/*
 * Collects the user name and password for sending mail. They are prefilled from stored mail server
 * settings when those exist, and otherwise from the current planner scope's Office365Account. OK
 * checks that both fields are filled, then builds settings around a fixed Office 365 SMTP server.
 * With the save box checked, those settings are stored and MailServerData is left null; otherwise
 * the caller reads them from MailServerData. The advanced button opens MailServerSettingModal and
 * reloads the stored values after that dialog saves.
 */
using GingerEx.Settings;
using MahApps.Metro.Controls;
using System.Windows;
namespace ValtaDex.UtilityUI
{
    public partial class MailServerConfigLite : MetroWindow
    {
        public MailServerSettings MailServerData;
        public MailServerConfigLite()
        {
            InitializeComponent();

            if (MailServerSettings.IsMailServerSettingsExist())
            {
                MailServerSettings msSettings =  MailServerSettings.Load();
                this.tbUserName.Text = msSettings.UserName;
                this.tbPassword.Password = msSettings.Password;
                this.cbSaveUserDetails.IsChecked = true;
            }
            else
            {
                // The ?. yields null when there is no current scope, which leaves the user name
                // box empty.
                this.tbUserName.Text =  PlannerScope.GetCurrentScope()?.Office365Account;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(tbUserName.Text))
            {
                MessageBox.Show("Please provide the UserName!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                MessageBox.Show("Please provide the Password!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only the user name and password come from the form; the server, port 587, SSL and a
            // timeout of 100 are fixed here.
            MailServerData = new MailServerSettings() { UserName = this.tbUserName.Text, Password = this.tbPassword.Password, ServerName = "smtp.office365.com", Port = 587, UseSSL = true, TimeOut = 100 };
            if (this.cbSaveUserDetails.IsChecked.Value)
            {
                MailServerSettings.Save(MailServerData);
                // Cleared after saving, so a non-null MailServerData after DialogResult true means
                // the details were used without being stored.
                MailServerData = null;
            }
            this.DialogResult = true;
        }

        private void btnAdvMailSvrSettings_Click(object sender, RoutedEventArgs e)
        {
            MailServerSettingModal mailServerSettingModal = new MailServerSettingModal();
            if (mailServerSettingModal.ShowDialog().Value)
            {
                // Reloads from storage because the modal writes its values through
                // MailServerSettings.Save instead of handing them back.
                MailServerSettings msSettings = MailServerSettings.Load();
                this.tbUserName.Text = msSettings.UserName;
                this.tbPassword.Password = msSettings.Password;
                this.cbSaveUserDetails.IsChecked = true;
            }
        }
    }
}
