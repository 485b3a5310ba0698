/*
 * Edits quota limits, forwarding address, email addresses and the deliver-and-forward flag for one
 * or more selected mailboxes. The constructor loads the stored row for a single selection,
 * fetching it from Exchange through a Loader dialog when it is missing, and then fills the
 * controls. Each control's Tag keeps the value it was loaded with. Update compares every control
 * with its Tag, copies only the changed fields into Settings and closes with DialogResult true.
 * Each quota value combo named "cmb"+key is paired with a unit combo named "cmb"+key+"Size".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GingerEx.Database;
using MahApps.Metro.Controls;

using GingerEx;
using GingerEx.Utilities;
using GingerEx.Reports;
using GingerEx.Settings;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for EditMailbox.xaml
    /// </summary>
    public partial class EditMailbox : MetroWindow
    {
        /// <summary>
        /// Supplies the organisation name for the target lookup and is passed to the Exchange fetch
        /// and the object picker.
        /// </summary>
        ScopeConfig Scope;
        /// <summary>
        /// Rows chosen by the caller; a count of one means editing that mailbox, while a larger
        /// count means a bulk edit where the controls start at "Unlimited".
        /// </summary>
        List<Dictionary<string, string>> SelectedObj = new List<Dictionary<string, string>>();

        /// <summary>
        /// Stored row for a single selection; only index 0 is read, and the list stays empty for a
        /// bulk edit.
        /// </summary>
        List<Dictionary<string, object>> MailBoxDetails = new List<Dictionary<string, object>>();
        /// <summary>
        /// Every row of the mailbox view, reloaded on each LoadData call.
        /// </summary>
        List<Dictionary<string, object>> MailBoxIdentityDetails = new List<Dictionary<string, object>>();

        Dictionary<string, string> _Settings;
        /// <summary>
        /// Filled only by SetData with the changed fields, keyed by property name, with every value
        /// held as a string.
        /// </summary>
        public Dictionary<string, string> Settings
        {
            get { return _Settings; }
            set { _Settings = value; }
        }


        bool _IsDefault;
        /// <summary>
        /// Copied from UseDatabaseQuotaDefaults, or true for a bulk edit; when set, any quota
        /// change also sends UseDatabaseQuotaDefaults=False.
        /// </summary>
        bool IsDefault
        {
            get { return _IsDefault; }
            set { _IsDefault = value; }
        }

        /// <summary>
        /// InitializeComponent must run first because LoadData can hide btRefresh, and LoadData
        /// must run before InitializeControls, which reads MailBoxDetails.
        /// </summary>
        public EditMailbox(ScopeConfig _scopeconfig, List<Dictionary<string, string>> _selectedObj)
        {
            InitializeComponent();

            Scope = _scopeconfig;
            SelectedObj = _selectedObj;

            LoadData();

            InitializeControls();
        }

        /// <summary>
        /// When isRefresh is true, the fallback fetch is skipped because btRefresh_Click has
        /// already fetched.
        /// </summary>
        void LoadData(bool isRefresh = false)
        {
            // Settings must contain a Mailbox target, because the next line dereferences the
            // result.
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.Mailbox.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;

            if (SelectedObj.Count == 1)
            {
                // Single quotes in the principal name are doubled so that the name stays inside
                // the SQL string literal.
                string query = string.Format("SELECT * FROM [dbo].[{0}] where UserPrincipalName = '{1}' ", targetDetail.ViewName, SelectedObj[0]["UserPrincipalName"].Replace("'", "''"));
                // When a GUID is present, it narrows the match to one row even if two rows share
                // the principal name.
                if (SelectedObj[0].ContainsKey(ExchangeData.GUIDIdentifier) && !string.IsNullOrEmpty(SelectedObj[0][ExchangeData.GUIDIdentifier]))
                {
                    query += string.Format(" AND {0} = '{1}'", ExchangeData.GUIDIdentifier, SelectedObj[0][ExchangeData.GUIDIdentifier].Replace("'", "''"));
                }

                if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                {
                    MailBoxDetails = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
                }

                // If the view has no row for this mailbox, the data is fetched from Exchange
                // behind the Loader dialog and the query is run again once.
                if (MailBoxDetails.Count == 0 && !isRefresh)
                {
                    Loader loader = new Loader(() => { ExchangeData.UpdateSelectedObjects(Scope, targetDetail, SelectedObj); });
                    loader.ShowDialog();

                    MailBoxDetails = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
                }
            }
            else
            {
                // Refresh only applies to a single mailbox, so it is hidden for a bulk edit.
                btRefresh.Visibility = Visibility.Collapsed;
            }

            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                MailBoxIdentityDetails = DBManager.GetDataAsDic(targetDetail.DatabaseName, "SELECT * FROM " + targetDetail.ViewName);
            }
        }

        void InitializeControls()
        {
            // A single mailbox with no stored row leaves Update disabled, so only Refresh can
            // reload it and enable editing.
            if (MailBoxDetails.Count == 0 && SelectedObj.Count == 1)
            {
                MessageBox.Show("Mailbox not found, Update records and Refresh.", "Mailbox", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnUpdate.IsEnabled = false;
                return;
            }

            btnUpdate.IsEnabled = true;

            foreach (KeyValuePair<string, string> NameCombo in EditMailBox)
            {
                ComboBox CMBox = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + NameCombo.Key);
                List<ListBoxItemObject> itemList = new List<ListBoxItemObject>();
                // Text fields show the stored value as both the single list item and the original
                // value.
                if (MailBoxDetails.Count != 0 && (NameCombo.Value != "Size"))
                {
                    itemList.Add(new ListBoxItemObject { Text = MailBoxDetails[0][NameCombo.Key].ToString(), Tag = MailBoxDetails[0][NameCombo.Key].ToString() });
                }
                else if (NameCombo.Value == "Size")
                {
                    if (MailBoxDetails.Count != 0)
                    {
                        // Only the number is kept: a stored "50 GB" becomes "50", and ResolveData
                        // selects the unit.
                        itemList.Add(new ListBoxItemObject
                        {
                            Text = MailBoxDetails[0][NameCombo.Key].ToString().Split(' ').FirstOrDefault(),
                            Tag = MailBoxDetails[0][NameCombo.Key].ToString().Split(' ').FirstOrDefault()
                        });
                    }
                    else
                    {
                        // A bulk edit starts every quota at "Unlimited", with no unit selected.
                        itemList.Add(new ListBoxItemObject { Text = "Unlimited", Tag = "Unlimited" });
                    }

                    ResolveData(NameCombo.Key, NameCombo.Value);
                }
                else
                {
                    itemList.Add(new ListBoxItemObject { Text = "Unlimited", Tag = "Unlimited" });
                }

                CMBox.ItemsSource = itemList;
                // Tag holds the loaded value, which Validatedata and SetData compare against to
                // detect edits.
                CMBox.Tag = itemList[0].Tag;

                if (CMBox.Items != null && CMBox.Items.Count > 0)
                {
                    CMBox.SelectedIndex = 0;
                }
            }

            // Only the lowercase "smtp:" prefix is removed, because Replace is case-sensitive.
            tbEmailAddresses.Text = MailBoxDetails.Count != 0 ? MailBoxDetails[0]["EmailAddresses"].ToString().Replace("smtp:", "") : ((SelectedObj.Count == 1) ? "" : "Unlimited");
            tbEmailAddresses.Tag = MailBoxDetails.Count != 0 ? MailBoxDetails[0]["EmailAddresses"].ToString().Replace("smtp:", "") : ((SelectedObj.Count == 1) ? "" : "Unlimited");
            // The box is disabled only for a bulk edit; a single mailbox reaching this line always
            // has details.
            tbEmailAddresses.IsEnabled = MailBoxDetails.Count != 0 ? true : ((SelectedObj.Count == 1) ? true : false);

            cbdeliverMailbox.IsChecked = (MailBoxDetails.Count != 0 ? (bool)MailBoxDetails[0]["DeliverToMailboxAndForward"] : false);
            cbdeliverMailbox.Tag = (MailBoxDetails.Count != 0 ? (bool)MailBoxDetails[0]["DeliverToMailboxAndForward"] : false);

            IsDefault = MailBoxDetails.Count != 0 ? (bool)MailBoxDetails[0]["UseDatabaseQuotaDefaults"] : SelectedObj.Count > 1;
        }

        /// <summary>
        /// Sets the unit combo for a quota field: a value containing "MB" gives 0, "KB" gives 1 and
        /// "GB" gives 2, tested in that order. Anything else, such as "Unlimited", or a bulk edit
        /// gives -1. The index is also stored as a boxed int in Tag, which later code casts back
        /// with (int).
        /// </summary>
        void ResolveData(string key, string value)
        {
            ComboBox CMBox = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + key + value);

            CMBox.SelectedIndex = MailBoxDetails.Count != 0 ? ((((MailBoxDetails[0][key].ToString().Contains("MB")) ? 0 : ((MailBoxDetails[0][key].ToString().Contains("KB")) ? 1 :
                (MailBoxDetails[0][key].ToString().Contains("GB")) ? 2 : -1)))) : -1;
            CMBox.Tag = (MailBoxDetails.Count != 0 ? (((MailBoxDetails[0][key].ToString().Contains("MB")) ? 0 : ((MailBoxDetails[0][key].ToString().Contains("KB")) ? 1 :
                (MailBoxDetails[0][key].ToString().Contains("GB")) ? 2 : -1))) : -1);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string msg = string.Empty;
            // Validatedata returns false with an empty message when no control differs from its
            // Tag, so the window stays open.
            if (Validatedata(out msg))
            {
                SetData();
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(msg, "Mailbox", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns true once any control differs from its loaded value. It stops early with a
        /// message when a quota value changed but no unit is selected.
        /// </summary>
        bool Validatedata(out string message)
        {
            message = "";

            bool isValidData = false;
            foreach (KeyValuePair<string, string> NameCombo in EditMailBox)
            {
                bool comboBoxChange = false;
                ComboBox cmb = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + NameCombo.Key);
                // Uses the selected item when one is chosen, and otherwise the typed text, such as
                // a value entered for a bulk edit.
                if (cmb.SelectedIndex != -1 ? cmb.SelectedItem.ToString() != cmb.Tag.ToString() : cmb.Text != cmb.Tag.ToString())
                {
                    isValidData = true;
                    comboBoxChange = true;
                }
                if (NameCombo.Value == "Size")
                {
                    ComboBox cmb1 = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + NameCombo.Key + NameCombo.Value);
                    // A change to the unit alone also counts as an edit.
                    if (cmb1.SelectedIndex != (int)cmb1.Tag)
                    {
                        isValidData = true;
                    }
                    else if (comboBoxChange && cmb1.SelectedIndex == -1)
                    {
                        message = "Please select any one item from Measurment Combo Box";
                        return false;
                    }
                }
            }

            if (tbEmailAddresses.Text != tbEmailAddresses.Tag.ToString())
                isValidData = true;
            if (cbdeliverMailbox.IsChecked != (bool)cbdeliverMailbox.Tag)
                isValidData = true;

            return isValidData;
        }

        /// <summary>
        /// Builds the update map from changed controls only. It runs after Validatedata has
        /// succeeded, which ensures a unit is selected whenever a quota value changed.
        /// </summary>
        void SetData()
        {
            Dictionary<string, string> UpdateData = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> NameCombo in EditMailBox)
            {
                ComboBox CMBOX = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + NameCombo.Key);

                ComboBox MeasurmentUnitCmb = new ComboBox();
                string Comb_txt = CMBOX.SelectedIndex != -1 ? CMBOX.SelectedItem.ToString() : CMBOX.Text;
                bool Comb_Changed = false;
                string measurement = string.Empty;
                if (CMBOX.SelectedIndex != -1 ? (string)(CMBOX.SelectedItem as ListBoxItemObject).Tag != CMBOX.Tag.ToString() : CMBOX.Text != (string)CMBOX.Tag)
                {
                    Comb_Changed = true;
                }

                if (NameCombo.Value == "Size")
                {
                    MeasurmentUnitCmb = TreeHelper.FindChild<ComboBox>(pnlMain, "cmb" + NameCombo.Key + NameCombo.Value);
                    // The unit's text is appended when the value or the unit changed: "10" with GB
                    // selected becomes "10GB".
                    measurement = ((MeasurmentUnitCmb.SelectedIndex != (int)MeasurmentUnitCmb.Tag) || Comb_Changed) ? ((ComboBoxItem)MeasurmentUnitCmb.SelectedItem).Content.ToString() : string.Empty;
                }
                if ((Comb_Changed) || !string.IsNullOrEmpty(measurement))
                {
                    // "Unlimited" is sent as is, without a unit.
                    UpdateData[NameCombo.Key] = Comb_txt.Equals("Unlimited") ? Comb_txt : Comb_txt + measurement;
                }
            }

            // Changing any quota field, including MaxSendSize and MaxReceiveSize, while database
            // defaults apply also turns those defaults off.
            if (UpdateData.Keys.Any(k => EditMailBox[k] == "Size") && IsDefault)
            {
                UpdateData["UseDatabaseQuotaDefaults"] = false.ToString();
            }

            if (tbEmailAddresses.Text != tbEmailAddresses.Tag.ToString())
            {
                UpdateData["EmailAddresses"] = string.Join(",", tbEmailAddresses.Text.Split((new[] { '\r', '\n', ' ' }), StringSplitOptions.RemoveEmptyEntries));
            }

            if (cbdeliverMailbox.IsChecked != (bool)cbdeliverMailbox.Tag)
            {
                // The nullable bool formats as "True" or "False".
                UpdateData["DeliverToMailboxAndForward"] = cbdeliverMailbox.IsChecked.ToString();
            }

            Settings = UpdateData;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private Dictionary<string, string> _EditMailBox = new Dictionary<string, string>();
        /// <summary>
        /// Maps each editable property to its kind. The map is filled on first access. Each key is
        /// both a column of the view and the suffix of a "cmb" control name, and "Size" entries
        /// also have a unit combo.
        /// </summary>
        public Dictionary<string, string> EditMailBox
        {
            get
            {
                if (_EditMailBox.Count == 0)
                {
                    _EditMailBox.Add("IssueWarningQuota", "Size");
                    _EditMailBox.Add("ProhibitSendQuota", "Size");
                    _EditMailBox.Add("ProhibitSendReceiveQuota", "Size");
                    _EditMailBox.Add("RulesQuota", "Size");
                    _EditMailBox.Add("MaxSendSize", "Size");
                    _EditMailBox.Add("MaxReceiveSize", "Size");
                    _EditMailBox.Add("ForwardingAddress", "Text");
                    _EditMailBox.Add("UserPrincipalName", "Text");
                }
                return _EditMailBox;
            }
        }

        private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbBox = sender as ComboBox;
            // Stripping "cmb" from the sender's name gives its key. Only picking from the list,
            // not typing, resets the paired unit combo to its loaded index.
            if (cmbBox.SelectedIndex >= 0 && EditMailBox[cmbBox.Name.Replace("cmb","")].ToString() == "Size")
            {
                ComboBox Meg_cmbBox = TreeHelper.FindChild<ComboBox>(pnlMain, cmbBox.Name + "Size");
                Meg_cmbBox.SelectedIndex = (int)Meg_cmbBox.Tag;
            }
        }

        /// <summary>
        /// UpdateData fetches fresh data and reloads the rows behind the Loader dialog, and then
        /// InitializeControls refills the controls and their Tags.
        /// </summary>
        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            Loader loader = new Loader(() => { UpdateData(); });
            loader.ShowDialog();

            InitializeControls();
        }

        /// <summary>
        /// Repeats the target lookup from LoadData, fetches the selection from Exchange, and then
        /// reloads with isRefresh set, so no second fetch occurs.
        /// </summary>
        void UpdateData()
        {
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.Mailbox.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;

            ExchangeData.UpdateSelectedObjects(Scope, targetDetail, SelectedObj);

            LoadData(true);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            List<string> PropertyNamesList = new List<string>
            {
                "Address",
                "UserPrincipalName"
            };
            List<string> filterList = ObjectPickerUtil.BrowseObjects(Scope, Target.Mailbox.ToString(), "Address", PropertyNamesList, false);
            // The first picked address is set as typed text with no selection, so change detection
            // compares Text against the Tag.
            if (filterList.Count > 0)
            {
                cmbForwardingAddress.SelectedIndex = -1;
                cmbForwardingAddress.Text = filterList[0];
            }
        }
    }
}
