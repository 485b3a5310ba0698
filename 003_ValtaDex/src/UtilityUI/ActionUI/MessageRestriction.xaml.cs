/*
 * Edits the message delivery restrictions of one group: which senders are accepted, which are
 * rejected, and whether senders must authenticate. On load it reads the group's row from a
 * database table named by the group's "Id", fills two list boxes from semicolon-separated strings,
 * and keeps the loaded values in the controls' Tag properties as a baseline. The add and remove
 * buttons change the lists through an object picker. OK runs isValid, which compares the current
 * state with that baseline and closes the dialog with a true result only when something differs.
 * The caller then reads Settings.
 */
using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for MessageRestriction.xaml
    /// </summary>
    public partial class MessageRestriction : MetroWindow
    {
        /// <summary>
        /// Column names for the user picker, passed as both the search and return column lists;
        /// each call gets its own copy through ToList.
        /// </summary>
        List<string>  retColl = new List<string>() { Target.LoggedInName.ToString(), Target.UserId.ToString() };
        ScopeConfig scope { get; set; }
        Dictionary<string, string> group { get; set; }
        /// <summary>
        /// Tag values of the accept list, but only while the select radio is checked; otherwise
        /// empty, so choosing the other option yields no accepted users in Settings.
        /// </summary>
        List<string> AcceptUsers
        {
            get
            {
                if ((lstAccept.Items.Count > 0) && (rbSelect.IsChecked.Value == true))
                {
                    return lstAccept.Items.Cast<ListBoxItemObject>().Select(a => a.Tag.ToString()).ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Same pattern as AcceptUsers for the reject list, gated by rbSenders.
        /// </summary>
        List<string> RejectedUsers
        {
            get
            {
                if ((lstSender.Items.Count > 0) && (rbSenders.IsChecked.Value == true))
                {
                    return lstSender.Items.Cast<ListBoxItemObject>().Select(a => a.Tag.ToString()).ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Inverted from the checkbox, mirroring the inversion applied to AcceptBooleanValue when
        /// the window loads.
        /// </summary>
        bool SenderAuthentication
        {
            get
            {
                return !cbAuthenticate.IsChecked.Value;
            }
        }

        /// <summary>
        /// Positional list: group, accepted, rejected, authentication flag. Readers index by
        /// position, so the order must not change.
        /// </summary>
        public List<object> Settings
        {
            get
            {
                return new List<object>() { group, AcceptUsers, RejectedUsers, SenderAuthentication };
            }
        }

        public MessageRestriction(ScopeConfig config, List<Dictionary<string, string>> groups)
        {
            InitializeComponent();
            scope = config;
            // Only the first dictionary is used; an empty list throws here.
            group = groups[0];
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (isValid(out message))
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(message, "Warrning", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Returns true as soon as a change is found, and false with a message when a selected list
        /// is empty or nothing differs. A change means an item whose Text is missing from the
        /// baseline (case-insensitive) or a different count. Example: baseline "a;b", list [A, b]:
        /// nothing new and the count matches, so checking continues. Removing b gives [a]: the
        /// count 1 differs from 2, so it returns true.
        /// </summary>
        private bool isValid(out string message)
        {
            // Default message, kept only when the final comparison finds every list and toggle
            // unchanged.
            message = "Equivalent Members listed.";
            // Baseline set in MetroWindow_Loaded; null when no row was loaded, in which case any
            // item counts as a change.
            List<string> bklist = lstAccept.Tag as List<string>;
            if (rbSelect.IsChecked.Value == true)
            {
                if (lstAccept.Items.Count > 0)
                {
                    foreach (ListBoxItemObject item in lstAccept.Items.Cast<ListBoxItemObject>())
                    {
                        if (bklist == null || !bklist.Any(a => a.Equals(item.Text, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                    }
                    if (bklist != null && bklist.Count != lstAccept.Items.Count)
                    {
                        return true;
                    }
                }
                else
                {
                    message = "Please provide Accepting Sender List.";
                    return false;
                }
            }

            // Same check for the reject list, reached only when the accept list showed no change.
            bklist = lstSender.Tag as List<string>;
            if (rbSenders.IsChecked.Value == true)
            {
                if (lstSender.Items.Count > 0)
                {
                    foreach (ListBoxItemObject item in lstSender.Items.Cast<ListBoxItemObject>())
                    {
                        if (bklist == null || !bklist.Any(a => a.Equals(item.Text, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                    }
                    if (bklist != null && bklist.Count != lstSender.Items.Count)
                    {
                        return true;
                    }
                }
                else
                {
                    message = "Please provide Rejecting sender List.";
                    return false;
                }
            }
            // Compares the radio and checkbox states with the values stored in their Tags at load.
            // The checkbox baseline is cast to bool? because IsChecked is nullable.
            if ((bool)rbSelect.Tag == rbSelect.IsChecked && (bool)rbSenders.Tag == rbSenders.IsChecked && (bool?)cbAuthenticate.Tag == cbAuthenticate.IsChecked)
            {
                return false;
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the distribution group settings and copies in the organization name before
            // the data update, as the load routine also does.
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.FirstOrDefault(a => a.TargetName.Equals(Target.DistributionGroup.ToString()));
            targetDetail.OrganisationName = scope.OrganizationName;
            // The loader runs the update as a modal dialog. The window then reloads from the
            // database, discarding unsaved list edits.
            Loader loader = new Loader(() => ExchangeData.UpdateSelectedObjects(scope, targetDetail, new List<Dictionary<string, string>>() { group }));
            loader.ShowDialog();
            MetroWindow_Loaded(null, null);
        }

        private void btAddAllowUsers_Click(object sender, RoutedEventArgs e)
        {
            // Each picked user becomes an item whose Tag is UserId and whose Text is LoggedInName,
            // falling back to the Tag. Duplicates already in the list are not filtered.
            foreach (Dictionary<string, string> dic in ObjectPickerUtil.GetSelectedObjectsWithSearchColumn(scope, Target.User.ToString(), retColl.ToList(), retColl.ToList()))
            {
                ListBoxItemObject item = new ListBoxItemObject();
                item.Tag = dic.ContainsKey("UserId") ? dic["UserId"] : string.Empty;
                item.Text = dic.ContainsKey("LoggedInName") ? dic["LoggedInName"] : item.Tag.ToString();
                lstAccept.Items.Add(item);
            }
        }

        private void btAddAllowGroups_Click(object sender, RoutedEventArgs e)
        {
            // Groups use the distinguished name for both Tag and Text.
            foreach (Dictionary<string, string> dic in ObjectPickerUtil.GetSelectedObjectsWithSearchColumn(scope, Target.Grroup.ToString(), new List<string>() { Target.DistinguishedName.ToString(), "Email" }, new List<string>()))
            {
                ListBoxItemObject item = new ListBoxItemObject();
                item.Tag = dic.ContainsKey(Target.DistinguishedName.ToString()) ? dic[Target.DistinguishedName.ToString()] : string.Empty;
                item.Text = dic.ContainsKey(Target.DistinguishedName.ToString()) ? dic[Target.DistinguishedName.ToString()] : string.Empty;
                lstAccept.Items.Add(item);
            }
        }

        private void btRemoveAllowedUser_Click(object sender, RoutedEventArgs e)
        {
            // Indexes are collected first because removing items while enumerating SelectedItems
            // would alter that collection.
            if (lstAccept.SelectedItems.Count > 0)
            {
                List<int> indexs = new List<int>();
                foreach (var item in lstAccept.SelectedItems)
                {
                    indexs.Add(lstAccept.Items.IndexOf(item));
                }
                if (indexs.Count > 0)
                {
                    // Removing from the highest index down keeps earlier indexes valid. With
                    // indexes 1 and 3, removing 3 then 1 works; in ascending order, removing 1
                    // first would shift the item from 3 to 2.
                    indexs.Sort();
                    indexs.Reverse();
                    foreach (int index in indexs)
                    {
                        lstAccept.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select atleast one user!", "Warrning", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btAddSenders_Click(object sender, RoutedEventArgs e)
        {
            // Same mapping as for accepted users, added to the reject list instead.
            foreach (Dictionary<string, string> dic in ObjectPickerUtil.GetSelectedObjectsWithSearchColumn(scope, Target.User.ToString(), retColl.ToList(), retColl.ToList()))
            {
                ListBoxItemObject item = new ListBoxItemObject();
                item.Tag = dic.ContainsKey("UserId") ? dic["UserId"] : string.Empty;
                item.Text = dic.ContainsKey("LoggedInName") ? dic["LoggedInName"] : item.Tag.ToString();
                lstSender.Items.Add(item);
            }
        }

        private void btAddSenderGroup_Click(object sender, RoutedEventArgs e)
        {
            // Same as adding accepted groups, but only the distinguished name column is requested.
            foreach (Dictionary<string, string> dic in ObjectPickerUtil.GetSelectedObjectsWithSearchColumn(scope, Target.Grroup.ToString(), new List<string>() { Target.DistinguishedName.ToString() }, new List<string>()))
            {
                ListBoxItemObject item = new ListBoxItemObject();
                item.Tag = dic.ContainsKey(Target.DistinguishedName.ToString()) ? dic[Target.DistinguishedName.ToString()] : string.Empty;
                item.Text = dic.ContainsKey(Target.DistinguishedName.ToString()) ? dic[Target.DistinguishedName.ToString()] : string.Empty;
                lstSender.Items.Add(item);
            }
        }

        /// <summary>
        /// Same reverse-order removal as for the accept list.
        /// </summary>
        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstSender.SelectedItems.Count > 0)
            {
                List<int> indexs = new List<int>();
                foreach (var item in lstSender.SelectedItems)
                {
                    indexs.Add(lstSender.Items.IndexOf(item));
                }
                if (indexs.Count > 0)
                {
                    indexs.Sort();
                    indexs.Reverse();
                    foreach (int index in indexs)
                    {
                        lstSender.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select atleast one user!", "Warrning", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Also called from Refresh with null arguments, so it clears both lists before refilling
        /// them.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            lstAccept.Items.Clear();
            lstSender.Items.Clear();
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.FirstOrDefault(a => a.TargetName.Equals(Target.DistributionGroup.ToString()));
            targetDetail.OrganisationName = scope.OrganizationName;
            // The table name comes from the group's "Id" value. Only rows with both the accept and
            // decline strings set are read.
            string command = "SELECT Id," + targetDetail.ViewName + ",AcceptString,AcceptBooleanValue,DeclineString,TransferOwnership from " + group["Id"] + " WHERE AcceptString is not null and DeclineString is not null";
            List<Dictionary<string, object>> data = DBManager.GetDataAsDic(targetDetail.DatabaseName, command);
            // If several rows match, items from all of them are appended, but the Tag baselines
            // and the checkbox reflect the last row.
            foreach (Dictionary<string, object> dic in data)
            {
                // Empty entries are dropped, so "a;;b;" yields two items.
                foreach (ListBoxItemObject item in dic["AcceptString"].ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(a => new ListBoxItemObject(a, a)).ToArray())
                {
                    lstAccept.Items.Add(item);
                }
                lstAccept.Tag = dic["AcceptString"].ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (ListBoxItemObject item in dic["DeclineString"].ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(a => new ListBoxItemObject(a, a)).ToArray())
                {
                    lstSender.Items.Add(item);
                }
                lstSender.Tag = dic["DeclineString"].ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Stored inverted, and SenderAuthentication inverts it back. The Tag copy is the
                // baseline that isValid compares against.
                cbAuthenticate.IsChecked = !(bool)dic["AcceptBooleanValue"];
                cbAuthenticate.Tag = cbAuthenticate.IsChecked;
            }
            // Select mode is on when a list has entries. The assigned value is also stored as the
            // baseline, and the opposite radio of each pair is set so that exactly one of each
            // pair is checked.
            rbSelect.Tag = rbSelect.IsChecked = (lstAccept.Items.Count > 0);
            rbSenders.Tag = rbSenders.IsChecked = (lstSender.Items.Count > 0);
            rbAllMember.IsChecked = !rbSelect.IsChecked;
            rbNoSender.IsChecked = !rbSenders.IsChecked;
        }
    }
}
