/*
 * Gets the connection string of an on-premises SharePoint farm's content database and checks that
 * a SQL Server database can be opened. GetSharePtConnectionStr asks the server through a
 * PowerShell session; SharePtSQlDBTestConnection builds a connection string from a
 * SharePointDBDetail and opens it once. Both log exceptions through Tracer and report failure by
 * returning false, with the exception's message in a ref string.
 */
using ElreVan.Utilities;
using GingerEx.GExManager;
using GingerEx.Utilities;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;

namespace GingerEx.Settings
{
    /// <summary>The content database of an on-premises SharePoint farm.</summary>
    public static class SharePointSettings
    {
        /// <summary>
        /// Reads the farm's content database connection string (and the farm's build as details)
        /// through a remote session to the server; on failure the connection string holds why.
        /// </summary>
        public static bool GetSharePtConnectionStr(string sharePointServer, string userName, string password, ref string connectionString, ref string details)
        {
            try
            {
                // The server and credentials go to OpenSession as a ScopeConfig; the using
                // disposes the session on every return, the early false included.
                ScopeConfig scope = new ScopeConfig { SharePointServer = sharePointServer, UserName = userName, Password = password };
                using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, PowershellModule.Sharepoint))
                {
                    // Only the first content database counts; a farm with several yields the first
                    // one's connection string.
                    PSObject database = PSRunspaceUtil.Run(ps, "Get-SPContentDatabase", null).FirstOrDefault();
                    if (database == null)
                    {
                        connectionString = "The farm of " + sharePointServer + " has no content database.";
                        return false;
                    }
                    connectionString = database.Properties["DatabaseConnectionString"].Value.ToString();
                    // First throws when Get-SPFarm returns nothing; any throw here lands in the
                    // catch, which overwrites connectionString with the message, and details keeps
                    // the caller's value on every failure.
                    details = PSRunspaceUtil.Run(ps, "Get-SPFarm", null).First().Properties["BuildVersion"].Value.ToString();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                connectionString = ex.Message;
                return false;
            }
        }

        /// <summary>Opens a connection to the SQL Server database.</summary>
        public static bool SharePtSQlDBTestConnection(SharePointDBDetail dbDetail, ref string message)
        {
            // dbDetail must not be null, as it is read outside the try. The builder escapes each
            // value, so a password holding a semicolon stays one value.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = dbDetail.ServerName, InitialCatalog = dbDetail.DatabaseName, ConnectTimeout = 15 };
            if (dbDetail.AuthenticationMode == SQLDBAuthenticationMode.WindowsNTAuthentication)
            {
                // Windows mode signs in as the account running this process, so UserName and
                // Password are ignored.
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = dbDetail.UserName;
                builder.Password = dbDetail.Password;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    // Open throws on any failure, so message gets the success text only after a
                    // real connection, which closes at once.
                    connection.Open();
                    message = "Connected to " + dbDetail.DatabaseName + " on " + dbDetail.ServerName + ".";
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                message = ex.Message;
                return false;
            }
        }
    }
}
