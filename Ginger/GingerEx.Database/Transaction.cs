namespace GingerEx.Database
{
    /// <summary>
    /// Queries of the mailbox permission window (EditPremissions) on the mailboxes' permission
    /// targets: {0} a view, or the organisation (with "-" as "_"), and the values with their
    /// quotes doubled by the caller.
    /// </summary>
    public static class Transaction
    {
        /// <summary>The mailbox's permissions given to others (ApplicationPermission: SendAs or FullAccess, with the users in AccessedDistinguishedName); {0} the permissions view, {2} the mailbox's user.</summary>
        public const string ViewName = "SELECT tblMg.[ApplicationPermission], tblMg.[AccessedDistinguishedName] FROM [{0}] tblMg WHERE tblMg.[User Principal Name] = '{2}' ";
        /// <summary>A recipient's name and identity; {1} its user name.</summary>
        public const string ExchangeONline = "SELECT [DisplayName], [Identity] FROM [vw_{0}_ExchangeOnline] WHERE [UserPrincipleName] = '{1}' OR [Identity] = '{1}' OR [name] = '{1}'";
    }

    public static class ObjectsPermissions
    {
        /// <summary>Every recipient, to resolve the names a permission lists.</summary>
        public const string Other = "SELECT [DisplayName], [Identity], [name], [UserPrincipleName] FROM [vw_{0}_ExchangeOnline]";
    }
}
