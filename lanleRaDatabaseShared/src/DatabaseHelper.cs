using lanleRa.Microservice.Shared.Enums;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace lanleRa.Database.Shared;

public static class DatabaseHelper
{
    /// <summary>
    /// A non-blank connection string is used as given; otherwise a SQL login to Server (",Port" when
    /// Port is set) and Database from service, with Username and Password from credentials.
    /// </summary>
    public static DbConnection GetDbConnection(Dictionary<string, string> service, Dictionary<string, string> credentials, string connectionString)
    {
        if (!string.IsNullOrWhiteSpace(connectionString))
        {
            return new SqlConnection(connectionString);
        }

        service.TryGetValue("Port", out var port);
        return new SqlConnection(new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrWhiteSpace(port) ? service["Server"] : service["Server"] + "," + port,
            InitialCatalog = service["Database"],
            UserID = credentials["Username"],
            Password = credentials["Password"],
            ConnectTimeout = 30,
            TrustServerCertificate = true
        }.ConnectionString);
    }

    /// <summary>
    /// Runs the sql with its parameters ("@name" to value) and closes the connection after loading.
    /// </summary>
    public static async Task<DataTable> GetDataTable(DbConnection db, string sql, Dictionary<string, object> parameters)
    {
        if (db.State == ConnectionState.Closed)
        {
            await db.OpenAsync();
        }

        await using var command = db.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 1000;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        var table = new DataTable();
        await using (var reader = await command.ExecuteReaderAsync())
        {
            table.Load(reader);
        }
        await db.CloseAsync();
        return table;
    }

    /// <summary>
    /// A bracketed identifier with ']' doubled, so any catalog name stays one identifier.
    /// </summary>
    public static string QuoteIdentifier(string name)
    {
        return "[" + (name ?? "").Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Maps an INFORMATION_SCHEMA DATA_TYPE to a field type as the NAV connector's helper maps system type
    /// ids, except that tinyint is a number here; unknown types are String.
    /// </summary>
    public static FieldType GetFieldType(string type)
    {
        return type?.ToLowerInvariant() switch
        {
            "date" or "datetime" or "datetime2" or "datetimeoffset" or "smalldatetime" => FieldType.DateTime,
            "time" => FieldType.Time,
            "text" or "ntext" => FieldType.Text,
            "bit" => FieldType.Boolean,
            "tinyint" or "smallint" or "int" or "bigint" => FieldType.Integer,
            "real" or "money" or "float" or "decimal" or "numeric" or "smallmoney" => FieldType.Decimal,
            "image" or "varbinary" or "binary" => FieldType.Blob,
            "uniqueidentifier" => FieldType.Guid,
            _ => FieldType.String,
        };
    }
}
