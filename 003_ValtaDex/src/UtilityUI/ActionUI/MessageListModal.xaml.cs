/*
 * Shows a message and a list of strings or user records in a modal window, lets the user delete
 * selected entries, and returns what remains. The three constructors fill the list box in
 * different shapes. The two that take a message wrap each entry in a ListBoxItemObject, which
 * GetUpdatedItems and GetUpdatedObj read back after the dialog closes.
 */
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for MessageListModal.xaml
    /// </summary>
    public partial class MessageListModal : MetroWindow
    {
        /// <summary>
        /// Adds raw strings and hides Delete and Cancel. The Get methods cast items to
        /// ListBoxItemObject, so they fit the other two constructors.
        /// </summary>
        public MessageListModal(List<string> users)
        {
            InitializeComponent();
            lbUsers.Items.Clear();
            btnDelete.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            //Populate users
            foreach (var user in users)
            {
                lbUsers.Items.Add(user);
            }
        }

        public MessageListModal(List<Dictionary<string, string>> users, string message, string title = null)
        {
            InitializeComponent();
            // A null or empty title keeps the title already set on the window.
            this.Title = string.IsNullOrEmpty(title) ? Title : title;
            tbMessage.Text = message;
            btnDelete.Visibility = Visibility.Visible;

            lbUsers.Items.Clear();
            // Keeps only the first record per "username", so two records for jdoe give one entry.
            // Every record needs a "username" key for the indexer to succeed.
            foreach (var user in users.GroupBy(x => x["username"]).Select(x => x.First()).ToList())
            {
                lbUsers.Items.Add(new ListBoxItemObject(user["username"], user));
            }
        }

        public MessageListModal(List<string> scopes, string message, string title = null)
        {
            InitializeComponent();
            this.Title = string.IsNullOrEmpty(title) ? Title : title;
            tbMessage.Text = message;
            btnDelete.Visibility = Visibility.Visible;

            lbUsers.Items.Clear();
            foreach (var scope in scopes)
            {
                // Each scope string serves as both text and tag, so GetUpdatedObj yields null
                // entries for these items.
                lbUsers.Items.Add(new ListBoxItemObject(scope, scope));
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is the live selection, not a copy. Removing an item from Items also
            // drops it from the selection, so the loop walks backwards to keep the remaining
            // indexes valid.
            var userListCopy = lbUsers.SelectedItems;
            // SelectedIndex is -1 when nothing is selected, in which case nothing is removed.
            if (lbUsers.SelectedIndex != -1)
            {
                for (int index = userListCopy.Count - 1; index >= 0; index--)
                {
                    lbUsers.Items.Remove(userListCopy[index]);
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public List<string> GetUpdatedItems()
        {
            // Returns the Text of each remaining item in display order, reflecting any deletions.
            List<string> result = new List<string>();
            var items = lbUsers.Items.Cast<ListBoxItemObject>().ToList();
            foreach (var item in items)
            {
                result.Add(item.Text);
            }
            return result;
        }

        public List<Dictionary<string, string>> GetUpdatedObj()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            var items = lbUsers.Items.Cast<ListBoxItemObject>().ToList();
            foreach (var item in items)
            {
                // The as cast yields null, rather than throwing, for tags that are not
                // dictionaries.
                result.Add(item.Tag as Dictionary<string, string>);
            }
            return result;
        }
    }
}
