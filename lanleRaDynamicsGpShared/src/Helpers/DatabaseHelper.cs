using System.Data.Common;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsGp.Shared.Helpers;

public static class DatabaseHelper
{
    /// <summary>
    /// GP keeps each company in its own database, named by the company's INTERID; a null or empty
    /// company connects to the configured system database, with a SQL login.
    /// </summary>
    public static DbConnection GetDbConnection(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var database = string.IsNullOrEmpty(company) ? service["Database"] : company;

        // A blank port leaves the server name without a ",port" suffix.
        service.TryGetValue("Port", out var port);
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrWhiteSpace(port) ? service["Server"] : service["Server"] + "," + port,
            InitialCatalog = database,
            ConnectTimeout = 30,
            TrustServerCertificate = true,
            UserID = credentials["Username"] ?? "",
            Password = credentials["Password"] ?? "",
        };

        return new SqlConnection(builder.ConnectionString);
    }

    /// <summary>
    /// Runs sql on the company's database (null = system database) and maps each row.
    /// </summary>
    internal static List<T> Read<T>(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials,
        string sql, Func<DbDataReader, T> map, params (string Name, object Value)[] parameters)
    {
        using var db = GetDbConnection(company, service, credentials);
        db.Open();
        using var command = db.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 45;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read())
        {
            rows.Add(map(reader));
        }

        return rows;
    }

    /// <summary>
    /// Names of the database's objects of one sys.objects type ("U" tables, "V" views), by name.
    /// </summary>
    internal static List<string> GetObjects(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials, string type) =>
        Read(company, service, credentials, "select name from sys.objects where type = @type order by name", reader => reader.GetString(0), ("@type", type));

    /// <summary>
    /// The table or view behind a "table-" or "view-" id or a list's id; null for any other id.
    /// </summary>
    internal static string? GetObjectName(string entity) =>
        new[] { "table-", "view-" }.Where(prefix => entity.StartsWith(prefix, StringComparison.Ordinal))
            .Select(prefix => entity[prefix.Length..])
            .Concat(MetadataHelper.Lists.Where(list => list.Entity == entity).Select(list => list.Table)).FirstOrDefault();

    /// <summary>
    /// The columns of a table or view in column order, tagged with its name as table alias. GP's
    /// row id and timestamp columns DEX_ROW_ID and DEX_ROW_TS are left out.
    /// </summary>
    internal static List<FieldMetadata> GetFields(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials, string table) =>
        Read(company, service, credentials, "select name, system_type_id from sys.columns where object_id = OBJECT_ID(@table) order by column_id",
                reader => new FieldMetadata(table, reader.GetString(0), reader.GetString(0), GetFieldType(Convert.ToInt32(reader.GetValue(1)))),
                ("@table", "[" + table.Replace("]", "]]") + "]"))
            .Where(field => field.Field is not ("DEX_ROW_ID" or "DEX_ROW_TS"))
            .ToList();

    /// <summary>
    /// Maps sys.types system_type_id to a field type; GP keeps dates in datetime columns, so date,
    /// smalldatetime and datetime are Date; GP's tinyint check boxes are Boolean, and unknown ids
    /// fall back to String.
    /// </summary>
    private static FieldType GetFieldType(int type) => type switch
    {
        40 or 58 or 61 => FieldType.Date,
        42 or 43 => FieldType.DateTime,
        41 => FieldType.Time,
        35 or 99 => FieldType.Text,
        48 or 104 => FieldType.Boolean,
        52 or 56 or 127 => FieldType.Integer,
        59 or 60 or 62 or 106 or 108 or 122 => FieldType.Decimal,
        34 or 165 or 173 => FieldType.Blob,
        36 => FieldType.Guid,
        _ => FieldType.String,
    };
}
