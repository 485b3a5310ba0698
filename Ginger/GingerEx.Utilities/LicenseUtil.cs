using System;

namespace GingerEx.Utilities
{
    public static class LicenseUtil
    {
        /// <summary>Set by the service: the licence checks are those of the Planner module.</summary>
        public static bool IsPlannerModule;

        /// <summary>Whether the account runs on a trial licence. Written with the maintenance tasks.</summary>
        public static bool IsTrialLicense(string office365Account, bool showMessage) => throw new NotImplementedException();
    }
}
