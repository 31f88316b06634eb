/*
 * Runs DynamicsNavSqlConnector against the NAVDEMO database served by SqlServerFixture and checks
 * exact results from its demo data: login validation, company, table, view, entity and field
 * metadata, query results, generated SQL and attachment downloads. Every call builds its service
 * and credential dictionaries from the fixture, and Metadata<T> sends a metadata request and casts
 * the reply to the expected response type. The fixture is shared by all tests of the class, so the
 * row one test inserts stays in the database for the tests that run after it.
 */
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using BackEnd.Tests.SqlServer;
using lanleRa.ConnectorLib;
using lanleRa.DynamicsNavSql.Shared;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.DynamicsNav;

/// <summary>The NAV connector's database jobs, called as the exporter's NavConnector calls them, on the stand-in's NAVDEMO.</summary>
public class NavDatabaseTests(SqlServerFixture sql) : IClassFixture<SqlServerFixture>
{
    private readonly DynamicsNavSqlConnector _connector = new();
    /// <summary>
    /// A new dictionary is built on each access, so a test that changes one cannot affect another
    /// request.
    /// </summary>
    private Dictionary<string, string> Service => sql.Service(SqlServerFixture.NavDatabase);

    /// <summary>
    /// The reply is cast to T, so asking for the wrong response type throws InvalidCastException.
    /// </summary>
    private async Task<T> Metadata<T>(MetadataType type, string? company = null, string? entity = null) => (T)await _connector.Metadata(new MetadataRequest
    {
        Service = Service, Credentials = sql.Credentials(), Type = type, Company = company, Entity = entity, IncludeViews = false,
    });

    /// <summary>
    /// Fields are named by table alias and column; with no Alias set the query's output keys come
    /// out as "&lt;table&gt;_&lt;column&gt;", such as "Lines_Amount".
    /// </summary>
    private static QueryFieldModel Field(string table, string name) => new() { TableName = table, Name = name };

    [Fact]
    public async Task Validate_accepts_the_login_and_reports_a_wrong_password()
    {
        var good = await ValidateHelper.IsValid(new ValidateRequest { Service = Service, Credentials = sql.Credentials() });
        var bad = await ValidateHelper.IsValid(new ValidateRequest { Service = Service, Credentials = sql.Credentials("wrong") });

        Assert.Equal("valid", good.Status);
        // A wrong password does not throw; it gives status "error" with the server's "Login
        // failed" text in the message.
        Assert.Equal(("error", true), (bad.Status, bad.Message!.Contains("Login failed")));
    }

    [Fact]
    public async Task Companies_with_their_table_prefixes()
    {
        // A blank display name falls back to the name; '.' in the name becomes '_' in the table prefix.
        var companies = (await Metadata<CompanyMetadataResponse>(MetadataType.Companies)).Companies;
        Assert.Equal([("CRONUS UK Ltd.", "CRONUS UK Ltd_"), ("My Company", "My Company")], companies.Select(c => (c.Name, c.Database)));
    }

    [Fact]
    public async Task Tables_of_a_company_and_of_the_system_database_and_views()
    {
        // The company has 108 tables. An entity id is "table-" plus the company prefix, '$' and
        // the table name with '.' as '_', while the display name keeps the '.': "Cust. Ledger
        // Entry" becomes "table-My Company$Cust_ Ledger Entry".
        var company = (await Metadata<EntityMetadataResponse>(MetadataType.Tables, "My Company")).Entities;
        Assert.Equal(108, company.Count);
        Assert.Contains(company, e => (e.Entity, e.Name) == ("table-My Company$Cust_ Ledger Entry", "Cust. Ledger Entry"));

        // Passing the database name as the company lists the tables that have no company prefix.
        var system = (await Metadata<EntityMetadataResponse>(MetadataType.Tables, SqlServerFixture.NavDatabase)).Entities;
        Assert.Equal(["table-Company", "table-Record Link", "table-User"], system.Select(e => e.Entity));

        // With an empty company the single view is listed; its id carries the CRONUS prefix, while
        // its name drops the prefix and shows '.' in place of '_'.
        var view = Assert.Single((await Metadata<EntityMetadataResponse>(MetadataType.Queries, "")).Entities);
        Assert.Equal(("table-CRONUS UK Ltd_$Cust_ Ledger Entry$VSIFT$1", "Cust. Ledger Entry$VSIFT$1"), (view.Entity, view.Name));
    }

    [Fact]
    public async Task Entity_list_offers_an_attachment_entity_only_where_its_table_exists()
    {
        // 103 entities are offered for this company, counting the attachment entities whose tables
        // exist.
        var entities = (await Metadata<EntityMetadataResponse>(MetadataType.Entities, "My Company")).Entities.Select(e => e.Entity).ToList();

        Assert.Equal(103, entities.Count);
        Assert.Contains("incoming-document-attachment", entities);
        Assert.Contains("file-attachment", entities);
        Assert.DoesNotContain("sales-transaction-attachment", entities); // no "$Document Attachment" table
    }

    [Fact]
    public async Task Field_metadata_adds_the_columns_of_the_first_table_it_lacks()
    {
        var fields = (await Metadata<FieldMetadataResponse>(MetadataType.Fields, "My Company", "incoming-document-attachment")).Fields;

        // The attachment's Id column is typed FileLink.
        Assert.Equal(FieldType.FileLink, fields.Single(f => f.Field == "Id").FieldType);
        // Type is the type's first declared name, "String" rather than one of its aliases.
        Assert.Equal([("Attachments", "timestamp", "String"), ("Attachments", "Content", "Blob")],
            fields.Skip(19).Select(f => (f.TableName, f.Field, f.Type)));
    }

    [Fact]
    public async Task Query_returns_restricted_sorted_limited_rows_with_dimensions()
    {
        // The sales-line entity joins the lines to their header and to the DEPARTMENT and PROJECT
        // dimensions. Lines with Amount under 5000 are sorted by Amount, largest first, and only
        // two are kept: 480 and then 130.
        var response = await _connector.Query(new QueryRequest
        {
            Service = Service, Credentials = sql.Credentials(), Entity = "sales-line", Company = "My Company", CompanyName = "My Company",
            Query = new()
            {
                Fields = [Field("Lines", "Document No_"), Field("Lines", "Amount"), Field("Header", "Posting Date"), Field("DEPARTMENT", "Code"), Field("PROJECT", "Name")],
                Restrictions = [new() { Field = Field("Lines", "Amount"), Type = RestrictionType.IsLessThan, Value = new("5000") }],
                Sorting = [new() { Field = Field("Lines", "Amount"), Direction = SortDirection.Descending }],
                MaxRecords = 2,
            },
        });

        // The quote's blank posting date (1753-01-01) and its missing PROJECT dimension are left out.
        Assert.Equal("""
            [{"Lines_Document No_":"SO1001","Lines_Amount":480.0,"Header_Posting Date":"2024-02-01T00:00:00","DEPARTMENT_Code":"SALES","PROJECT_Name":"Touring bikes"},{"Lines_Document No_":"SQ1001","Lines_Amount":130.0,"DEPARTMENT_Code":"ADM"}]
            """, JArray.Parse(CompressionHelper.Decompress(response.CompressedData!)).ToString(Newtonsoft.Json.Formatting.None));

        // A G/L account that shares the resource line's number is not joined to it.
        using (var db = DatabaseHelper.GetDbConnection(Service, sql.Credentials()))
        {
            // The G/L account gets the number R0010, which a resource planning line already uses;
            // the query below then returns no GLAccount_Name for that line.
            db.Open();
            using var insert = db.CreateCommand();
            insert.CommandText = "INSERT INTO [My Company$G_L Account]([No_],[Name]) VALUES ('R0010','Rentals')";
            insert.ExecuteNonQuery();
        }
        // Only the line number, resource name and G/L account name are requested, and one row
        // comes back.
        var planning = await _connector.Query(new QueryRequest
        {
            Service = Service, Credentials = sql.Credentials(), Entity = "job-planning-line", Company = "My Company", CompanyName = "My Company",
            Query = new() { Fields = [Field("Lines", "No_"), Field("Resource", "Name"), Field("GLAccount", "Name")] },
        });
        Assert.Equal("""[{"Lines_No_":"R0010","Resource_Name":"Mark Hanson"}]""",
            JArray.Parse(CompressionHelper.Decompress(planning.CompressedData!)).ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public async Task Query_of_a_physical_table()
    {
        // A "table-" entity queries the physical table directly; fields with no table name give
        // their bare column names as keys.
        var response = await _connector.Query(new QueryRequest
        {
            Service = Service, Credentials = sql.Credentials(), Entity = "table-My Company$Item", Company = "My Company",
            Query = new() { Fields = [new() { Name = "No_" }, new() { Name = "Description" }], MaxRecords = 2 },
        });

        Assert.Equal("""[{"No_":"1000","Description":"Bicycle"},{"No_":"1100","Description":"Front Wheel"}]""",
            JArray.Parse(CompressionHelper.Decompress(response.CompressedData!)).ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public async Task Query_sql_of_the_attachment_entity_runs_and_its_record_id_decodes()
    {
        // The request as the exporter builds it: every metadata field, aliased by its name, the file link prefixed.
        var fields = (await Metadata<FieldMetadataResponse>(MetadataType.Fields, "My Company", "incoming-document-attachment")).Fields;
        // Each character that is not a letter or digit in the display name becomes '_' to form the
        // alias, so "A.B c" would become "A_B_c"; the field's script and table name are carried
        // over.
        var query = fields.Select(f => new QueryFieldModel { Name = f.Field, Alias = Regex.Replace(f.Name, "[^a-zA-Z0-9]", "_"), Script = f.Script, TableName = f.TableName, Type = Enum.Parse<FieldType>(f.Type) }).ToList();
        var link = query.First(f => f.Type == FieldType.FileLink);
        // The file link's script prefixes "Attachments/" to the GUID cast to 36 characters, the
        // length of a GUID's text form.
        link.Script = $"'Attachments/' + CAST({link.Name} AS VARCHAR(36))";
        // GetQuerySql only returns the SQL text; the test runs it itself to check that it executes
        // and to read the raw columns.
        var sqlText = _connector.GetQuerySql(new QueryRequest { Service = Service, Credentials = sql.Credentials(), Entity = "incoming-document-attachment", Company = "My Company", CompanyName = "My Company", Query = new() { Fields = query } });

        using var db = DatabaseHelper.GetDbConnection(Service, sql.Credentials());
        db.Open();
        using var command = db.CreateCommand();
        command.CommandText = sqlText;
        using DbDataReader reader = command.ExecuteReader();
        Assert.True(reader.Read());
        Assert.Equal(("invoice", "Invoice from Fabrikam", "Attachments/3F2504E0-4F89-41D3-9A0C-0305E82C3301"), (reader["Attachment_name"], reader["Description"], reader["Attachment_ID"]));
        // The related record id is stored as bytes; DecodeRecordId reads the table number and the
        // key values from them, here 38 with the single key "2".
        var recordId = AttachmentHelper.DecodeRecordId((byte[])reader["Related_Record_ID"]);
        Assert.Equal((38, "2"), (recordId.TableNumber, Assert.Single(recordId.Keys)));
        Assert.False(reader.Read());
    }

    [Fact]
    public async Task Attachments_download_and_stream_decompressed()
    {
        // The local function builds a download request for "My Company" with only the file id
        // changing.
        DownloadFileRequest Request(string file) => new() { Service = Service, Credentials = sql.Credentials(), Company = "My Company", File = file };
        const string invoice = "Invoice PI-1001 from Fabrikam\n";

        // The id is the attachment's GUID, or "<entry no>_<line no>" where the table has no Id.
        foreach (var id in new[] { "3F2504E0-4F89-41D3-9A0C-0305E82C3301", "1_10000" })
        {
            // Both forms of id return the same file with its name, MIME type and decompressed
            // content.
            var file = await _connector.Download(Request(id));
            Assert.Equal(("invoice.txt", "text/plain", invoice), (file.FileName, file.MimeType, Encoding.UTF8.GetString(file.Data!)));
        }
        // An entry and line number pair that matches no attachment raises ConnectorException with
        // the message "File not found".
        Assert.Equal("File not found", (await Assert.ThrowsAsync<ConnectorException>(() => _connector.Download(Request("9_10000")))).Message);

        // Both helpers stream their rows asynchronously; ToListAsync collects them so they can be
        // compared in order.
        var incoming = await AttachmentHelper.GetIncomingDocumentAttachments(Service, sql.Credentials(), "My Company").ToListAsync();
        var files = await AttachmentHelper.GetFileAttachments(Service, sql.Credentials(), "My Company").ToListAsync();
        // An incoming document attachment is identified by its GUID and a file attachment by its
        // code; the file type is the extension without its dot.
        Assert.Equal([("3F2504E0-4F89-41D3-9A0C-0305E82C3301", "invoice.txt", "txt", invoice), ("FA0001", "contract.txt", "txt", "Signed contract C10000\n")],
            incoming.Concat(files).Select(a => (a.FileId, a.FileName, a.FileType, Encoding.UTF8.GetString(a.Blob))));
    }
}
