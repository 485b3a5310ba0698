using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>Who may send as, or on behalf of, the groups (EditGroupPermission). Settings: the permission and its users; isAdd: given or taken.</summary>
    public class GroupPermission : ActionInputForm
    {
        private readonly System.Windows.Forms.ComboBox cmbPermission;
        private readonly System.Windows.Forms.ComboBox cmbChange;
        private readonly System.Windows.Forms.TextBox tbUsers;
        public bool isAdd;

        public GroupPermission(ScopeConfig scope, List<Dictionary<string, string>> groups) : base("Edit Group Permission")
        {
            cmbPermission = AddChoice("Permission", Permission.SendAs, Permission.SendOnBehalf);
            cmbChange = AddChoice("Change", "Add", "Remove");
            tbUsers = AddText("Users (one a line)", string.Empty, true);
        }

        protected override bool Accept(ref string message)
        {
            List<string> users = Names(tbUsers.Text);
            message = "Please enter at least one user.";
            // Index 0 of the change choice is "Add"; the public isAdd field mirrors
            // IsAddPermission.
            isAdd = cmbChange.SelectedIndex == 0;
            // The cast relies on the permission choice holding Permission values. Settings is
            // assigned even when no user was entered.
            Settings = new PermissionSettings { Permission = (Permission)cmbPermission.SelectedItem, IsAddPermission = isAdd, Objects = users.Select(u => new UserDetails(u, u, u)).ToList() };
            return users.Count > 0;
        }
    }
}
