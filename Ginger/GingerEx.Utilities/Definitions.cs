/*
 * Holds the fixed English texts of the SharePoint scope window, each reached through a
 * SharePointWindowText key in one dictionary. Titles, validation messages, error captions, a help
 * file path, connection-string keywords and the two authentication choices all live here.
 */
using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>The texts of the SharePoint scope window.</summary>
    public enum SharePointWindowText
    {
        SharePtSetgsTitle,
        SharePtSetgsUpdateBtnText,
        SharePtSetgsValidationTitle,
        /// <summary>
        /// Validation1 to 3 cover the server, user name and password that GetSharePtConnectionStr
        /// takes for its session.
        /// </summary>
        SharePtSetgsValidation1,
        SharePtSetgsValidation2,
        SharePtSetgsValidation3,
        SharePtSetgsSQLValidation1,
        SharePtSetgsSQLValidation2,
        /// <summary>
        /// These two matter only under SQL Server authentication; a Windows-mode test connection
        /// sends no user name or password.
        /// </summary>
        SharePtSetgsSQLValidation3,
        SharePtSetgsSQLValidation4,
        SharePtSetgsConnError1,
        SharePtSetgsSQLConnError1,
        SharePtSetgsMessage,
        /// <summary>
        /// Unlike its neighbours this value is a relative file path, not a caption.
        /// </summary>
        SharePtSetgsHelpfulpath,
        /// <summary>
        /// These are the keyword spellings SqlClient connection strings use, as in "Data
        /// Source=SQL01;Initial Catalog=Content_DB;User ID=sp;Password=x"; a Windows-authentication
        /// string carries no User ID or Password.
        /// </summary>
        SharePtSetgsProperty1,
        SharePtSetgsProperty2,
        SharePtSetgsProperty3,
        SharePtSetgsProperty4,
        /// <summary>
        /// Same order as SQLDBAuthenticationMode's SQLAuthentication and WindowsNTAuthentication.
        /// </summary>
        SharePtSetgsSQLAuth,
        SharePtSetgsSQLWinAuth
    }

    /// <summary>
    /// Each SharePointWindowText member has an entry; indexing with a value outside the enum throws
    /// KeyNotFoundException.
    /// </summary>
    public static class Definitions
    {
        /// <summary>The SharePoint scope window's texts; Property1 to 4 are the keys of the content database's connection string.</summary>
        public static readonly Dictionary<SharePointWindowText, string> SharePointWindowTexts = new Dictionary<SharePointWindowText, string>
        {
            { SharePointWindowText.SharePtSetgsTitle, "Update SharePoint Configurations" },
            { SharePointWindowText.SharePtSetgsUpdateBtnText, "Update" },
            { SharePointWindowText.SharePtSetgsValidationTitle, "Validation required" },
            { SharePointWindowText.SharePtSetgsValidation1, "SharePoint server cannot be empty." },
            { SharePointWindowText.SharePtSetgsValidation2, "Username cannot be empty." },
            { SharePointWindowText.SharePtSetgsValidation3, "Password cannot be empty." },
            { SharePointWindowText.SharePtSetgsSQLValidation1, "SQL server name cannot be empty." },
            { SharePointWindowText.SharePtSetgsSQLValidation2, "SQL database name cannot be empty." },
            { SharePointWindowText.SharePtSetgsSQLValidation3, "SQL username cannot be empty." },
            { SharePointWindowText.SharePtSetgsSQLValidation4, "SQL password cannot be empty." },
            { SharePointWindowText.SharePtSetgsConnError1, "SharePoint server connection failed" },
            { SharePointWindowText.SharePtSetgsSQLConnError1, "SQL server connection failed" },
            { SharePointWindowText.SharePtSetgsMessage, "SharePoint content database" },
            { SharePointWindowText.SharePtSetgsHelpfulpath, @"SharePoint\Enable-PSRemotingForSharePoint.txt" },
            { SharePointWindowText.SharePtSetgsProperty1, "Data Source" },
            { SharePointWindowText.SharePtSetgsProperty2, "Initial Catalog" },
            { SharePointWindowText.SharePtSetgsProperty3, "User ID" },
            { SharePointWindowText.SharePtSetgsProperty4, "Password" },
            { SharePointWindowText.SharePtSetgsSQLAuth, "SQL Server Authentication" },
            { SharePointWindowText.SharePtSetgsSQLWinAuth, "Windows Authentication" }
        };
    }
}
