/*
 * Tests SqlServerConnector against the fixture's SALESDB, using a connector configured with one
 * schema, dbo by default. Export repeats the copy steps: fields, query request, connection, and
 * generated script. It then reads every row but keeps only the first column's values plus the
 * result's column names. The tests cover listing tables and views, mapping column types to
 * FieldType, exporting, and rejecting a schema that has no objects.
 */
using BackEnd.Tests.SqlServer;
using lanleRa.Microservice.Shared.Enums;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;

namespace BackEnd.Tests.Programs;

public class SqlServerConnectorTests(SqlServerFixture sql) : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Schema selects which objects are listed and validated; "sales" is passed only by the last
    /// test, which expects it to be empty.
    /// </summary>
    SqlServerConnector Connector(string schema = "dbo") => new(new DatabaseSettings
    {
        Type = "SQL Server", Server = sql.Server, Port = sql.Port.ToString(), Database = SqlServerFixture.SalesDatabase,
        Username = SqlServerFixture.User, Password = SqlServerFixture.Password, Schema = schema
    });

    /// <summary>Runs the export query as ParquetCopyHelper does: column names and the rows' first values.</summary>
    static async Task<(List<string> Columns, List<object> First)> Export(SqlServerConnector connector, string entity)
    {
        // GetFields is called without a company, so lookup here relies only on the entity name and
        // the connector's configured database.
        var fields = await connector.GetFields(entity, null, null);
        var request = connector.GetQueryRequest("SALESDB", "SALESDB", entity, fields);
        await using var connection = connector.GetSqlConnection("SALESDB");
        await using var command = connection.CreateCommand();
        // The script is generated before OpenAsync runs, so GetSqlScript receives a connection
        // that is not yet open.
        command.CommandText = connector.GetSqlScript(connection, request, null);
        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        var first = new List<object>();
        while (await reader.ReadAsync()) first.Add(reader.GetValue(0));
        // Column names are read after the last row; FieldCount and GetName still describe the
        // result's columns at that point.
        return (Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList(), first);
    }

    [Fact]
    public async Task Tables_job_lists_the_schemas_tables_and_exports_one()
    {
        var connector = Connector();
        Assert.True((await connector.Validate()).Item1);
        var tables = await connector.GetTables("SALESDB", null);
        // Order() makes the check independent of the order in which the connector lists tables.
        Assert.Equal(["Customers", "Orders"], tables.Select(t => t.Entity).Order());
        // Every listed table carries the database name as its Company.
        Assert.All(tables, t => Assert.Equal("SALESDB", t.Company));

        var fields = await connector.GetFields("Orders", "SALESDB", null);
        // Each SQL column maps to a FieldType, including Text for Notes and Guid for RowGuid, in
        // declaration order.
        Assert.Equal([("OrderId", FieldType.Integer), ("CustomerId", FieldType.Integer), ("OrderDate", FieldType.DateTime), ("Total", FieldType.Decimal),
            ("Status", FieldType.String), ("Notes", FieldType.Text), ("RowGuid", FieldType.Guid)], fields.Select(f => (f.Field, f.FieldType)));

        var (columns, first) = await Export(connector, "Orders");
        // The exported columns match the field list in name and order.
        Assert.Equal(fields.Select(f => f.Field), columns);
        // The first column is OrderId; the values are sorted before comparison because the query's
        // row order is not asserted.
        Assert.Equal([1001, 1002, 1003], first.Cast<int>().Order());
    }

    [Fact]
    public async Task Views_job_lists_the_view_its_fields_and_exports_it()
    {
        var connector = Connector();
        var view = Assert.Single(await connector.GetViews("SALESDB", null));
        Assert.Equal(("CustomerOrders", "CustomerOrders", "SALESDB"), (view.Entity, view.Name, view.Company));
        // An unknown entity yields null fields rather than an empty list.
        Assert.Null(await connector.GetFields("NoSuchView", "SALESDB", null));

        var (columns, first) = await Export(connector, view.Entity);
        // The view keeps its own column order, which differs from either underlying table.
        Assert.Equal(["Name", "OrderId", "OrderDate", "Total"], columns);
        Assert.Equal(["Contoso Ltd", "Contoso Ltd", "Fabrikam Inc"], first.Cast<string>().Order());
    }

    [Fact]
    public async Task Validate_fails_for_an_empty_schema()
    {
        // A schema with no tables or views fails validation, and the message quotes the schema
        // name.
        var (badSchema, schemaMessage) = await Connector(schema: "sales").Validate();
        Assert.False(badSchema);
        Assert.Contains("'sales'", schemaMessage);
    }
}
