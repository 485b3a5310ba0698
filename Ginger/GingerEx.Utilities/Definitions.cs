using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>The texts of the SharePoint scope window.</summary>
    public enum EnvironmentUTCal
    {
        SharePtSetgsTitle,
        SharePtSetgsUpdateBtnText,
        SharePtSetgsValidationTitle,
        SharePtSetgsValidation1,
        SharePtSetgsValidation2,
        SharePtSetgsValidation3,
        SharePtSetgsSQLValidation1,
        SharePtSetgsSQLValidation2,
        SharePtSetgsSQLValidation3,
        SharePtSetgsSQLValidation4,
        SharePtSetgsConnError1,
        SharePtSetgsSQLConnError1,
        SharePtSetgsMessage,
        SharePtSetgsHelpfulpath,
        SharePtSetgsProperty1,
        SharePtSetgsProperty2,
        SharePtSetgsProperty3,
        SharePtSetgsProperty4,
        SharePtSetgsSQLAuth,
        SharePtSetgsSQLWinAuth
    }

    public static class Definitions
    {
        /// <summary>The SharePoint scope window's texts; Property1 to 4 are the keys of the content database's connection string.</summary>
        public static readonly Dictionary<EnvironmentUTCal, string> ScepificConfigr = new Dictionary<EnvironmentUTCal, string>
        {
            { EnvironmentUTCal.SharePtSetgsTitle, "Update SharePoint Configurations" },
            { EnvironmentUTCal.SharePtSetgsUpdateBtnText, "Update" },
            { EnvironmentUTCal.SharePtSetgsValidationTitle, "Validation required" },
            { EnvironmentUTCal.SharePtSetgsValidation1, "SharePoint server cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsValidation2, "Username cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsValidation3, "Password cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsSQLValidation1, "SQL server name cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsSQLValidation2, "SQL database name cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsSQLValidation3, "SQL username cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsSQLValidation4, "SQL password cannot be empty." },
            { EnvironmentUTCal.SharePtSetgsConnError1, "SharePoint server connection failed" },
            { EnvironmentUTCal.SharePtSetgsSQLConnError1, "SQL server connection failed" },
            { EnvironmentUTCal.SharePtSetgsMessage, "SharePoint content database" },
            { EnvironmentUTCal.SharePtSetgsHelpfulpath, @"SharePoint\Enable-PSRemotingForSharePoint.txt" },
            { EnvironmentUTCal.SharePtSetgsProperty1, "Data Source" },
            { EnvironmentUTCal.SharePtSetgsProperty2, "Initial Catalog" },
            { EnvironmentUTCal.SharePtSetgsProperty3, "User ID" },
            { EnvironmentUTCal.SharePtSetgsProperty4, "Password" },
            { EnvironmentUTCal.SharePtSetgsSQLAuth, "SQL Server Authentication" },
            { EnvironmentUTCal.SharePtSetgsSQLWinAuth, "Windows Authentication" }
        };
    }
}
