/*
 * Dialog for a new shared mailbox that gathers an address, a domain, a display name and a member
 * list. The domain list is seeded with one domain taken from Scope.Office365Account. Members come
 * from the object picker. When Create passes IsValid, the dialog closes with DialogResult true and
 * the caller reads Setting, which rebuilds its values from the controls on each read.
 */
using GingerEx.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for CreateSharedMailbox.xaml
    /// </summary>
    public partial class CreateSharedMailbox : MahApps.Metro.Controls.MetroWindow
    {
        ScopeConfig Scope;
        public CreateSharedMailbox(ScopeConfig config)
        {
            InitializeComponent();
            Scope = config;
            cmbDomain.Items.Clear();
            cmbDomain.Items.Add(Scope.Office365Account.Split('@').Last());
            lstMembers.Items.Clear();
            cmbDomain.SelectedIndex = 0;
        }

        private bool IsValid()
        {
            
            // Fails only when no list domain is selected and no domain text is typed; the address
            // and name boxes are not checked.
            return !(cmbDomain.SelectedIndex == -1 && string.IsNullOrEmpty(cmbDomain.Text));
        }

        /// <summary>
        /// The list is positional: index 0 holds the mailbox detail rows, 1 the UPN, 2 the name and
        /// 3 the member UPNs, so consumers must read it by index.
        /// </summary>
        public List<object> Setting
        {
            get
            {
                return new List<object>
                {
                    GetMailboxDetail(),
                    GetUPN,
                    tbName.Text,
                    lstMembers.Items.Cast<string>().ToList()
                };
            }
        }

        private string GetUPN
        {
            get => cmbDomain.SelectedIndex == -1 ? tbEmailaddress.Text + '@' + cmbDomain.Text : tbEmailaddress.Text + '@' + cmbDomain.SelectedItem.ToString();
        }

        /// <summary>
        /// Returns a one-row list whose Alias, UserPrincipalName and PrimarySmtpAddress all hold
        /// the same full address, with MailboxType set to the name of ScopeType.SharedMailbox.
        /// </summary>
        private List<Dictionary<string, string>> GetMailboxDetail()
        {
            List<Dictionary<string, string>> mailboxrow = new List<Dictionary<string, string>>();
            var data = new Dictionary<string, string>();
            data["Alias"] = cmbDomain.SelectedIndex == -1 ? tbEmailaddress.Text + '@' + cmbDomain.Text : tbEmailaddress.Text + '@' + cmbDomain.SelectedItem.ToString();
            data["UserPrincipalName"] = cmbDomain.SelectedIndex == -1 ? tbEmailaddress.Text + '@' + cmbDomain.Text : tbEmailaddress.Text + '@' + cmbDomain.SelectedItem.ToString();
            data["PrimarySmtpAddress"] = cmbDomain.SelectedIndex == -1 ? tbEmailaddress.Text + '@' + cmbDomain.Text : tbEmailaddress.Text + '@' + cmbDomain.SelectedItem.ToString();
            data["MailboxType"] = GingerEx.Utilities.ScopeType.SharedMailbox.ToString();
            mailboxrow.Add(data);
            return mailboxrow;
        }
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                this.DialogResult = true;
            }
            else
            {
                // Leaves the dialog open so the user can correct the domain.
                MessageBox.Show("Unable to Create a Share mailbox. A user already exist with the given ID.", "Message box", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            List<string> searchColumns= new List<string>()
            {
                "UserMailbox","UserPrincipalName"
            };
            // Opens the picker over User objects, searching UserMailbox and UserPrincipalName, and
            // gets back their UserPrincipalName values.
            List<string> users = ObjectPickerUtil.BrowseObjects(Scope, GingerEx.Utilities.Target.User.ToString(), "UserPrincipalName", searchColumns, true);
            if (users.Count > 0) {
                // Picked values are appended as they come, so picking a user who is already listed
                // adds that user again.
                foreach (var user in users.ToArray())
                {
                    lstMembers.Items.Add(user);
                }
            }
        }

        private void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            if (lstMembers.SelectedItems.Count > 0) {
                // The selection is copied to a list first, because removing items changes
                // SelectedItems while the loop would be enumerating it.
                foreach (var user in lstMembers.SelectedItems.Cast<string>().ToList())
                {
                    lstMembers.Items.Remove(user);
                }
            }
        }
    }
}
