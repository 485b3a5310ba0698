/*
 * Names the actions, by the exact text of their ActionID, that ActionManager.RunForObject handles
 * with commands of its own. Its switch compares ActionID with these strings exactly, so case and
 * spacing count; an ID that matches no case runs the action's ActionQuery instead.
 */
namespace GingerEx.ExchAudit
{
    /// <summary>The built-in actions (their ActionID and ActionName) that take their inputs from a window of their own.</summary>
    public static class Action
    {
        /// <summary>
        /// Runs Set-MailboxAutoReplyConfiguration; a scheduled reply also passes its start and end
        /// dates.
        /// </summary>
        public const string CreateAutoReply = "Create Auto Reply";
        public const string ResetPassword = "Reset Password";
        public const string UpdateUserUPN = "Update User UPN";
        public const string AddPermissions = "Add Permissions";
        public const string EditPermission = "Edit Permission";
        public const string EditGroupPermission = "Edit Group Permission";
        /// <summary>
        /// AddLicense and UpdateLicense share one branch, ChangeLicenses, which treats three inputs
        /// as one user's choices and any other count as several users' choices.
        /// </summary>
        public const string AddLicense = "Add License";
        public const string UpdateLicense = "Update License";
        public const string UpdateProfile = "Update Profile";
        public const string UpdateSPOUserProfile = "Update SPO User Profile";
        public const string EditMailbox = "Edit Mailbox";
        public const string EditMailAddresses = "Edit Mail Addresses";
        public const string CreateBulkUsers = "Create Bulk Users";
        public const string CreateSharedMailBox = "Create Shared Mailbox";
        public const string CreateOneDriveForUsers = "Create OneDrive For Users";
        public const string AssingOWAPolicy = "Assign OWA Policy";
        public const string ManageMessageRestriction = "Manage Message Restriction";
        /// <summary>
        /// The first input picks Add- or Remove-DistributionGroupMember, which runs once for each
        /// listed member.
        /// </summary>
        public const string ManageMembership = "Manage Membership";
        public const string DeleteObject = "Delete Object";
        public const string DownloadFile = "Download File";
        public const string SetPortalProperty = "Set Portal Property";
        public const string CreateHolidayList = "Create Holiday List";
        public const string UploadVideo = "Upload Video";
        public const string VideoUploadCSV = "Upload Videos From CSV";
        public const string AssignVideoPermission = "Assign Video Permission";
        public const string AssignVideoPermissionCSV = "Assign Video Permissions From CSV";
        public const string CSVVideoChannelCreation = "Create Video Channels From CSV";
    }
}
