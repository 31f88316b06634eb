using Bugsnag;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Data;
using System.Data.Common;

namespace lanleRa.Database.Shared;

/// <summary>
/// A plain SQL Server database: the tables and views of one schema (service "Schema", "dbo" when
/// blank), their columns, and the query of one of them. A request's Company names the database to
/// read; a blank one means the service's Database.
/// </summary>
public class Connector(Dictionary<string, string> service, Dictionary<string, string> credentials, string connectionString, IClient bugsnag)
{
    private const string Tables = "BASE TABLE", Views = "VIEW";
    private readonly IClient client = bugsnag;

    public DbConnection GetSqlConnection()
    {
        return DatabaseHelper.GetDbConnection(service, credentials, connectionString);
    }

    /// <summary>
    /// TABLE gives an EntityMetadataResponse and PHYSICALTABLE a TableMetadataResponse of the tables,
    /// with the views too unless IncludeViews is false. PHYSICALVIEW gives the views only. ATTRIBUTE
    /// gives a FieldMetadataResponse of the Entity's columns, or null when it has none.
    /// </summary>
    public async Task<object> GetMetadata(MetadataRequest request, IClient bugsnag)
    {
        var requestService = request.Service ?? service;
        var (database, schema) = GetTarget(requestService, request.Company);
        using var db = DatabaseHelper.GetDbConnection(requestService, request.Credentials ?? credentials, connectionString);

        switch (request.Type)
        {
            case MetadataType.TABLE:
                var tables = await GetTables(db, database, schema, Tables, request.IncludeViews == false ? Tables : Views);
                return new EntityMetadataResponse
                {
                    Entities = tables.Select(table => new EntityMetadata(table.Table, table.Table) { Company = table.DatabaseName }).ToList()
                };
            case MetadataType.PHYSICALTABLE:
                return new TableMetadataResponse { Tables = await GetTables(db, database, schema, Tables, request.IncludeViews == false ? Tables : Views) };
            case MetadataType.PHYSICALVIEW:
                return new TableMetadataResponse { Tables = await GetTables(db, database, schema, Views, Views) };
            case MetadataType.ATTRIBUTE:
                var columns = await DatabaseHelper.GetDataTable(db,
                    "select COLUMN_NAME, DATA_TYPE from " + DatabaseHelper.QuoteIdentifier(database) + ".INFORMATION_SCHEMA.COLUMNS " +
                    "where TABLE_SCHEMA = @schema and TABLE_NAME = @table order by ORDINAL_POSITION",
                    new() { ["@schema"] = schema, ["@table"] = request.Entity });
                return columns.Rows.Count == 0 ? null : new FieldMetadataResponse
                {
                    Fields = columns.Rows.Cast<DataRow>()
                        .Select(row => new FieldMetadata((string)row[0], (string)row[0], DatabaseHelper.GetFieldType(row[1] as string)))
                        .ToList()
                };
            default:
                throw new NotSupportedException("Metadata type " + request.Type + " is not supported.");
        }
    }

    /// <summary>
    /// Selects the query's fields (every column when none), each under its alias, from the Entity
    /// in the schema of the Company's database; MaxRecords above 0 adds a top. A blank Entity gives
    /// null.
    /// </summary>
    public string GetQuerySql(QueryRequest request, IClient bugsnag)
    {
        if (string.IsNullOrWhiteSpace(request.Entity))
        {
            return null;
        }

        var (database, schema) = GetTarget(request.Service ?? service, request.Company);
        var fields = (request.Query.Fields ?? []).Select(field =>
            (!string.IsNullOrWhiteSpace(field.Script) ? field.Script
                : string.IsNullOrWhiteSpace(field.TableName) ? DatabaseHelper.QuoteIdentifier(field.Name)
                : DatabaseHelper.QuoteIdentifier(field.TableName) + "." + DatabaseHelper.QuoteIdentifier(field.Name))
            + (string.IsNullOrWhiteSpace(field.Alias) ? "" : " as " + DatabaseHelper.QuoteIdentifier(field.Alias))).ToList();

        return "select " + (request.Query.MaxRecords > 0 ? "top " + request.Query.MaxRecords + " " : "")
            + (fields.Count > 0 ? string.Join(", ", fields) : "*")
            + " from " + DatabaseHelper.QuoteIdentifier(database) + "." + DatabaseHelper.QuoteIdentifier(schema) + "." + DatabaseHelper.QuoteIdentifier(request.Entity);
    }

    /// <summary>
    /// Valid when the service's database can be opened and its schema holds a table or view. A
    /// failure is reported to Bugsnag and returned as its message.
    /// </summary>
    public async Task<(bool valid, string message)> Validate(IClient bugsnag)
    {
        try
        {
            var (database, schema) = GetTarget(service, null);
            using var db = GetSqlConnection();
            return (await GetTables(db, database, schema, Tables, Views)).Count > 0
                ? (true, null)
                : (false, "No tables or views found in schema '" + schema + "' of database '" + database + "'");
        }
        catch (Exception ex)
        {
            (bugsnag ?? client)?.Notify(ex);
            return (false, ex.Message);
        }
    }

    private static (string Database, string Schema) GetTarget(Dictionary<string, string> service, string company)
    {
        service.TryGetValue("Schema", out var schema);
        return (string.IsNullOrWhiteSpace(company) ? service["Database"] : company, string.IsNullOrWhiteSpace(schema) ? "dbo" : schema);
    }

    /// <summary>
    /// The schema's objects of the two TABLE_TYPEs (the same one twice for one type), by name.
    /// </summary>
    private static async Task<List<TableMetadata>> GetTables(DbConnection db, string database, string schema, string type, string otherType)
    {
        var table = await DatabaseHelper.GetDataTable(db,
            "select TABLE_CATALOG, TABLE_NAME from " + DatabaseHelper.QuoteIdentifier(database) + ".INFORMATION_SCHEMA.TABLES " +
            "where TABLE_SCHEMA = @schema and TABLE_TYPE in (@type, @otherType) order by TABLE_NAME",
            new() { ["@schema"] = schema, ["@type"] = type, ["@otherType"] = otherType });

        return table.Rows.Cast<DataRow>().Select(row => new TableMetadata((string)row[1]) { DatabaseName = (string)row[0] }).ToList();
    }
}
