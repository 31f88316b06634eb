using System.Data;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsSL.Shared.Helpers;

public static class DatabaseHelper
{
    /// <summary>
    /// A SQL login connection to a database on the service's server (",port" appended when given). A
    /// blank database is the system database (service "Database"); of a company key
    /// "database:company" only the database part is used.
    /// </summary>
    public static SqlConnection GetSqlConnection(string database, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        service.TryGetValue("Port", out var port);
        return new SqlConnection(new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrWhiteSpace(port) ? service["Server"] : service["Server"] + "," + port,
            InitialCatalog = string.IsNullOrWhiteSpace(database) ? service["Database"] : database.Split(':')[0],
            UserID = credentials["Username"],
            Password = credentials["Password"],
            ConnectTimeout = 30,
            TrustServerCertificate = true,
        }.ConnectionString);
    }

    internal static List<string[]> Rows(string database, BaseRequest request, string sql, params (string Name, object Value)[] parameters)
    {
        using var db = GetSqlConnection(database, request.Service, request.Credentials);
        return Rows(db, sql, parameters);
    }

    /// <summary>
    /// Runs sql with its parameters on db (opened if closed) and gives each row's values as text,
    /// trimmed because SL pads its char columns.
    /// </summary>
    internal static List<string[]> Rows(SqlConnection db, string sql, params (string Name, object Value)[] parameters)
    {
        if (db.State == ConnectionState.Closed)
        {
            db.Open();
        }

        using var command = new SqlCommand(sql, db);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        using var reader = command.ExecuteReader();
        var rows = new List<string[]>();
        while (reader.Read())
        {
            rows.Add([.. Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))!.Trim())]);
        }

        return rows;
    }

    /// <summary>The columns of a table or view, in order, as (name, sys.columns system_type_id).</summary>
    internal static List<string[]> Columns(SqlConnection db, string entity) =>
        Rows(db, "select name, system_type_id from sys.columns where object_id = OBJECT_ID(@name) order by column_id", ("@name", Quote(entity)));

    internal static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

    /// <summary>Maps sys.types system_type_id to a field type; unknown ids (char, timestamp…) are String.</summary>
    internal static FieldType GetFieldType(int type) => type switch
    {
        40 or 42 or 43 or 58 or 61 => FieldType.DateTime,
        41 => FieldType.Time,
        35 or 99 => FieldType.Text,
        104 => FieldType.Boolean,
        48 or 52 or 56 or 127 => FieldType.Integer,
        59 or 60 or 62 or 106 or 108 or 122 => FieldType.Decimal,
        34 or 165 or 173 => FieldType.Blob,
        36 => FieldType.Guid,
        _ => FieldType.String,
    };
}
