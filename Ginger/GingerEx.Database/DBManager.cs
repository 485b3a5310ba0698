using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace GingerEx.Database
{
    /// <summary>
    /// The local SQLite databases: one file "{DatabaseName}.db" in the storage folder (an empty
    /// name is the default database "GingerEx"). Each connection opens the file and attaches it
    /// again under the schema name "dbo", so queries may name objects as [dbo].[name] or without
    /// a schema; objects created without a schema go into the file. The file is kept in WAL mode,
    /// so reading through "dbo" never blocks a write through the plain name.
    /// </summary>
    public static class DBManager
    {
        public const string DefaultDatabaseName = "GingerEx";

        /// <summary>The file of the database, created on first use.</summary>
        public static string GetDatabasePath(string databaseName)
        {
            return Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), (string.IsNullOrEmpty(databaseName) ? DefaultDatabaseName : databaseName) + ".db");
        }

        /// <summary>Creates the default database file when it is missing.</summary>
        public static void CreateDatabase()
        {
            using (OpenConnection(DefaultDatabaseName)) { }
        }

        /// <summary>Gives the existing table of each target (each scope's, for a per-organisation one; a view over another target's data has none) the columns it has gained since.</summary>
        public static void ManageDBTableStructure()
        {
            List<string> organisations = Settings.ScopeConfig.Load().Select(s => s.OrganizationName).ToList();
            IEnumerable<TargetDetail> tables = DBSettings.Load().TargetDetails.SelectMany(t => t.IsPerOrganisation ? organisations.Select(o => TargetDetail.GetTargetDetail(t.TargetName, o)) : new[] { t });
            foreach (TargetDetail targetDetail in tables.Where(t => t.SyncTarget == null && IsThisTableExists(t.TableName, t.DatabaseName)))
            {
                using (SqliteConnection connection = OpenConnection(targetDetail.DatabaseName))
                {
                    AddMissingColumns(connection, targetDetail.TableName, targetDetail.Columns);
                }
            }
        }

        /// <summary>Whether a table or view of this name (any case) is in the database.</summary>
        public static bool IsThisTableExists(string tableName, string databaseName)
        {
            return GetData(databaseName, "SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name = @name COLLATE NOCASE", new Dictionary<string, object> { { "@name", tableName } }).Rows.Count > 0;
        }

        /// <summary>The rows of the query; the parameters are bound by their names (e.g. "@PlanId").</summary>
        public static DataTable GetData(string databaseName, string query, IDictionary<string, object> parameters = null)
        {
            using (SqliteConnection connection = OpenConnection(databaseName))
            using (SqliteCommand command = CreateCommand(connection, query, parameters))
            using (IDataReader reader = command.ExecuteReader())
            {
                DataTable data = new DataTable();
                data.Load(reader);
                return data;
            }
        }

        /// <summary>The rows of the query as column name to value (null for a database null).</summary>
        public static List<Dictionary<string, object>> GetDataAsDic(string databaseName, string query)
        {
            DataTable data = GetData(databaseName, query);
            return data.Rows.Cast<DataRow>().Select(row => data.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row.IsNull(c) ? null : row[c])).ToList();
        }

        /// <summary>Runs a statement; gives the number of rows it changed.</summary>
        public static int RunQuery(string databaseName, string query, IDictionary<string, object> parameters = null)
        {
            using (SqliteConnection connection = OpenConnection(databaseName))
            using (SqliteCommand command = CreateCommand(connection, query, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes each row into the target's table: the row whose keyColumn holds the row's key
        /// gets the row's values, other columns keep theirs; a row with a new key is added.
        /// A column the table lacks is added first when the target names it (with its type) or it is a
        /// custom field ("[CF]" + name); other values, such as those a view gives under other names, are not written.
        /// </summary>
        public static void UpdateExistingData(TargetDetail targetDetail, string keyColumn, List<Dictionary<string, object>> rows)
        {
            using (SqliteConnection connection = OpenConnection(targetDetail.DatabaseName))
            // Deferred: an immediate transaction would take the file's write lock twice, as the
            // main database and as "dbo".
            using (SqliteTransaction transaction = connection.BeginTransaction(true))
            {
                List<string> tableColumns = AddMissingColumns(connection, targetDetail.TableName, rows.SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).Where(c => targetDetail.Columns.ContainsKey(c) || c.StartsWith("[CF]")).ToDictionary(c => c, c => targetDetail.Columns.ContainsKey(c) ? targetDetail.Columns[c] : string.Empty));
                foreach (Dictionary<string, object> row in rows)
                {
                    List<string> columns = row.Keys.Where(c => tableColumns.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
                    Dictionary<string, object> parameters = columns.Select((column, i) => new { column, i }).ToDictionary(c => "@p" + c.i, c => row[c.column]);
                    string update = "UPDATE " + QuoteName(targetDetail.TableName) + " SET " + string.Join(", ", columns.Select((c, i) => QuoteName(c) + " = @p" + i))
                        + " WHERE " + QuoteName(keyColumn) + " = @p" + columns.FindIndex(c => c.Equals(keyColumn, StringComparison.OrdinalIgnoreCase));
                    using (SqliteCommand command = CreateCommand(connection, update, parameters))
                    {
                        if (command.ExecuteNonQuery() > 0)
                        {
                            continue;
                        }
                    }
                    string insert = "INSERT INTO " + QuoteName(targetDetail.TableName) + " (" + string.Join(", ", columns.Select(QuoteName)) + ") VALUES (" + string.Join(", ", parameters.Keys) + ")";
                    using (SqliteCommand command = CreateCommand(connection, insert, parameters))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>Drops the columns of these custom fields ("[CF]" + name) from the Planner tasks' table.</summary>
        public static void DeleteCustomFieldsInDB(List<string> customFields)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(Utilities.Target.PlannerTask.ToString(), null);
            if (!IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                return;
            }
            List<string> columns = GetData(targetDetail.DatabaseName, "PRAGMA table_info(" + QuoteName(targetDetail.TableName) + ")").Rows.Cast<DataRow>().Select(r => r["name"].ToString()).ToList();
            foreach (string column in customFields.Select(f => "[CF]" + f).Where(c => columns.Contains(c, StringComparer.OrdinalIgnoreCase)))
            {
                RunQuery(targetDetail.DatabaseName, "ALTER TABLE " + QuoteName(targetDetail.TableName) + " DROP COLUMN " + QuoteName(column));
            }
        }

        /// <summary>A table or column name as an SQL identifier; it may hold brackets, as "[CF]Risk" does.</summary>
        internal static string QuoteName(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteConnection OpenConnection(string databaseName)
        {
            string path = GetDatabasePath(databaseName);
            SqliteConnection connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            using (SqliteCommand command = CreateCommand(connection, "PRAGMA journal_mode=WAL; ATTACH DATABASE @path AS dbo", new Dictionary<string, object> { { "@path", path } }))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string query, IDictionary<string, object> parameters)
        {
            SqliteCommand command = new SqliteCommand(query, connection);
            foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>Adds the columns the table lacks; gives the table's columns.</summary>
        private static List<string> AddMissingColumns(SqliteConnection connection, string tableName, Dictionary<string, string> columns)
        {
            List<string> existing = new List<string>();
            using (SqliteCommand command = CreateCommand(connection, "PRAGMA table_info(" + QuoteName(tableName) + ")", null))
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    existing.Add(reader["name"].ToString());
                }
            }
            foreach (KeyValuePair<string, string> column in columns.Where(c => !existing.Contains(c.Key, StringComparer.OrdinalIgnoreCase)))
            {
                using (SqliteCommand command = CreateCommand(connection, "ALTER TABLE " + QuoteName(tableName) + " ADD COLUMN " + QuoteName(column.Key) + " " + column.Value, null))
                {
                    command.ExecuteNonQuery();
                }
                existing.Add(column.Key);
            }
            return existing;
        }
    }
}
