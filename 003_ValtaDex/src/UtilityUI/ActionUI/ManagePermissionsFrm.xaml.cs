/*
 * Lets the user build a list of users, pick a permission level and an action, and hands these to
 * the caller as a PermissionSettings. The constructor sets the default combo choices and, when the
 * organisation's users table does not exist, runs a data fetch first. The add button looks each
 * picked name up in that table to fill in user details. Save turns the list and the two combo
 * indexes into Settings and then sets DialogResult, after which the caller reads Settings.
 */
using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for ManagePermissionsFrm.xaml
    /// </summary>
    public partial class ManagePermissionsFrm : MetroWindow
    {
        /// <summary>
        /// Stays null until Save succeeds, so callers should read Settings only after ShowDialog
        /// returns true.
        /// </summary>
        private PermissionSettings mSettings;
        public PermissionSettings Settings
        {
            get { return mSettings; }
            set { mSettings = value; }
        }

        ScopeConfig scopeConfig;

        public ManagePermissionsFrm(ScopeConfig _scopeconfig, List<Dictionary<string, string>> selectedObjects)
        {
            InitializeComponent();
            scopeConfig = _scopeconfig;
            // With both combos at index 0, an untouched form saves as Viewer with IsAddPermission
            // true.
            cmbPermissions.SelectedIndex = 0;
            cmbActions.SelectedIndex = 0;
            Initialize(selectedObjects);   
        }

        private void Initialize(List<Dictionary<string, string>> selectedObjects)
        {
            // Takes the first stored target detail whose TargetName equals the Users target's
            // name.
            var targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(GingerEx.Utilities.Target.Users.ToString())).FirstOrDefault();
            targetDetail.OrganisationName = scopeConfig.OrganizationName;
            // The fetch through ExchangeData runs only when the table is absent, so an existing
            // table is reused as it is.
            if (!DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                new Loader(() => { ExchangeData.UpdateSelectedObjects(scopeConfig, targetDetail, selectedObjects); }).ShowDialog();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (lstObjects.Items.Count > 0)
            {
                GingerEx.Utilities.PermissionSettings permissionSettings = new GingerEx.Utilities.PermissionSettings();
                // Maps combo positions to levels: 0 is Viewer, 1 is Editor and 2 is Admin. Any
                // other index leaves Permission at the new object's default.
                if (cmbPermissions.SelectedIndex == 0)
                {
                    permissionSettings.Permission = GingerEx.Utilities.Permission.Viewer;
                }
                else if (cmbPermissions.SelectedIndex == 1)
                {
                    permissionSettings.Permission = GingerEx.Utilities.Permission.Editor;
                }
                else if (cmbPermissions.SelectedIndex == 2)
                {
                    permissionSettings.Permission = GingerEx.Utilities.Permission.Admin;
                }
                // Only action index 0 sets IsAddPermission; every other index sets it to false.
                permissionSettings.IsAddPermission = cmbActions.SelectedIndex == 0 ? true : false;
                // The cast expects every list entry to be a UserDetails, which is the only type
                // btnAddObjects_Click adds.
                permissionSettings.Objects = lstObjects.Items.Cast<UserDetails>().ToList();
                Settings = permissionSettings;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please add users to the list", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnAddObjects_Click(object sender, RoutedEventArgs e)
        {
            List<string> columnsToSelect = new List<string>() { "username" };
            var items = ObjectPickerUtil.BrowseObjects(scopeConfig, Target.Users.ToString(), "username", columnsToSelect, true);
            if (items.Count > 0)
            {
                foreach (string item in items)
                {
                    var inputText = StringResolver.GetDomainResolvedUserName(item);
                    // Dots become underscores to form the table prefix, so "corp.local" queries
                    // corp_local_users.
                    var tableName = scopeConfig.OrganizationName.Replace(".", "_");
                    // Strips a literal "domain\" prefix and doubles single quotes so the name fits
                    // inside the quoted IN literal. For example, domain\o'neil becomes o''neil.
                    var searchCriteria = item.Replace("domain\\", "").Replace("'", "''");
                    var rows = DBManager.GetDataAsDic(String.Empty, string.Format("SELECT identity,full_name,username FROM {0}_users WHERE username IN ('{1}')", tableName, searchCriteria));
                    // Only the first row is used. When there is no row or the column is empty,
                    // identity falls back to the raw picked item, and the display name and
                    // username fall back to the domain-resolved name.
                    var identity = rows != null && rows.Count>0 && !string.IsNullOrEmpty(rows[0]["identity"].ToString()) ? rows[0]["identity"].ToString() : item;
                    var displayName = rows != null && rows.Count>0 && !string.IsNullOrEmpty(rows[0]["full_name"].ToString()) ? rows[0]["full_name"].ToString() : inputText;
                    var identity1 = rows != null && rows.Count>0 && !string.IsNullOrEmpty(rows[0]["username"].ToString()) ? rows[0]["username"].ToString() : inputText;
                    // Skips the user when an existing entry has the same display name, or an
                    // Identity equal to the resolved username.
                    if (!lstObjects.Items.Cast<UserDetails>().Where(x => x.DisplayName.Equals(displayName) || x.Identity.Equals(identity1)).Any())
                    {
                        lstObjects.Items.Add(new UserDetails(displayName, identity1, identity));
                    }
                }
            }
        }

        private void btnDeleteObjects_Click(object sender, RoutedEventArgs e)
        {
            if (lstObjects.SelectedItems.Count > 0)
            {
                // Indexes are collected first so that Items is not changed while SelectedItems is
                // still being enumerated.
                List<int> indexList = new List<int>();

                foreach (Object item in lstObjects.SelectedItems)
                {
                    indexList.Add(lstObjects.Items.IndexOf(item));
                }
                if (indexList.Count > 0)
                {
                    // Removing from the highest index down keeps earlier indexes valid. For
                    // example, with positions 1 and 3 selected, 3 is removed before 1.
                    indexList.Sort();
                    indexList.Reverse();

                    foreach (int index in indexList)
                    {
                        lstObjects.Items.RemoveAt(index);
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select users to remove from the list", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
