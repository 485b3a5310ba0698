/*
 * Dialog for picking administrator roles, in which the "Global Administrator" box and the role
 * boxes in pnlRoles exclude each other. The constructor ticks boxes from the incoming role names,
 * and RoleNameMappings turns each box caption into a role name. OK rebuilds SelectedRoles and
 * closes with DialogResult true, so callers read SelectedRoles only after that.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for AdminRolesUI.xaml
    /// </summary>
    public partial class AdminRolesUI : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Holds the result, and starts empty; only OK fills it, so after Cancel it is still empty.
        /// </summary>
        public List<string> SelectedRoles;
        public AdminRolesUI(List<string> selectedRoles)
        {
            SelectedRoles = new List<string>();
            InitializeComponent();
            // When Global Administrator is among the incoming names, every other incoming name is
            // ignored and all role boxes are cleared.
            if (selectedRoles.Contains("Global Administrator"))
            {
                cbGlobalAdmin.IsChecked = true;
                foreach (var child in pnlRoles.Children)
                    (child as CheckBox).IsChecked = false;
            }
            else {
                foreach (var child in pnlRoles.Children)
                {
                    // Every child of pnlRoles is treated as a CheckBox.
                    var check = (child as CheckBox);
                    var roleName = GingerEx.ExchAudit.AdminRoles.RoleNameMappings[check.Content.ToString()];
                    if (selectedRoles.Contains(roleName))
                        check.IsChecked = true;
                }
            }
           
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedRoles = new List<string>();
            // With Global Administrator ticked, the result holds that single name and the role
            // boxes are not read.
            if (cbGlobalAdmin.IsChecked.Value)
                SelectedRoles.Add("Global Administrator");
            else
            {
                foreach (var child in pnlRoles.Children)
                {
                    var check = (child as CheckBox);
                    if (check.IsChecked.Value)
                        SelectedRoles.Add(GingerEx.ExchAudit.AdminRoles.RoleNameMappings[check.Content.ToString()]);
                }
            }
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void cbGlobalAdmin_Click(object sender, RoutedEventArgs e)
        {
            // Ticking Global Administrator clears the role boxes; unticking it leaves them as they
            // are.
            if (cbGlobalAdmin.IsChecked.Value) {
                foreach (var child in pnlRoles.Children)
                    (child as CheckBox).IsChecked = false;
            }
        }

        private void cbRole_Click(object sender, System.EventArgs e)
        {
            bool other=false;
            foreach (var child in pnlRoles.Children)
            {
                if ((child as CheckBox).IsChecked.Value)
                {
                    other = true;
                    break;
                }
            }
            // Global Administrator ends up ticked exactly when no role box is ticked, so unticking
            // the last role ticks it again.
            cbGlobalAdmin.IsChecked = !other;  
        }
    }
}
