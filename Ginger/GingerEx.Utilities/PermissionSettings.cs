using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>
    /// A permission on a mailbox (full access, send as, send on behalf; Viewer, Editor and Admin of
    /// its calendar) or on a video channel (its owner, editor and viewer roles).
    /// </summary>
    public enum Permission
    {
        FullAccess,
        SendAs,
        SendOnBehalf,
        Viewer,
        Editor,
        Admin,
        VideoChannelRole_Owner,
        VideoChannelRole_Editor,
        VideoChannelRole_Viewer
    }

    /// <summary>A permission given to (or taken from) the users in Objects, as the permission windows return it.</summary>
    public class PermissionSettings
    {
        public Permission Permission { get; set; }
        public bool IsAddPermission { get; set; }
        public List<UserDetails> Objects { get; set; } = new List<UserDetails>();
    }

    /// <summary>A user that a permission is about.</summary>
    public class UserDetails
    {
        public UserDetails()
        {
        }

        public UserDetails(string displayName, string identity, string userPrincipleName)
        {
            DisplayName = displayName;
            Identity = identity;
            UserPrincipleName = userPrincipleName;
        }

        public string DisplayName { get; set; }
        public string Identity { get; set; }
        public string UserPrincipleName { get; set; }
    }
}
