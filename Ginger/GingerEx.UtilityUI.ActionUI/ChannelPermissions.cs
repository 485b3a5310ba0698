using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>
    /// The roles of a video channel (AssignVideoPermission): the users given (or taken) a role.
    /// Settings: per channel (its ChannelName), the role change (GraphApiManager).
    /// </summary>
    public class ChannelPermissions : ActionInputForm
    {
        private readonly List<string> channels;
        private readonly System.Windows.Forms.ComboBox cmbRole;
        private readonly System.Windows.Forms.ComboBox cmbChange;
        private readonly System.Windows.Forms.TextBox tbUsers;

        public ChannelPermissions(ScopeConfig scope, Dictionary<string, string> channel) : this(scope, new List<Dictionary<string, string>> { channel })
        {
        }

        protected ChannelPermissions(ScopeConfig scope, List<Dictionary<string, string>> selectedChannels) : base("Assign Video Permission")
        {
            // The name is taken from the "ChannelName" key, else from the first value; an empty
            // dictionary makes First throw.
            channels = selectedChannels.Select(c => c.ContainsKey("ChannelName") ? c["ChannelName"] : c.Values.First()).ToList();
            AddText("Channels", string.Join(", ", channels)).ReadOnly = true;
            cmbRole = AddChoice("Role", Permission.VideoChannelRole_Owner, Permission.VideoChannelRole_Editor, Permission.VideoChannelRole_Viewer);
            cmbChange = AddChoice("Change", "Add", "Remove");
            tbUsers = AddText("Users (one a line)", string.Empty, true);
        }

        protected override bool Accept(ref string message)
        {
            List<string> users = Names(tbUsers.Text);
            if (users.Count == 0)
            {
                message = "Please enter at least one user.";
                return false;
            }
            // Index 0 of the change choice is "Add". The cast relies on the role choice holding
            // Permission values.
            Settings = GetChannelRoles(channels, (Permission)cmbRole.SelectedItem, cmbChange.SelectedIndex == 0, users);
            return true;
        }

        /// <summary>Per channel, the role given to (or taken from) the users.</summary>
        public static Dictionary<string, List<PermissionSettings>> GetChannelRoles(List<string> channels, Permission role, bool isAdd, List<string> users)
        {
            // Distinct keeps ToDictionary from throwing on repeated channel names; the comparison
            // is case-sensitive, so "Sales" and "sales" stay two entries.
            return channels.Distinct().ToDictionary(c => c, c => new List<PermissionSettings>
            {
                new PermissionSettings { Permission = role, IsAddPermission = isAdd, Objects = users.Select(u => new UserDetails(u, u, u)).ToList() }
            });
        }
    }

    /// <summary>The roles of several video channels at once, as ChannelPermissions.</summary>
    public class BulkChannelPerm : ChannelPermissions
    {
        /// <summary>
        /// The same form and Settings as ChannelPermissions, built from several channel rows.
        /// </summary>
        public BulkChannelPerm(ScopeConfig scope, List<Dictionary<string, string>> channels) : base(scope, channels)
        {
        }
    }
}
