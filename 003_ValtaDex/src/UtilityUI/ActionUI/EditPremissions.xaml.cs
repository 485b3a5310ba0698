/*
 * Shows and edits the Send As, Send On Behalf and Full Access permissions of one selected mailbox
 * user in a modal window. InitializeControls reads the user's stored rows from the Microsoft Graph
 * and Exchange Online settings tables and fills three list boxes, first running UpdateData behind
 * a Loader dialog if nothing is stored yet. The add and delete handlers change the lists and
 * record each change through UpdateDetails in the public Settings list, which holds pending add
 * and remove entries per permission. GetDetails turns raw names or identities into UserDetails by
 * matching them against directory rows. Update closes the window with a true result only when
 * Settings holds at least one pending object.
 */
using GingerEx;
using GingerEx.Database;
using GingerEx.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using GingerEx.Reports;
using GingerEx.Utilities;
using System.Windows;
using System.Data;
using System.Management.Automation.Runspaces;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for EditPremissions.xaml
    /// </summary>
    public partial class EditPremissions : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Scope supplies the organisation name used in every query and in the refresh and picker
        /// calls.
        /// </summary>
        private ScopeConfig Scope;
        /// <summary>
        /// SelectedObj must contain a "User Principal Name" key; the constructor and every query
        /// read it, and the dictionary indexer throws if it is absent. An "Identity" key is
        /// optional and, when non-empty, narrows the queries.
        /// </summary>
        private Dictionary<string, string> SelectedObj;
        public List<string> SelectedObjIdentity = new List<string>();
        /// <summary>
        /// Pending changes, grouped by permission and by add or remove; UpdateData replaces it with
        /// an empty list.
        /// </summary>
        public List<PermissionSettings> Settings = new List<PermissionSettings>();
        public EditPremissions(ScopeConfig _scopeconfig, Dictionary<string, string> _selectedObj)
        {
            InitializeComponent();
            Scope = _scopeconfig;
            SelectedObj = _selectedObj;
            lbUser.Text = SelectedObj["User Principal Name"].ToString();
            lbUser.ToolTip = SelectedObj["User Principal Name"].ToString();
            InitializeControls();
        }

        /// <summary>
        /// isrefresh is true only from btRefresh_Click, which has just run UpdateData itself, so
        /// the automatic refresh for an empty result is skipped to avoid running it twice. The
        /// three lists are cleared first so a rebuild does not keep stale entries.
        /// </summary>
        private void InitializeControls(bool isrefresh = false)
        {
            lstSendAs.Items.Clear();
            lstBehalf.Items.Clear();
            lstFullAccess.Items.Clear();
            List<Dictionary<string, object>> ownerselerted = new List<Dictionary<string, object>>();
            TargetDetail td = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.MicrosoftGraph.ToString())).FirstOrDefault();
            // The organisation name is set on the loaded target detail before its table, database
            // and view names are read.
            td.OrganisationName = Scope.OrganizationName;
            List<Dictionary<string, object>> mailBox = new List<Dictionary<string, object>>();
            // Hyphens in the organisation name become underscores, so "contoso-eu" is used as
            // "contoso_eu". Single quotes in the name are doubled so an apostrophe does not end
            // the SQL string literal.
            string strScriptMailBox = string.Format(Transaction.ViewName, td.ViewName, Scope.OrganizationName.Replace("-", "_"),
                SelectedObj["User Principal Name"].ToString().Replace("'", "''"));
            if (SelectedObj.ContainsKey("Identity") && !string.IsNullOrEmpty(SelectedObj["Identity"]))
            {
                strScriptMailBox += string.Format(@"And tblMg.identity = '{0}'", SelectedObj["Identity"].Replace("'", "''"));
            }
            string tableName = td.TableName; string databaseName = td.DatabaseName;
            td = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.ExchangeOnlineSettings.ToString())).FirstOrDefault();
            td.OrganisationName = Scope.OrganizationName;
            // The settings table and database names are saved here because td is reused for the
            // Exchange Online target further down and the later existence check still needs them.
            string bTableName = td.TableName; string bDatabaseName = td.DatabaseName;
            // The mailbox query runs only when both the Graph table and the settings table exist;
            // otherwise mailBox stays empty. It is executed against the settings target's
            // database.
            if (DBManager.IsThisTableExists(tableName, databaseName) && DBManager.IsThisTableExists(td.TableName, td.DatabaseName))
            {
                mailBox = DBManager.GetDataAsDic(td.DatabaseName, strScriptMailBox);
            }
            // On first opening, an empty result triggers a data refresh for this one user under
            // the Loader dialog, and the query is then run again without the existence check.
            if (mailBox.Count == 0 && !isrefresh)
            {
                Loader loader = new Loader(() =>
                {
                    UpdateData();
                });
                loader.ShowDialog();
                mailBox = DBManager.GetDataAsDic(td.DatabaseName, strScriptMailBox);
            }
            // Second query: the user's row in the settings view, again narrowed by Identity when
            // one is given. Its "Send As" column is read below.
            strScriptMailBox = string.Format(@"SELECT t.* FROM [{0}] t WHERE t.[User Principal Name] = '{1}'", td.ViewName, SelectedObj["User Principal Name"].Replace("'", "''"));
            if (SelectedObj.ContainsKey("Identity") && !string.IsNullOrEmpty(SelectedObj["Identity"]))
            {
                strScriptMailBox += string.Format(@" And t.Identity = '{0}'", SelectedObj["Identity"].Replace("'", "''"));
            }
            if (DBManager.IsThisTableExists(td.TableName, td.DatabaseName))
            {
                ownerselerted = DBManager.GetDataAsDic(td.DatabaseName, strScriptMailBox);
            }
            // With no settings row the window shows a message, disables Update and returns,
            // leaving all three lists empty.
            if (ownerselerted.Count == 0)
            {
                MessageBox.Show("No data found.","Ginger",MessageBoxButton.OK,MessageBoxImage.Information);
                btnUpdate.IsEnabled = false;
                return;
            }
            else
            {
                btnUpdate.IsEnabled = true;
            }
            List<string> sendAs = new List<string>();
            if (ownerselerted.Count > 0 && !string.IsNullOrEmpty(ownerselerted[0]["Send As"].ToString()))
            {
                // The stored value is a comma-separated string, so "a,b" gives two entries that
                // are each looked up separately by GetDetails.
                sendAs = ownerselerted[0]["Send As"].ToString().Split(',').ToList();
            }
            strScriptMailBox = string.Format(ObjectsPermissions.Other, Scope.OrganizationName.Replace("-", "_"));
            td = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.ExchangeOnline.ToString())).FirstOrDefault();
            td.OrganisationName = Scope.OrganizationName;
            // When both tables exist, ownerselerted is replaced by the organisation-wide object
            // rows used as the lookup for names. If either is missing, the settings rows read
            // above stay in place and serve as the lookup instead.
            if (DBManager.IsThisTableExists(td.TableName, td.DatabaseName) && DBManager.IsThisTableExists(bTableName, bDatabaseName))
            {
                ownerselerted = DBManager.GetDataAsDic(td.DatabaseName, strScriptMailBox);
            }
            // The entries taken from the settings row's "Send As" column fill the on-behalf list.
            foreach (UserDetails da in GetDetails(sendAs, ownerselerted).ToArray())
            {
                lstBehalf.Items.Add(da);
            }
            // Each Graph row carries one ApplicationPermission; "SendAs" rows fill the Send As
            // list, "FullAccess" rows fill the Full Access list, and any other value is ignored.
            // The accessed names are split at commas like the settings column above.
            foreach (Dictionary<string, object> item in mailBox)
            {
                if (item["ApplicationPermission"].ToString() == "SendAs")
                {
                    foreach (UserDetails da in GetDetails(item["AccessedDistinguishedName"].ToString().Split(',').ToList(), ownerselerted).ToArray())
                    {
                        lstSendAs.Items.Add(da);
                    }
                }
                else if (item["ApplicationPermission"].ToString() == "FullAccess")
                {
                    foreach (UserDetails da in GetDetails(item["AccessedDistinguishedName"].ToString().Split(',').ToList(), ownerselerted).ToArray())
                    {
                        lstFullAccess.Items.Add(da);
                    }
                }
            }
        }
        /// <summary>
        /// Returns one UserDetails per input string, in input order, with duplicates kept. For each
        /// string, the first row whose DisplayName, Identity, name, Identity prefix or
        /// UserPrincipleName matches the raw or resolved name supplies the details. Each field
        /// falls back when no row matches or the row's value is empty: DisplayName to the resolved
        /// user name, Identity and UserPrincipleName to the raw input string. Every row in mailBox
        /// must hold the DisplayName, Identity, name and UserPrincipleName keys or the lookup
        /// throws.
        /// </summary>
        private List<UserDetails> GetDetails(List<string> items, List<Dictionary<string, object>> mailBox)
        {
            List<UserDetails> details = new List<UserDetails>();
            foreach (string item in items)
            {
                string username = StringResolver.GetDomainResolvedUserName(item);
                var dr = mailBox.Where(a => a["DisplayName"].ToString().Equals(username) || a["Identity"].ToString().Equals(username) || a["DisplayName"].ToString().Equals(item) || a["name"].ToString().Equals(item, StringComparison.OrdinalIgnoreCase) || a["Identity"].ToString().StartsWith(item) || a["UserPrincipleName"].ToString().Equals(item)).FirstOrDefault();
                var displayname = dr != null && !string.IsNullOrEmpty(dr["DisplayName"].ToString()) ? dr["DisplayName"].ToString() : username;
                var usernamedetailse = dr != null && !string.IsNullOrEmpty(dr["UserPrincipleName"].ToString()) ? dr["UserPrincipleName"].ToString() : item;
                var identity = dr != null && !string.IsNullOrEmpty(dr["Identity"].ToString()) ? dr["Identity"].ToString() : item;
                details.Add(new UserDetails
                {
                    DisplayName = displayname,
                    Identity = identity,
                    UserPrincipleName = usernamedetailse
                });
            }
            return details;
        }
        /// <summary>
        /// Refreshes stored data for only the selected object, first for the Microsoft Graph target
        /// and then for the Exchange Online settings target. It runs inside a Loader dialog from
        /// both InitializeControls and btRefresh_Click.
        /// </summary>
        private void UpdateData()
        {
            TargetDetail td = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.MicrosoftGraph.ToString())).FirstOrDefault();
            td.OrganisationName = Scope.OrganizationName;
            ExchangeData.UpdateSelectedObjects(Scope, td, new List<Dictionary<string, string>> { SelectedObj }, null);
            td = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.ExchangeOnlineSettings.ToString())).FirstOrDefault();
            td.OrganisationName = Scope.OrganizationName;
            ExchangeData.UpdateSelectedObjects(Scope, td, new List<Dictionary<string, string>> { SelectedObj }, null);
            // Pending changes are dropped because the lists are rebuilt from the refreshed data,
            // so entries recorded earlier would no longer match what is shown.
            Settings = new List<PermissionSettings>();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, here with a false
            // result.
            DialogResult = false;
        }
        private void btnAddSendAs_Click(object sender, RoutedEventArgs e)
        {
            List<string> custColumns = new List<string> { "DisplayName", "Identity" };
            // The picker returns the Identity column of each chosen Exchange Online settings
            // object; several can be chosen at once.
            List<string> sItems = ObjectPickerUtil.BrowseObjects(Scope, Target.ExchangeOnlineSettings.ToString(), "Identity", custColumns, true);
            if (sItems.Count > 0)
            {
                foreach (string item in sItems)
                {
                    string Username = StringResolver.GetDomainResolvedUserName(item);
                    // Each picked identity is looked up again without a database name; if no row
                    // returns, both the display name and identity used for the duplicate check
                    // fall back to the resolved user name.
                    string strScriptMailBox = string.Format(Transaction.ExchangeONline, Scope.OrganizationName.Replace("-", "_"), item.Replace("'", "''"));
                    List<Dictionary<string, object>> mailBox = DBManager.GetDataAsDic(string.Empty, strScriptMailBox);
                    string displayName = mailBox != null && mailBox.Count > 0 ? mailBox[0]["DisplayName"].ToString() : Username;
                    string identity = mailBox != null && mailBox.Count > 0 ? mailBox[0]["Identity"].ToString() : Username;
                    // A user already in the list by display name or identity is skipped entirely,
                    // so it is neither shown twice nor recorded as a pending add.
                    if (lstSendAs.Items.Cast<UserDetails>().Where(f => f.DisplayName.Equals(displayName) || f.Identity.Equals(identity)).Any() == false)
                    {
                        List<UserDetails> details = GetDetails(new List<string> { item }, mailBox);
                        foreach (UserDetails dr in details.ToArray())
                        {
                            lstSendAs.Items.Add(dr);
                        }
                        // The pending change is recorded only after the entry is shown, and with
                        // the same UserDetails objects.
                        UpdateDetails(details, Permission.SendAs, "add");
                    }
                }
            }
        }

        private void btnDeleteSendAs_Click(object sender, RoutedEventArgs e)
        {
            if (lstSendAs.SelectedItems.Count > 0)
            {
                // The pending removal is recorded before the items leave the list, while
                // SelectedItems still holds them.
                UpdateDetails(lstSendAs.SelectedItems.Cast<UserDetails>().ToList(), Permission.SendAs, "remove");
                List<int> indices = new List<int>();
                foreach (object item in lstSendAs.SelectedItems)
                {
                    indices.Add(lstSendAs.Items.IndexOf(item));
                }
                if (indices.Count > 0)
                {
                    // Removing in descending index order keeps the remaining indices valid:
                    // selected indices 1 and 3 are removed as 3, then 1. Removing 1 first would
                    // shift the item at 3 to 2.
                    indices.Sort();
                    indices.Reverse();
                    foreach (int index in indices)
                    {
                        lstSendAs.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Select Item(s) to Delete", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Keeps at most one add entry and one remove entry per permission. Adding a user who has a
        /// pending removal cancels that removal instead of recording an add, and removing a user
        /// with a pending add cancels the add, so removing and then re-adding Alice leaves both
        /// entries without her. Users match on equal Identity or equal UserPrincipleName. The ar
        /// flag is shared by the whole obj list, so if any one user cancels an opposite change,
        /// none of the users in obj are recorded in the new direction.
        /// </summary>
        private void UpdateDetails(List<UserDetails> obj, Permission permission, string action)
        {
            // item is the pending add entry and additem the pending remove entry, despite the
            // names; the same matching rules apply to both.
            PermissionSettings item = Settings.Where(a => a.Permission.Equals(permission) && a.IsAddPermission == true).FirstOrDefault();
            PermissionSettings additem = Settings.Where(a => a.Permission.Equals(permission) && a.IsAddPermission == false).FirstOrDefault();
            bool ar = true;
            if (action == "add")
            {
                if (additem != null && additem.Objects.Count > 0)
                {
                    foreach (UserDetails dl in obj)
                    {
                        if (additem.Objects.Where(a => a.Identity.Equals(dl.Identity) || a.UserPrincipleName.Equals(dl.UserPrincipleName)).Any())
                        {
                            int index = additem.Objects.FindIndex(r => r.Identity.Equals(dl.Identity) || r.UserPrincipleName.Equals(dl.UserPrincipleName));// Find index
                            additem.Objects.RemoveAt(index);
                            ar = false;
                        }
                    }
                }
                // A new add entry is created only when something will actually be recorded in it.
                if (item == null && ar == true)
                {
                    item = new PermissionSettings();
                    Settings.Add(item);
                }
                if (ar == true)
                {
                    foreach (UserDetails dl in obj)
                    {
                        if (item.Objects.Where(a => a.Identity.Equals(dl.Identity) || a.UserPrincipleName.Equals(dl.UserPrincipleName)).Any() == false)
                        {
                            item.Objects.Add(dl);
                        }
                    }
                    // Permission and direction are set after the objects are added, which also
                    // fills in an entry just created above.
                    item.IsAddPermission = true;
                    item.Permission = permission;
                }
            }
            else if (action == "remove")
            {
                // Mirror of the add branch: a pending add for the user is cancelled first, and a
                // removal is recorded only when nothing was cancelled.
                if (item != null && item.Objects.Count > 0)
                {
                    foreach (UserDetails dl in obj)
                    {
                        if (item.Objects.Where(a => a.Identity.Equals(dl.Identity) || a.UserPrincipleName.Equals(dl.UserPrincipleName)).Any())
                        {
                            int index = item.Objects.FindIndex(r => r.Identity.Equals(dl.Identity) || r.UserPrincipleName.Equals(dl.UserPrincipleName));// Find index
                            item.Objects.RemoveAt(index);
                            ar = false;
                        }
                    }
                }
                if (additem == null && ar == true)
                {
                    additem = new PermissionSettings();
                    Settings.Add(additem);
                }
                if (ar == true)
                {
                    foreach (UserDetails dl in obj)
                    {
                        if (additem.Objects.Where(a => a.Identity.Equals(dl.Identity) || a.UserPrincipleName.Equals(dl.UserPrincipleName)).Any() == false)
                        {
                            additem.Objects.Add(dl);
                        }
                    }
                    additem.IsAddPermission = false;
                    additem.Permission = permission;
                }
            }
        }

        /// <summary>
        /// Same flow as the Send As add handler, writing to the on-behalf list and recording
        /// SendOnBehalf changes.
        /// </summary>
        private void btnAddBehalf_Click(object sender, RoutedEventArgs e)
        {
            List<string> custColumns = new List<string> { "DisplayName", "Identity" };
            List<string> sItems = ObjectPickerUtil.BrowseObjects(Scope, Target.ExchangeOnlineSettings.ToString(), "Identity", custColumns, true);
            if (sItems.Count > 0)
            {
                foreach (string item in sItems)
                {
                    string Username = StringResolver.GetDomainResolvedUserName(item);
                    string strScriptMailBox = string.Format(Transaction.ExchangeONline, Scope.OrganizationName.Replace("-", "_"), item.Replace("'", "''"));
                    List<Dictionary<string, object>> mailBox = DBManager.GetDataAsDic(string.Empty, strScriptMailBox);
                    string displayName = mailBox != null && mailBox.Count > 0 ? mailBox[0]["DisplayName"].ToString() : Username;
                    string identity = mailBox != null && mailBox.Count > 0 ? mailBox[0]["Identity"].ToString() : Username;
                    if (lstBehalf.Items.Cast<UserDetails>().Where(f => f.DisplayName.Equals(displayName) || f.Identity.Equals(identity)).Any() == false)
                    {
                        List<UserDetails> details = GetDetails(new List<string> { item }, mailBox);
                        foreach (UserDetails dr in details.ToArray())
                        {
                            lstBehalf.Items.Add(dr);
                        }
                        UpdateDetails(details, Permission.SendOnBehalf, "add");
                    }
                }
            }
        }

        private void btnDeleteBehalf_Click(object sender, RoutedEventArgs e)
        {
            if (lstBehalf.SelectedItems.Count > 0)
            {
                List<int> indices = new List<int>();
                // Same as the Send As delete: the removal is recorded while the items are still
                // selected, then indices are removed from highest to lowest.
                UpdateDetails(lstBehalf.SelectedItems.Cast<UserDetails>().ToList(), Permission.SendOnBehalf, "remove");
                foreach (object item in lstBehalf.SelectedItems)
                {
                    indices.Add(lstBehalf.Items.IndexOf(item));
                }
                if (indices.Count > 0)
                {
                    indices.Sort();
                    indices.Reverse();
                    foreach (int index in indices)
                    {
                        lstBehalf.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Select Item(s) to Delete", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Same flow as the Send As add handler, writing to the Full Access list and recording
        /// FullAccess changes.
        /// </summary>
        private void btnAddFullAccess_Click(object sender, RoutedEventArgs e)
        {
            List<string> custColumns = new List<string> { "DisplayName", "Identity" };
            List<string> sItems = ObjectPickerUtil.BrowseObjects(Scope, Target.ExchangeOnlineSettings.ToString(), "Identity", custColumns, true);
            if (sItems.Count > 0)
            {
                foreach (string item in sItems)
                {
                    string Username = StringResolver.GetDomainResolvedUserName(item);
                    string strScriptMailBox = string.Format(Transaction.ExchangeONline, Scope.OrganizationName.Replace("-", "_"), item.Replace("'", "''"));
                    List<Dictionary<string, object>> mailBox = DBManager.GetDataAsDic(string.Empty, strScriptMailBox);
                    string displayName = mailBox != null && mailBox.Count > 0 ? mailBox[0]["DisplayName"].ToString() : Username;
                    string identity = mailBox != null && mailBox.Count > 0 ? mailBox[0]["Identity"].ToString() : Username;
                    if (lstFullAccess.Items.Cast<UserDetails>().Where(f => f.DisplayName.Equals(displayName) || f.Identity.Equals(identity)).Any() == false)
                    {
                        List<UserDetails> details = GetDetails(new List<string> { item }, mailBox);
                        foreach (UserDetails dr in details.ToArray())
                        {
                            lstFullAccess.Items.Add(dr);
                        }
                        UpdateDetails(details, Permission.FullAccess, "add");
                    }
                }
            }
        }

        private void btnDeleteFullAccess_Click(object sender, RoutedEventArgs e)
        {
            if (lstFullAccess.SelectedItems.Count > 0)
            {
                // Same order as the other delete handlers: record the removal first, then remove
                // by descending index.
                UpdateDetails(lstFullAccess.SelectedItems.Cast<UserDetails>().ToList(), Permission.FullAccess, "remove");
                List<int> indices = new List<int>();
                foreach (object item in lstFullAccess.SelectedItems)
                {
                    indices.Add(lstFullAccess.Items.IndexOf(item));
                }
                if (indices.Count > 0)
                {
                    indices.Sort();
                    indices.Reverse();
                    foreach (int index in indices)
                    {
                        lstFullAccess.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Select Item(s) to Delete", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Refreshes the user's data, which also empties Settings, then rebuilds the lists. It
        /// passes true so InitializeControls does not run a second refresh when the rebuilt data is
        /// still empty.
        /// </summary>
        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            Loader loader = new Loader(() =>
            {
                UpdateData();
            });
            loader.ShowDialog();
            InitializeControls(true);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Only entries that still hold objects count, so changes that cancelled each other out
            // leave nothing to update. On success the window closes with a true result, and the
            // pending changes remain readable through the public Settings field.
            if (Settings.Where(a => a.Objects.Count > 0).Any())
            {
                DialogResult = true;
                return;
            }
            else
                MessageBox.Show("No changes to update.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
