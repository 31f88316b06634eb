using BackEnd.Tests.SqlServer;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;

namespace BackEnd.Tests.Programs;

/// <summary>
/// The "Dynamics NAV - tables and views" install: the company's physical tables and the database's
/// views as lists, exported per company through the program's NavTablesConnector.
/// </summary>
public class NavTablesConnectorTests(SqlServerFixture sql) : IClassFixture<SqlServerFixture>
{
    [Fact]
    public async Task Tables_and_views_are_listed_and_a_view_exports_per_company()
    {
        var connector = new NavTablesConnector(new DatabaseSettings
        {
            Server = sql.Server, Port = sql.Port.ToString(), Database = SqlServerFixture.NavDatabase,
            Username = SqlServerFixture.User, Password = SqlServerFixture.Password,
        });
        var entities = await connector.GetEntities(null!);
        Assert.Contains(entities, e => e.Entity == "table-Customer");
        var view = Assert.Single(entities, e => e.Entity.Contains("$VSIFT$"));

        // The view's computed columns have fields too, so it exports.
        var fields = await connector.GetFields(view.Entity, "CRONUS UK Ltd_", null!);
        Assert.Equal(3, fields.Count);
        var request = connector.GetQueryRequest("CRONUS UK Ltd_", "CRONUS UK Ltd.", view.Entity, fields);
        await using var db = connector.GetSqlConnection("CRONUS UK Ltd_");
        await db.OpenAsync();
        await using var command = db.CreateCommand();
        command.CommandText = connector.GetSqlScript(db, request, null!);
        await using var reader = await command.ExecuteReaderAsync();
        Assert.True(await reader.ReadAsync());
        Assert.Equal(3, reader.FieldCount);
    }
}
