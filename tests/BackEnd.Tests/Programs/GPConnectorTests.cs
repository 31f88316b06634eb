/*
 * Runs the Dynamics GP connector against a SQL Server fixture shared by the class, checking
 * validation, company discovery from the system database, the entity list with split fields, table
 * and view listing, version logging, attachment files and alias numbering. Export runs a query the
 * way the copy helpers build it: fields, then a query request, then a SQL script run on the
 * connector's own connection.
 */
using BackEnd.Tests.SqlServer;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;

namespace BackEnd.Tests.Programs;

/// <summary>
/// The program's Dynamics GP connector against the SQL Server stand-in's demo GP system database
/// (DYNAMICS) and company databases (TWO, THREE).
/// </summary>
public class GPConnectorTests(SqlServerFixture fixture) : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Defaults to the GP system database; passing another name lets a test point at a database
    /// without GP data.
    /// </summary>
    private GPConnector Connector(string database = "DYNAMICS") => new(new DatabaseSettings
    {
        Type = "Dynamics GP", Server = fixture.Server, Port = fixture.Port.ToString(), Database = database,
        Username = SqlServerFixture.User, Password = SqlServerFixture.Password,
    });

    // Builds and runs one export query the way the copy helpers do.
    private static async Task<List<Dictionary<string, object>>> Export(GPConnector connector, string database, string? companyName, string entity)
    {
        var fields = await connector.GetFields(entity, database, null);
        var request = connector.GetQueryRequest(database, companyName, entity, fields);
        await using var db = connector.GetSqlConnection(database);
        // GetSqlScript is given the open connection, so it is opened before the script is built.
        db.Open();
        await using var command = db.CreateCommand();
        command.CommandText = connector.GetSqlScript(db, request, null);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<Dictionary<string, object>>();
        while (await reader.ReadAsync())
        {
            // Each row becomes a map from the column names the script produces to their values.
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
        }

        return rows;
    }

    [Fact]
    public async Task Entities_are_the_lists_led_by_attachments_each_with_its_split_field_and_export_per_company()
    {
        var connector = Connector();
        Assert.True((await connector.Validate()).isConnected);
        // Companies are listed with the database each one lives in.
        Assert.Equal([("Fabrikam, Inc.", "TWO"), ("Contoso Ltd.", "THREE")], (await connector.GetCompanies(null)).Select(c => (c.Name, c.Database)));
        // The lists whose table or view a company database has, under the ids the program's split fields name.
        var entities = await connector.GetEntities(null);
        Assert.Equal(["cmp-attachment", "gl-account-transaction", "gl-bank-deposit", "iv-purchase-receipt"], entities.Select(e => e.Entity));
        // Skips cmp-attachment, the first entity; each remaining one must list its split field,
        // written as Table.Field, among its fields as a Date.
        foreach (var entity in entities.Skip(1))
        {
            // The platform entity is registered with fields asked without a company: the first company having the object gives them.
            var split = await connector.GetSplitField(entity.Entity);
            Assert.Contains(await connector.GetFields(entity.Entity, null, null), f => f.TableName + "." + f.Field == split && f.FieldType == FieldType.Date);
        }

        var deposit = Assert.Single(await Export(connector, "THREE", "Contoso Ltd.", "gl-bank-deposit"));
        // The keys mix a source column name and an alias, and DEX_ROW_ID is left out of the
        // export.
        Assert.Equal(("DEP000007", 310m), (deposit["depositnumber"], deposit["Deposit_Amount"]));
        Assert.DoesNotContain("DEX_ROW_ID", deposit.Keys);
        // The attachment list's file id is exported as the path the attachment copy uploads to.
        Assert.Equal(["Attachments/5A1D6C0E-3F2B-4C8D-9E7A-0B1C2D3E4F50", "Attachments/7B2E8D1F-4A3C-4D9E-8F6B-1C2D3E4F5061"],
            (await Export(connector, "TWO", "Fabrikam, Inc.", "cmp-attachment")).Select(row => (string)row["FileId"]));
    }

    [Fact]
    public async Task Tables_and_views_of_each_database_export_with_versions_logged()
    {
        var connector = Connector();
        var log = new StringWriter();
        await connector.DumpVersion(log);
        // One line per company gives its name, database and version, followed by a blank line.
        Assert.Equal($"VERSION INFO: Fabrikam, Inc. --- TWO --- 18.7.1782{Environment.NewLine}VERSION INFO: Contoso Ltd. --- THREE --- 18.5.1556{Environment.NewLine}{Environment.NewLine}", log.ToString());

        // Tables carry the "table-" prefix and views "view-", and each database lists only its own
        // objects.
        Assert.Equal(["table-DU000020", "table-SY01500"], (await connector.GetTables("DYNAMICS", null)).Select(e => e.Entity));
        Assert.Equal(["table-CM10100", "table-CO00105", "table-coAttachmentItems", "table-GL20000", "table-IV10200", "table-RM00101"], (await connector.GetTables("TWO", null)).Select(e => e.Entity));
        Assert.Equal(["view-svGLTrx"], (await connector.GetViews("TWO", null)).Select(e => e.Entity));
        Assert.Equal(4, (await Export(connector, "TWO", null, "view-svGLTrx")).Count);
        Assert.Equal(2, (await Export(connector, "DYNAMICS", null, "table-SY01500")).Count);
    }

    [Fact]
    public async Task Attachment_files_carry_their_blob_and_a_null_blob_comes_as_empty()
    {
        var connector = Connector();
        var files = new List<FileAttachment>();
        await foreach (var file in connector.GetFiles("TWO")) files.Add(file);
        Assert.Equal([("5A1D6C0E-3F2B-4C8D-9E7A-0B1C2D3E4F50", "invoice-2101.pdf", "pdf", 8, "TWO"), ("7B2E8D1F-4A3C-4D9E-8F6B-1C2D3E4F5061", "logo.png", "png", 4, "TWO")],
            files.Select(f => (f.FileId, f.FileName, f.FileType, f.Blob!.Length, f.Company)));

        // THREE has one attachment, whose blob comes back as a zero-length array rather than null.
        var empty = Assert.Single(await connector.GetFiles("THREE").ToListAsync());
        Assert.Equal(("empty.txt", 0), (empty.FileName, empty.Blob!.Length));
    }

    [Fact]
    public async Task A_database_without_a_GP_company_list_does_not_validate()
    {
        // The sales database has no SY01500 company list, so Validate fails with a message naming
        // that table.
        var (isConnected, message) = await Connector(SqlServerFixture.SalesDatabase).Validate();
        Assert.False(isConnected);
        Assert.Contains("SY01500", message);
    }

    [Fact]
    public void Colliding_aliases_are_all_numbered()
    {
        var request = Connector().GetQueryRequest("TWO", "Fabrikam, Inc.", "entity-X",
            [new FieldMetadata("X", "Doc Date", "Doc Date", FieldType.DateTime), new FieldMetadata("X", "Doc-Date", "Doc-Date")]);
        // "Doc Date" and "Doc-Date" both become "Doc_Date"; on a collision every copy gets a
        // suffix, the first one included.
        Assert.Equal(["Doc_Date_1", "Doc_Date_2"], request.Query.Fields.Select(f => f.Alias));
    }
}
