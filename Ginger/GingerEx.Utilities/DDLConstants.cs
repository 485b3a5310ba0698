namespace GingerEx.Utilities
{
    /// <summary>The values and keys of the profile window (UpdateProfile) beside its profile fields (Common.ADProfileProperties).</summary>
    public static class DDLConstants
    {
        public const string Enable = "Enable";
        public const string Disable = "Disable";
        public const string _NA = "N/A";

        public static class Powervalues
        {
            public const string TRUE = "True";
            public const string FALSE = "False";
        }

        /// <summary>Columns of a recipient's row and keys of the profile changes.</summary>
        public static class otherchar
        {
            public const string Domain = "Domain";
            public const string Location = "Location";
            public const string PasswordNeverExpires = "PasswordNeverExpires";
            public const string ScopeType = "ScopeType";
            public const string cmbAlternateEmailAddresses = "AlternateEmailAddresses";
        }

        public static class Fields
        {
            public static class Engine
            {
                public const string Identity = "Identity";
            }
        }
    }
}
