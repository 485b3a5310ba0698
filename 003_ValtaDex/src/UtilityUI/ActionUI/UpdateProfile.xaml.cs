/*
 * Presents a dialog for editing profile properties of one or more selected directory objects and
 * turns the edits into a change set for the caller. On open, a single selection is looked up in
 * the database, fetching it first through a loader if no row is found. Each combo box is filled
 * with the stored value, and its Tag keeps that original value; multiple selections get N/A
 * placeholders instead. The admin-role list is filled the same way from a separate role-assignment
 * table. On save, IsValid compares each control's current value with its Tag, appends a dictionary
 * of only the changed fields to ProfileDetail, and the dialog closes with a true result.
 */
using MahApps.Metro.Controls;
using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    public partial class UpdateProfile : MetroWindow
    {
        /// <summary>
        /// Supplies the organisation name copied onto each TargetDetail before database reads and
        /// refreshes.
        /// </summary>
        private ScopeConfig Scope;
        /// <summary>
        /// Each entry describes one selected object; the code reads its Identity, ScopeType and
        /// optional Domain keys, and for lookups uses only the first entry.
        /// </summary>
        List<Dictionary<string, string>> SelectedObj = new List<Dictionary<string, string>>();
        /// <summary>
        /// Filled by IsValid with one dictionary of changed fields per save that finds changes; the
        /// caller reads it after the dialog returns true.
        /// </summary>
        public List<Dictionary<string, object>> ProfileDetail = new List<Dictionary<string, object>>();

        public UpdateProfile(ScopeConfig config, List<Dictionary<string, string>> selectedObj)
        {
            InitializeComponent();
            Scope = config;
            SelectedObj = selectedObj;
            // SelectedObj and Scope must be assigned before this call, because every fill step
            // reads them.
            InitializeComponents();
        }

        /// <summary>
        /// Rebuilds every control from current data. It runs from the constructor and again after
        /// btRefresh, so it resets ItemsSource, selection and Tag each time. The Tag written to
        /// each control is the baseline that IsValid later compares against.
        /// </summary>
        private void InitializeComponents()
        {
            List<Dictionary<string, object>> userDetail = new List<Dictionary<string, object>>();
            List<ListBoxItemObject> listBoxUserDetails = new List<ListBoxItemObject>() { new ListBoxItemObject { Tag = "N/A", Text = "N/A" } };
            // Only a single selection is loaded. With several objects userDetail stays empty,
            // refresh is hidden, and every branch below falls back to N/A.
            if (SelectedObj.Count == 1)
            {
                userDetail= LoadDatafromDB();
            }
            else
            {
                btRefresh.Visibility = Visibility.Hidden;
            }

            if (userDetail.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in Common.ADProfileProperties)
                {
                    // Each profile property maps to a combo named "cmb" plus its key inside
                    // pnlprofile, so the XAML needs a matching combo for every key.
                    ComboBox cmb = TreeHelper.FindChild<ComboBox>(pnlprofile, "cmb" + pair.Key);
                    List<ListBoxItemObject> list1 = new List<ListBoxItemObject>();
                    if (userDetail[0].ContainsKey(pair.Key))
                    {
                        // The list holds at most the one stored value, so the user either keeps it
                        // or types a new one. A missing column leaves the list empty and the Tag
                        // empty.
                        list1.Add(new ListBoxItemObject { Text = userDetail[0][pair.Key].ToString(), Tag = userDetail[0][pair.Key].ToString() });
                    }
                    cmb.ItemsSource = list1;
                    if (list1.Count > 0)
                        cmb.SelectedIndex = 0;
                    cmb.Tag = list1.Count > 0 ? list1[0].Tag : string.Empty;
                }
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in Common.ADProfileProperties)
                {
                    ComboBox cmb = TreeHelper.FindChild<ComboBox>(pnlprofile, "cmb" + pair.Key);
                    // All combos share one placeholder list, so each shows and stores N/A.
                    cmb.ItemsSource = listBoxUserDetails;
                    if (cmb.Items.Count > 0)
                        cmb.SelectedIndex = 0;
                    cmb.Tag = listBoxUserDetails[0].Tag;
                }
            }
            
            // User Account
            cmbUserAccount.ItemsSource = userDetail.Count != 0 ? GetObject(cmbUserAccount, userDetail) : listBoxUserDetails;
            if (cmbUserAccount.Items.Count > 0)
                cmbUserAccount.SelectedIndex = 0;

            //Password Never Expire
            GetPasswordNeverExpireObj(userDetail);

            //Alternate Email
            AltEmailUpdate(userDetail);
            
            //Admin Roles
            AdminRoleUpdate();
              
            //Status
            StatusComboUpdate(userDetail);

            List<ListBoxItemObject> countries = CountryInfo.Load().Select(a => new ListBoxItemObject()
            {
                Tag = a.CountryShortName,
                Text = a.CountryName
            }).ToList();


            // Location
            if (userDetail.Count != 0)
            {
                // N/A at index 0 is the fallback selection. A location that is empty or not among
                // the country short names selects it; for example, a stored "XX" gives FindIndex
                // -1 and therefore index 0.
                countries.Insert(0, new ListBoxItemObject {Tag = "N/A", Text = "N/A" });//Allowed for Null Value
                cmbLocation.ItemsSource = countries.ToList();  
                string location = userDetail[0].ContainsKey(DDLConstants.otherchar.Location) ? userDetail[0][DDLConstants.otherchar.Location].ToString() : string.Empty;
                int locationIndex = countries.FindIndex(a => a.Tag.Equals(location));
                cmbLocation.SelectedIndex = string.IsNullOrEmpty(location) || locationIndex == -1 ? 0 : locationIndex;    
            }
            else
            {
                countries.Insert(0, new ListBoxItemObject { Tag = "N/A", Text = "N/A" });
                cmbLocation.ItemsSource = countries.ToList();
                cmbLocation.SelectedIndex = 0;
                // Name, display name and phone can't be edited when several objects are selected.
                cmbFirstName.IsEnabled = false;
                cmbLastName.IsEnabled = false;
                cmbMobilePhone.IsEnabled = false;
                cmbDisplayName.IsEnabled = false;
            }
            // The tag of whichever country ended up selected becomes the baseline, N/A included.
            cmbLocation.Tag = ((ListBoxItemObject)(cmbLocation.SelectedItem)).Tag;
            
        }

        /// <summary>
        /// Offers TRUE and FALSE with boolean tags. With no loaded row, an N/A entry is inserted
        /// first and selected. Otherwise index 0 (TRUE) is chosen when the stored value equals TRUE
        /// ignoring case, else index 1 (FALSE).
        /// </summary>
        private void GetPasswordNeverExpireObj(List<Dictionary<string, object>> userDetail)
        {
            List<ListBoxItemObject> lsbPasswordObj = new List<ListBoxItemObject>();
            lsbPasswordObj.Add(new ListBoxItemObject { Tag = true, Text = DDLConstants.Powervalues.TRUE });
            lsbPasswordObj.Add(new ListBoxItemObject { Tag = false, Text = DDLConstants.Powervalues.FALSE });

            if (userDetail.Count == 0)
            {
                lsbPasswordObj.Insert(0, new ListBoxItemObject { Tag = "N/A", Text = "N/A" });
            }

            cmbPassword.ItemsSource = lsbPasswordObj;
            cmbPassword.SelectedIndex = (userDetail.Count == 0 || userDetail[0][DDLConstants.otherchar.PasswordNeverExpires].ToString().Equals(DDLConstants.Powervalues.TRUE, StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
            cmbPassword.Tag = ((ListBoxItemObject)(cmbPassword.SelectedItem)).Tag;
        }

        private void StatusComboUpdate(List<Dictionary<string, object>> userDetail)
        {
            List<ListBoxItemObject> lsbStatusObj = new List<ListBoxItemObject>();
            lsbStatusObj.Add(new ListBoxItemObject { Tag = false, Text = DDLConstants.Enable });
            lsbStatusObj.Add(new ListBoxItemObject { Tag = true, Text = DDLConstants.Disable });

            // Status is editable only for users and distribution groups with a loaded row. The tag
            // is the disabled flag, so Enable carries false and Disable true; AccountDisabled true
            // selects index 1.
            if (userDetail.Count != 0 && (SelectedObj[0]["ScopeType"].ToString().Equals(ScopeType.User.ToString()) || SelectedObj[0][DDLConstants.otherchar.ScopeType].ToString().Equals(ScopeType.DistributionGroup.ToString())))
            {
                cmbStatus.ItemsSource = lsbStatusObj;
                cmbStatus.SelectedIndex = (bool)userDetail[0]["AccountDisabled"] ? 1 : 0;
            }
            else
            {
                // Other cases get a disabled combo showing N/A, so its value stays equal to its
                // Tag.
                lsbStatusObj.Insert(0, new ListBoxItemObject { Tag = DDLConstants._NA, Text = DDLConstants._NA });
                cmbStatus.ItemsSource = lsbStatusObj;
                cmbStatus.SelectedIndex = 0;
                cmbStatus.IsEnabled = false;
            }

            cmbStatus.Tag = ((ListBoxItemObject)(cmbStatus.SelectedItem)).Tag;
        }

        private void AltEmailUpdate(List<Dictionary<string, object>> userDetail)
        {
            List<ListBoxItemObject> altEmailAdd = new List<ListBoxItemObject>();
            // Contacts and unloaded selections get a disabled N/A entry; otherwise the stored
            // alternate-address string is the only item.
            if (userDetail.Count != 0 && !SelectedObj[0]["ScopeType"].ToString().Equals(ScopeType.Contact.ToString()))
            {
                altEmailAdd.Add(new ListBoxItemObject { Text = userDetail[0]["cmbAlternateEmailAddresses"].ToString(), Tag = userDetail[0]["cmbAlternateEmailAddresses"].ToString() });
            }
            else
            {
                altEmailAdd.Add(new ListBoxItemObject { Text = DDLConstants._NA, Tag = DDLConstants._NA });
                cmbAlternateEmailAddresses.IsEnabled = false;
            }

            cmbAlternateEmailAddresses.ItemsSource = altEmailAdd;
            // The item's Text and Tag are equal, so the baseline is the shown value.
            cmbAlternateEmailAddresses.Tag = altEmailAdd[0].Text;
        }

        /// <summary>
        /// Fills the role list and sets lsbAdminRoles.Tag to the raw semicolon-separated
        /// assignments, which IsValid later compares with the list contents. isRefresh makes
        /// GetRoleDetails update the data through the loader before reading.
        /// </summary>
        private void AdminRoleUpdate(bool isRefresh=false)
        {
            lsbAdminRoles.Items.Clear();
            List<Dictionary<string, object>> adminRoleDetail = new List<Dictionary<string, object>>();
            if (SelectedObj.Count == 1)
            {
                btRoleRefresh.Visibility = Visibility.Visible;
                adminRoleDetail = GetRoleDetails(isRefresh);
            }
            else
            {
                btRoleRefresh.Visibility = Visibility.Hidden;
            }

            if (adminRoleDetail.Count != 0)
            {
                string unparsedRoles = adminRoleDetail[0]["AdminRoleAssignments"]!=null ? adminRoleDetail[0]["AdminRoleAssignments"].ToString() : string.Empty;
                // RemoveEmptyEntries drops blanks, so "A;;B;" yields A and B.
                LoadAdminRoles(unparsedRoles.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList());
                // The chained assignment enables the list and all three buttons.
                bool isEnabled =  btnRemoveRole.IsEnabled = btRoleRefresh.IsEnabled = btnAddAdminRole.IsEnabled = lsbAdminRoles.IsEnabled = true;
                lsbAdminRoles.Tag = unparsedRoles;                
            }

            //check that no contact is selected
            else if (!SelectedObj.Where(a => a["ScopeType"].ToString().Equals(ScopeType.Contact.ToString())).Any())
            {
                // No role row was found and no contact is selected, so roles can still be added
                // from an empty baseline.
                bool isEnabled = lsbAdminRoles.IsEnabled = btnAddAdminRole.IsEnabled = btRoleRefresh.IsEnabled = btnRemoveRole.IsEnabled = true;
                lsbAdminRoles.Tag = string.Empty;
            }
            else
            {
                // A contact in the selection disables role editing. The N/A tag is filtered out
                // again in IsValid.
                lsbAdminRoles.Items.Add(new ListBoxItemObject() { Text = "N/A", Tag = "N/A" });
                bool isEnabled = btnRemoveRole.IsEnabled = btRoleRefresh.IsEnabled = btnAddAdminRole.IsEnabled = lsbAdminRoles.IsEnabled = false;
                lsbAdminRoles.Tag = "N/A";
            }

        }

        /// <summary>
        /// Reads the role-assignment row for the first selected object by Identity and, when
        /// present, Domain; backslashes and single quotes are doubled before being placed in the
        /// literals. The table is read only if it exists. With isRefresh, the loader first updates
        /// the selection and the table is read again.
        /// </summary>
        List<Dictionary<string, object>> GetRoleDetails(bool isRefresh)
        {
            List<Dictionary<string, object>> adminRoleDetail = new List<Dictionary<string, object>>();
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.RoleAssignmentPolicy.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            string AdminRoleQuery = string.Format("SELECT {0}.* FROM {0} WHERE Identity= '{1}'", targetDetail.TableName, SelectedObj[0][DDLConstants.Fields.Engine.Identity].Replace("\\", "\\\\").Replace("'", "''"));
            if (SelectedObj[0].ContainsKey(DDLConstants.otherchar.Domain) && !string.IsNullOrEmpty(SelectedObj[0][DDLConstants.otherchar.Domain]))
            {
                AdminRoleQuery += string.Format(" AND Domain= '{0}'", SelectedObj[0][DDLConstants.otherchar.Domain].Replace("\\", "\\\\").Replace("'", "''"));
            }
            //IF TABLE NOT EXISTS RETURN THAT THE LIST IS EMPTY
            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                adminRoleDetail = DBManager.GetDataAsDic(targetDetail.DatabaseName, AdminRoleQuery);
            }
            if (isRefresh)
            {
                Loader loader = new Loader(() => GingerEx.Reports.ExchangeData.UpdateSelectedObjects(Scope, targetDetail, SelectedObj));
                loader.ShowDialog();
                adminRoleDetail = DBManager.GetDataAsDic(targetDetail.DatabaseName, AdminRoleQuery);
            }
            return adminRoleDetail;
        }

        /// <summary>
        /// Replaces the list contents. Each item shows the mapped display name when one exists but
        /// keeps the raw role name as Tag, which is what IsValid and AdminRolesUI work with.
        /// </summary>
        private void LoadAdminRoles(List<string> roles)
        {
            lsbAdminRoles.Items.Clear();
            List<ListBoxItemObject> roleNames = new List<ListBoxItemObject>();
            foreach(string role in roles)
            {
                if (AdminRoles.DisplayNameMappings.ContainsKey(role))
                {
                    roleNames.Add(new ListBoxItemObject() { Text = AdminRoles.DisplayNameMappings[role], Tag = role });
                }
                else
                {
                    roleNames.Add(new ListBoxItemObject() { Text = role, Tag = role });
                }
            }
            foreach(ListBoxItemObject obj in roleNames.ToArray())
            {
                lsbAdminRoles.Items.Add(obj);
            }
        }

        /// <summary>
        /// Returns the Name column as the single account entry when exactly one row was loaded.
        /// Otherwise it returns an empty list, leaving the combo with nothing to select.
        /// </summary>
        private List<ListBoxItemObject> GetObject(object sender, List<Dictionary<string, object>> userDetail)
        {
            List<ListBoxItemObject> obj = new List<ListBoxItemObject>();
            if (userDetail.Count == 1 && userDetail[0].Keys.Contains("Name"))
            {
                obj.Add(new ListBoxItemObject() { Text = userDetail[0]["Name"].ToString(), Tag = userDetail[0]["Name"].ToString() });
            }
            return obj;
        }

        /// <summary>
        /// Queries the recipients view for the first selected object, filtered by Domain when one
        /// is given. If the table is missing or no rows come back, the loader updates the selection
        /// and the view is queried once more. The result can still be empty.
        /// </summary>
        private List<Dictionary<string, object>> LoadDatafromDB()
        {
            List<Dictionary<string, object>> userDetail = new List<Dictionary<string, object>>();
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.Recipients.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            string userdetailquery = string.Format("SELECT {0}.* FROM {0} WHERE Identity= '{1}'", targetDetail.ViewName, SelectedObj[0][DDLConstants.Fields.Engine.Identity].Replace("\\", "\\\\").Replace("'", "''"));

            if (SelectedObj[0].ContainsKey(DDLConstants.otherchar.Domain) && !string.IsNullOrEmpty(SelectedObj[0][DDLConstants.otherchar.Domain]))
            {
                userdetailquery += string.Format(" AND Domain= '{0}'", SelectedObj[0][DDLConstants.otherchar.Domain].Replace("\\", "\\\\").Replace("'", "''"));
            }
            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                userDetail = DBManager.GetDataAsDic(targetDetail.DatabaseName, userdetailquery);
            }
            if (userDetail.Count == 0)
            {
                Loader loader = new Loader(() => GingerEx.Reports.ExchangeData.UpdateSelectedObjects(Scope, targetDetail, SelectedObj));
                loader.ShowDialog();
                userDetail = DBManager.GetDataAsDic(targetDetail.DatabaseName, userdetailquery);
            }
            return userDetail;
        }

        /// <summary>
        /// Builds the change set: a field goes into dictObj only when its current value differs
        /// from the Tag saved at load. Returns true if at least one field changed, and only then
        /// appends dictObj to ProfileDetail.
        /// </summary>
        bool IsValid()
        {
            bool result = false;
            Dictionary<string, object> dictObj = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> pair in Common.ADProfileProperties)
            {
                ComboBox cmb = TreeHelper.FindChild<ComboBox>(pnlprofile, "cmb" + pair.Key);
                // A selected item supplies its tag. With nothing selected the typed text is used,
                // which is how a new value entered in an editable combo is picked up.
                string currentvalue = cmb.SelectedIndex != -1 ? (string)(((ListBoxItemObject)cmb.SelectedItem).Tag) : cmb.Text;
                if (currentvalue != cmb.Tag.ToString())
                {
                    dictObj[pair.Key] = currentvalue;
                    result = true;
                }
            }

            ListBoxItemObject selectedobj = cmbPassword.SelectedItem as ListBoxItemObject;
            // Compared as strings because the tags are booleans or N/A.
            if (cmbPassword.Tag.ToString() != selectedobj.Tag.ToString())
            {
                dictObj.Add(DDLConstants.otherchar.PasswordNeverExpires, selectedobj.Tag);
                result = true;
            }

            string altEmailCurrent = cmbAlternateEmailAddresses.SelectedIndex != -1 ? (string)(((ListBoxItemObject)cmbAlternateEmailAddresses.SelectedItem).Tag) : cmbAlternateEmailAddresses.Text;
            if (cmbAlternateEmailAddresses.Tag.ToString() != altEmailCurrent)
            {
                result = true;
                dictObj.Add(DDLConstants.otherchar.cmbAlternateEmailAddresses, altEmailCurrent);
            }
            selectedobj = cmbStatus.SelectedItem as ListBoxItemObject;
            if (cmbStatus.Tag.ToString() != selectedobj.Tag.ToString())
            {
                result = true;
                dictObj.Add("AccountDisabled", selectedobj.Tag);
            }
            
            //Admin role distrbution
            List<string> initialRoles = lsbAdminRoles.Tag.ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Where(a=> !a.Equals("N/A")).ToList();

            List<string> finalUnparsedRoles = new List<string>();
            foreach (ListBoxItemObject obj in lsbAdminRoles.Items)
            {
                finalUnparsedRoles.Add(obj.Tag.ToString());
            }
            finalUnparsedRoles = finalUnparsedRoles.Where(a => !a.Equals("N/A")).ToList();
            // The two strings hold the set differences in each direction. With baseline A;B and
            // list B;C, added is A and removed is C, stored as "A;C". A change on one side only
            // leaves the other side empty, as in "A;".
            string added = string.Join(";", initialRoles.Except(finalUnparsedRoles).ToArray());
            string removed = string.Join(";", finalUnparsedRoles.Except(initialRoles).ToArray());

            if (!string.IsNullOrEmpty(added) || (!string.IsNullOrEmpty(removed)))
            {
                result = true;
                dictObj["AdminRoleAssignments"] = added + ";" + removed;
            }


            if (result)
            {
                ProfileDetail.Add(dictObj);
            }

            return result;
        }
        /// <summary>
        /// Sets a true DialogResult only when IsValid found changes. Otherwise a message is shown
        /// and the dialog stays open.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("No Changes were made.", "No Changes", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloading the settings each time gives the recipients target used by LoadDatafromDB.
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.Recipients.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            Loader loader = new Loader(() => GingerEx.Reports.ExchangeData.UpdateSelectedObjects(Scope, targetDetail, SelectedObj));
            loader.ShowDialog();
            // Rebuilding resets every baseline Tag, so edits that were not saved are discarded.
            InitializeComponents();
        }

        private void btRoleRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refetches only the role assignments, leaving the profile fields and their baselines
            // as they are.
            AdminRoleUpdate(true);
        }

        private void btnAddAdminRole_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedRoles = new List<string>();
            foreach (ListBoxItemObject obj in lsbAdminRoles.Items)
            {
                selectedRoles.Add(obj.Tag.ToString());
            }
            // Passes the raw tags of the current roles so the picker can preselect them. On
            // confirmation the list is replaced with the picker's selection.
            AdminRolesUI adminrolesui = new AdminRolesUI(selectedRoles);
            bool? result = adminrolesui.ShowDialog();
            if (result.Value)
            {
                LoadAdminRoles(adminrolesui.SelectedRoles);
            }
           
        }

        private void btnRemoveRole_Click(object sender, RoutedEventArgs e)
        {
            // Removing the selected item also drops it from SelectedItems, so the loop ends once
            // every selected role is gone.
            while (lsbAdminRoles.SelectedItems.Count > 0)
            {
                var index = lsbAdminRoles.Items.IndexOf(lsbAdminRoles.SelectedItem);
                lsbAdminRoles.Items.RemoveAt(index);
            }
        }
    }
}
