/*
 * Reads SQL Server catalog metadata and data for a Dynamics NAV database, and builds connections
 * and connection strings for it. GetDbConnection picks either a gateway relay connection or a
 * direct SqlConnection. The table, view and field queries all run through GetDataSet or
 * GetSingleValue. The optional "remove blank or empty" filters add one extra probe query per table
 * or per column, so they cost a round trip each. GetDataSet closes the connection after every read
 * and GetSingleValue leaves it open, so callers share one connection object whose open state
 * changes from call to call.
 */
using lanleRa.ConnectorLib;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using lanleRa.Gateway.Client;

namespace lanleRa.DynamicsNavSql.Shared
{
    /// <summary>
    /// A column as read from sys.columns: its name and its system_type_id, which GetFieldType later
    /// turns into a FieldType.
    /// </summary>
    public class DatabaseField
    {
        public string Name { get; set; }
        public int Type { get; set; }
    }

    public static class DatabaseHelper
    {
        /// <summary>
        /// A credentials entry "Type" of "Relay" sends all SQL through a gateway connection built
        /// from a token and the database name. Otherwise a SqlConnection is built, and the service
        /// "UserType" is taken as "Sql" when it is absent. Only "Windows" selects integrated
        /// security without a username or password. "Port" is optional and stays null when it is
        /// missing; "Server" and "Database" must be present. Both connection strings use a
        /// 30-second connect timeout.
        /// </summary>
        public static DbConnection GetDbConnection(Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            string type;

            if (credentials.TryGetValue("Type", out type) && type == "Relay")
            {
                return new GatewaySqlConnection(credentials["Token"], service["Database"]);
            }
            else
            {
                service.TryGetValue("Port", out var port);

                return new SqlConnection((service.ContainsKey("UserType") ? service["UserType"] : "Sql") == "Windows"
                    ? DatabaseHelper.GetWindowsConnectionString(service["Server"], port, service["Database"], 30)
                    : DatabaseHelper.GetConnectionString(service["Server"], port, service["Database"], credentials["Username"], credentials["Password"], 30));
            }
        }

        /// <summary>
        /// Produces a quoted SQL literal: O'Brien becomes 'O''Brien'. Both null and empty input
        /// give the literal for an empty string.
        /// </summary>
        public static string FormatString(string value)
        {
            // Replace ' with '' for SQL Escape
            if (!String.IsNullOrEmpty(value))
                value = "'" + value.Replace("'", "''") + "'";
            else
                value = "''";

            return value;
        }

        /// <summary>
        /// With no company prefix, this lists only names without a "$", which are the database-wide
        /// tables. With a prefix such as "CRONUS", it lists names starting with "CRONUS$". Views
        /// are left out only when includeViews is exactly false; null behaves like true.
        /// </summary>
        public static List<string> GetTables(DbConnection db, string companyPrefix, bool removeEmpty, bool? includeViews)
        {
            var sql = "";
            if (companyPrefix == null)
            {
                sql = includeViews == false ? "select name from sysobjects where xtype = 'U' and name not like '%$%'" : "select name from sysobjects where xtype in ('U', 'V') and name not like '%$%'";
            } else
            {
                sql = includeViews == false ? "select name from sysobjects where xtype = 'U' and name like '" + companyPrefix.Replace("'", "''") + "$%'" :
                    "select name from sysobjects where xtype in ('U', 'V') and name like '" + companyPrefix.Replace("'", "''") + "$%'";
            }
            var ds = DatabaseHelper.GetDataSet(db, sql);

            if (ds == null)
            {
                return new List<string>();
            }

            List<string> allTables = ds.Tables[0].Rows.Cast<DataRow>().Select(table => table["name"].ToString()).ToList();
            
            // removeEmpty runs TableHasRecords once per table, so each name costs one extra query.
            return removeEmpty ? allTables.Where(table => DatabaseHelper.TableHasRecords(db, table)).ToList() : allTables;
        }

        /// <summary>
        /// Lists every view in the database regardless of company prefix, optionally keeping only
        /// views that return at least one row.
        /// </summary>
        public static List<string> GetViews(DbConnection db, bool removeEmpty)
        {
            var sql = "select name from sysobjects where xtype = 'V'";
            var ds = DatabaseHelper.GetDataSet(db, sql);

            if (ds == null)
            {
                return new List<string>();
            }

            var views = ds.Tables[0].Rows.Cast<DataRow>().Select(table => table["name"].ToString()).ToList();

            return removeEmpty ? views.Where(table => DatabaseHelper.TableHasRecords(db, table)).ToList() : views;
        }

        /// <summary>
        /// The entity id is expected to carry a six-character prefix, the "table-" that the
        /// connector puts in front of table names, and Substring(6) strips it to get the physical
        /// table. The connection opened here is disposed before the metadata is built, and each
        /// field's name is used both as its key and as its display name.
        /// </summary>
        public static FieldMetadataResponse GetTableFields(Dictionary<string, string> service, Dictionary<string, string> credentials, string entity, string companyPrefix, bool removeBlankStrings, bool removeBlankDates, bool removeBlankNumbers, bool removeBlobs)
        {
            var table = entity.Substring(6);

            List<DatabaseField> fields;
            using (var db = DatabaseHelper.GetDbConnection(service, credentials))
            {
                fields = DatabaseHelper.GetTableFields(db, table, removeBlankStrings, removeBlankDates, removeBlankNumbers, removeBlobs);
            }

            var metadataFields = new List<FieldMetadata>();
            foreach (var field in fields)
            {
                var metadataField = new FieldMetadata(field.Name, field.Name, DatabaseHelper.GetFieldType(field.Type), false);
                metadataFields.Add(metadataField);
            }

            return new FieldMetadataResponse
            {
                Fields = metadataFields
            };
        }

        /// <summary>
        /// Appends to definedFields every physical column of the table that it does not already
        /// cover, so the list is changed in place. Scripted tables and tables without a name are
        /// left untouched.
        /// </summary>
        public static void AddAdditionalTableFields(DbConnection db, TableMetadata table, List<FieldMetadata> definedFields, string company)
        {
            if (string.IsNullOrWhiteSpace(table.Table) || !string.IsNullOrWhiteSpace(table.Script))
            {
                return;
            }

            // "{Company}" in the table name is a placeholder for the company prefix; a null
            // company removes it.
            var physicalTable = table.Table.Replace("{Company}", company ?? "");
            var alias = table.Alias ?? table.Table;
            // Fields count as belonging to this table when they have no table name or when it
            // matches the alias, the raw name or the resolved name, compared without regard to
            // case.
            var definedFieldNames = definedFields
                    .Where(field => string.IsNullOrWhiteSpace(field.TableName)
                        || string.Equals(field.TableName, alias, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(field.TableName, table.Table, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(field.TableName, physicalTable, StringComparison.OrdinalIgnoreCase))
                    .Select(field => field.Field)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Column names are compared after every non-alphanumeric character is turned into "_",
            // so "No." and "No_" collide here.
            var usedColumnNames = definedFields
                    .Select(field => Regex.Replace(field.Name, @"[^a-zA-Z0-9]", "_"))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The connection is opened here, and closed in finally, only when it arrived closed,
            // so a caller's open connection keeps its state.
            var closeConnection = db.State == ConnectionState.Closed;

            try
            {
                if (closeConnection)
                {
                    db.Open();
                }

                using (var command = db.CreateCommand())
                {
                    command.CommandText = "SELECT name, system_type_id FROM sys.columns WHERE object_id = OBJECT_ID(@table) ORDER BY column_id";
                    var tableParameter = command.CreateParameter();
                    tableParameter.ParameterName = "@table";
                    // The name is bracketed with "]" doubled, so that OBJECT_ID reads names
                    // containing "$", spaces or dots as one identifier.
                    tableParameter.Value = "[" + physicalTable.Replace("]", "]]") + "]";
                    command.Parameters.Add(tableParameter);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var fieldName = reader.GetString(0);
                            // Add returns false for a column that is already defined, and that
                            // column is skipped.
                            if (!definedFieldNames.Add(fieldName))
                            {
                                continue;
                            }

                            var columnName = fieldName;
                            var suffix = 2;
                            // On a clash the alias and a counter are appended until the sanitized
                            // name is free. For example, "No." clashing in alias "Cust" becomes
                            // "No. (Cust 2)", then "No. (Cust 3)".
                            while (!usedColumnNames.Add(Regex.Replace(columnName, @"[^a-zA-Z0-9]", "_")))
                            {
                                columnName = fieldName + " (" + alias + " " + suffix + ")";
                                suffix++;
                            }

                            // Column type codes are read through Convert because the reader may
                            // not return system_type_id as an Int32.
                            definedFields.Add(new FieldMetadata(alias, fieldName, columnName, DatabaseHelper.GetFieldType(Convert.ToInt32(reader.GetValue(1))), false));
                        }
                    }
                }
            }
            finally
            {
                if (closeConnection && db.State != ConnectionState.Closed)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Maps sys.columns system_type_id values to connector field types. Any id not listed,
        /// including timestamp, falls back to String.
        /// </summary>
        private static FieldType GetFieldType(int type)
        {
            switch (type)
            {
                case 40:  // date
                case 42:  // datetime2
                case 43:  // datetimeoffset
                case 58:  // smalldatetime
                case 61:  // datetime
                    return FieldType.DateTime;
                case 41:  // time
                    return FieldType.Time;
                case 35:  // text
                case 99:  // ntext
                    return FieldType.Text;
                case 48:  // tinyint
                case 104: // bit
                    return FieldType.Boolean;
                case 52: // smallint
                case 56: // int
                case 127: // bigint
                    return FieldType.Integer;
                case 59:  // real
                case 60:  // money
                case 62:  // float
                case 106: // decimal
                case 108: // numeric
                case 122: // smallmoney
                    return FieldType.Decimal;
                case 34:  // image
                case 165: // varbinary
                case 173: // binary
                    return FieldType.Blob;
                case 167: // varchar
                case 231: // nvarchar
                    return FieldType.String;
                case 36: // uniqueidentifier
                    return FieldType.Guid;
                case 189: // timestamp
                    return FieldType.String;
                default:
                    return FieldType.String;
            }
        }

        /// <summary>
        /// Covers the same three binary type ids that GetFieldType maps to Blob.
        /// </summary>
        private static bool IsBlob(int type)
        {
            switch (type)
            {
                case 34:  // image
                case 165: // varbinary
                case 173: // binary
                    return true;
            }

            return false;
        }

        private static List<DatabaseField> GetTableFields(DbConnection db, string table, bool removeBlankStrings, bool removeBlankDates, bool removeBlankNumbers, bool removeBlobs)
        {
            // Columns come back in column_id order, so the field list follows the table's column
            // order.
            var sql = "select name, system_type_id from sys.columns where object_id = OBJECT_ID('" + table?.Replace("'", "''") + "') order by column_id";
            var ds = DatabaseHelper.GetDataSet(db, sql);

            List<DatabaseField> allFields = new List<DatabaseField>();

            if (ds == null)
            {
                return allFields;
            }


            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dRow in ds.Tables[0].Rows)
                {
                    var field = dRow["name"].ToString();
                    var type = int.Parse(dRow["system_type_id"].ToString());

                    // Each column may trigger its own emptiness probe query in AddTableField
                    // before it is kept.
                    if (DatabaseHelper.AddTableField(db, table, field, type, removeBlankStrings, removeBlankDates, removeBlankNumbers, removeBlobs))
                    {
                        var databaseField = new DatabaseField
                        {
                            Name = field,
                            Type = type
                        };
                        
                        allFields.Add(databaseField);
                    }
                }
            }

            return allFields;
        }

        /// <summary>
        /// DEX_ROW_ID and DEX_ROW_TS are always dropped. Blank checks apply only to DateTime,
        /// Decimal, String and Text types. Integer, Boolean, Time, Guid and Blob columns pass
        /// whenever blobs are not being removed. If a probe query fails it returns null, and the
        /// column is then treated as empty and dropped.
        /// </summary>
        private static bool AddTableField(DbConnection db, string table, string field, int type, bool removeBlankStrings, bool removeBlankDates, bool removeBlankNumbers, bool removeBlobs)
        {
            if (field == "DEX_ROW_ID" || field == "DEX_ROW_TS")
            {
                return false;
            }

            if (removeBlobs && DatabaseHelper.IsBlob(type))
            {
                return false;
            }

            if (removeBlankStrings || removeBlankDates || removeBlankNumbers)
            {
                switch(DatabaseHelper.GetFieldType(type))
                {
                    case FieldType.DateTime: return !removeBlankDates || DatabaseHelper.HasNonEmptyDates(db, table, field);
                    case FieldType.Decimal: return !removeBlankNumbers || DatabaseHelper.HasNonEmptyNumbers(db, table, field);
                    case FieldType.String: return !removeBlankStrings || DatabaseHelper.HasNonEmptyStrings(db, table, field);
                    case FieldType.Text: return !removeBlankStrings || DatabaseHelper.HasNonEmptyStrings(db, table, field);
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Unlike the private GetTableFields, this query has no ORDER BY, so the order of the names
        /// is not fixed.
        /// </summary>
        public static List<string> GetTableFieldNames(DbConnection db, string table)
        {
            var sql = "select name from sys.columns where object_id = OBJECT_ID('" + table?.Replace("'", "''") + "')";
            var ds = DatabaseHelper.GetDataSet(db, sql);

            List<string> allFields = new List<string>();

            if (ds == null)
            {
                return allFields;
            }

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                allFields.AddRange(ds.Tables[0].Rows.Cast<DataRow>().Select(row => row[0].ToString()));
            }

            return allFields;
        }

        public static HashSet<string> GetTableColumnSet(DbConnection db, string tableName)
        {
            return DatabaseHelper.GetTableFieldNames(db, tableName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the NAV database version number. Returns 0 when the property table is missing,
        /// when the query fails or when the value is not an integer, because GetSingleValue reports
        /// failures as null.
        /// </summary>
        public static int GetNavVersion(DbConnection db)
        {
            var version = DatabaseHelper.GetSingleValue(db, "SELECT databaseversionno FROM [$ndo$dbproperty]");
            if (version != null && int.TryParse(version.ToString(), out int result))
            {
                return result;
            }

            return 0;
        }

        public static int GetNavVersion(Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            using (var db = DatabaseHelper.GetDbConnection(service, credentials))
            {
                return DatabaseHelper.GetNavVersion(db);
            }
        }

        public static bool TableExists(DbConnection db, string name)
        {
            return ObjectExists(db, name, "U");
        }

        /// <summary>
        /// Matches the exact object name and sysobjects xtype, for example "U" for user tables.
        /// </summary>
        private static bool ObjectExists(DbConnection db, string name, string type)
        {
            var sql = $"select * from sysobjects where xtype = '{type?.Replace("'", "''")}' and name = '{name?.Replace("'", "''")}'";
            var ds = DatabaseHelper.GetDataSet(db, sql);

            if (ds == null)
            {
                return false;
            }

            return ds.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Runs the caller's SQL unchanged and reports whether it returned any row.
        /// </summary>
        public static bool RecordExists(DbConnection db, string sql)
        {
            var ds = DatabaseHelper.GetDataSet(db, sql);

            if (ds == null)
            {
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                return false;
            }

            return ds.Tables[0].Rows.Count > 0;
        }

        private static bool TableHasRecords(DbConnection db, string table)
        {
            // Counting over TOP 1 gives only 0 or 1, so large tables are not scanned. A failed
            // query yields null, which Convert.ToInt32 turns into 0, so the table reads as empty.
            var sql = "select count(*) from (select top 1 * from " + DatabaseHelper.QuoteIdentifier(table) + ") A";
            var count = Convert.ToInt32(DatabaseHelper.GetSingleValue(db, sql));
            return count > 0;
        }

        private static bool HasNonEmptyStrings(DbConnection db, string table, string field)
        {
            var quotedTable = DatabaseHelper.QuoteIdentifier(table);
            var quotedField = DatabaseHelper.QuoteIdentifier(field);
            // Casting to nvarchar(max) lets text and ntext be compared. rtrim makes values made
            // only of spaces count as blank, and NULLs never satisfy the condition.
            var sql = $"select top 1 {quotedField} from {quotedTable} where rtrim(cast({quotedField} as nvarchar(max))) != ''";
            return DatabaseHelper.GetSingleValue(db, sql) != null;
        }

        private static bool HasNonEmptyDates(DbConnection db, string table, string field)
        {
            var quotedTable = DatabaseHelper.QuoteIdentifier(table);
            var quotedField = DatabaseHelper.QuoteIdentifier(field);
            // 1900-01-01 is treated as the blank date, so only other non-NULL dates count.
            var sql = $"select top 1 {quotedField} from {quotedTable} where {quotedField} != '1900-01-01'";
            return DatabaseHelper.GetSingleValue(db, sql) != null;
        }

        private static bool HasNonEmptyNumbers(DbConnection db, string table, string field)
        {
            var quotedTable = DatabaseHelper.QuoteIdentifier(table);
            var quotedField = DatabaseHelper.QuoteIdentifier(field);
            var sql = $"select top 1 {quotedField} from {quotedTable} where {quotedField} != 0";
            return DatabaseHelper.GetSingleValue(db, sql) != null;
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any "]": a]b becomes [a]]b].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name?.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Opens the connection if needed, loads the first result set into one table, then closes
        /// the connection, even one the caller had opened. The timeout is 1000 seconds. Errors from
        /// the query are not caught here and reach the caller.
        /// </summary>
        public static DataSet GetDataSet(DbConnection db, string sql)
        {
            if (db.State == ConnectionState.Closed)
            {
                 db.Open();
            }

            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandTimeout = 1000;

                var ds = new DataSet();
                var dt = new DataTable();

                using (var reader = command.ExecuteReader())
                {
                    dt.Load(reader);
                    ds.Tables.Add(dt);

                    db.Close();

                    return ds;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there are no rows. Any
        /// exception, including a failure to open, is also turned into null. The connection is left
        /// open.
        /// </summary>
        public static object GetSingleValue(DbConnection db, string sql)
        {
            try
            {
                if (db.State == ConnectionState.Closed)
                {
                    db.Open();
                }

                using (var command = db.CreateCommand())
                {
                    command.CommandText = sql;

                    return command.ExecuteScalar();
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetConnectionString(string server, string port, string database, string username, string password, int timeout)
        {
            var isIpAddress = DatabaseHelper.IsServerIpAddress(server);
            if (!string.IsNullOrWhiteSpace(port))
            {
                server = server + "," + port;
            }
            if (!isIpAddress)
            {
                return $"Server={server};Database={database};User ID={username};Password={password};Connection Timeout={timeout};TrustServerCertificate=True";
            }

            return $"Data Source={server};Initial Catalog={database};User ID={username};Password={password};Connection Timeout={timeout};TrustServerCertificate=True";
        }

        /// <summary>
        /// Same layout as GetConnectionString, but it authenticates with the process's Windows
        /// identity instead of a username and password.
        /// </summary>
        private static string GetWindowsConnectionString(string server, string port, string database,  int timeout)
        {
            var isIpAddress = DatabaseHelper.IsServerIpAddress(server);
            if (!string.IsNullOrWhiteSpace(port))
            {
                server = server + "," + port;
            }
            if (!isIpAddress)
            {
                return $"Server={server};Database={database};Integrated Security=SSPI;Connection Timeout={timeout};TrustServerCertificate=True";
            }

            return $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;Connection Timeout={timeout};TrustServerCertificate=True";
        }

        private static bool IsServerIpAddress(string server)
        {
            return IPAddress.TryParse(server, out _);
        }
    }
}
