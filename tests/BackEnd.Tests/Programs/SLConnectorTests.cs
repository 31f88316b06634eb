/*
 * Exercises SLConnector against the fixture's system database SLSYS, its application databases and
 * SALESDB. A company's Database value pairs an application database with a company id, as in
 * "SLWEST:0020". The Export helper follows the order the copy helpers use: it builds fields,
 * builds the query request, connects to the database part, and then turns the script and its rows
 * into strings. The tests compare those strings exactly, covering company and entity listing,
 * quick-query export, whole-table export, and failures on an unsuitable database or a missing
 * entity.
 */
using BackEnd.Tests.SqlServer;
using lanleRa.Microservice.Shared.Enums;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;

namespace BackEnd.Tests.Programs;

/// <summary>
/// The two Dynamics SL installs through the program's SLConnector against the stand-in's SLSYS (system
/// database: companies 0010 in SLAPP and 0020 in SLWEST) and the application databases (tables and quick-query views).
/// </summary>
public class SLConnectorTests(SqlServerFixture sql) : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Builds a connector whose settings point at the given database, SLSYS by default; the last
    /// test points it at SALESDB so that Validate has no company data to find.
    /// </summary>
    SLConnector Connector(string database = "SLSYS") => new(new DatabaseSettings
    {
        Type = "Dynamics SL", Server = sql.Server, Port = sql.Port.ToString(), Database = database, Username = SqlServerFixture.User, Password = SqlServerFixture.Password,
    });

    /// <summary>As the copy helpers do: fields, query request, a connection to the database part, the script, the rows.</summary>
    static async Task<(string? Sql, List<string> Rows)> Export(SLConnector connector, string database, string entity)
    {
        var fields = await connector.GetFields(entity, database, null!);
        var query = connector.GetQueryRequest(database, null!, entity, fields);
        // Only the part before the colon names a real database, so "SLWEST:0020" connects to
        // SLWEST and a plain "SLAPP" is left unchanged; GetFields and GetQueryRequest still get
        // the full value.
        await using var db = connector.GetSqlConnection(database.Split(":")[0]);
        await db.OpenAsync();
        var script = connector.GetSqlScript(db, query, null!);
        var rows = new List<string>();
        // A null script means the connector built no query for this entity, so the helper returns
        // early with an empty row list and never creates a command.
        if (script == null) return (null, rows);
        await using var command = db.CreateCommand();
        command.CommandText = script;
        await using var reader = await command.ExecuteReaderAsync();
        // Each row becomes "Name=value" pairs joined by "|", in column order; invariant culture
        // keeps decimals such as 75.25 and dates such as 03/04/2024 00:00:00 identical on any
        // machine culture.
        while (await reader.ReadAsync())
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetName(i) + "=" + Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
        return (script, rows);
    }

    [Fact]
    public async Task Quick_queries_list_the_companies_and_export_from_each_company_s_database()
    {
        var connector = Connector();
        // Item1 of Validate's tuple is the success flag; Item2 carries the message checked in the
        // last test.
        Assert.True((await connector.Validate()).Item1);

        var companies = await connector.GetCompanies(null!);
        // Each company prints as "Name Database CompanyId", so the expected strings show that the
        // database value carries both the application database and the company id.
        Assert.Equal(["Demo Company East SLAPP:0010 0010", "Demo Company West SLWEST:0020 0020"], companies.Select(c => $"{c.Name} {c.Database} {c.CompanyId}"));
        Assert.Equal(["QQ_ardoc", "QQ_customer"], (await connector.GetEntities(null!)).Select(e => e.Entity));

        // Exporting through "SLWEST:0020" returns only CpnyID 0020 rows, which shows the company
        // part of the value filters the quick-query view.
        var (_, rows) = await Export(connector, "SLWEST:0020", "QQ_ardoc");
        Assert.Equal([
            "CpnyID=0020|CustId=C200|CustName=Litware Inc|DocType=IN|RefNbr=000201|DocDate=03/04/2024 00:00:00|OrigDocAmt=4200|DocBal=4200",
            "CpnyID=0020|CustId=C300|CustName=Tailspin Toys|DocType=CM|RefNbr=000202|DocDate=03/11/2024 00:00:00|OrigDocAmt=75.25|DocBal=75.25"], rows);
    }

    [Fact]
    public async Task Tables_and_views_list_each_database_and_export_a_table_whole()
    {
        var connector = Connector();
        // The database list is each company's database part plus the system database, made
        // distinct in first-seen order, which gives SLAPP, SLWEST, then SLSYS.
        var databases = (await connector.GetCompanies(null!)).Select(c => c.Database.Split(":")[0]).Append(connector.SystemDatabase).Distinct().ToList();
        Assert.Equal(["SLAPP", "SLWEST", "SLSYS"], databases);
        Assert.Equal(["ARDoc", "Customer"], (await connector.GetTables("SLAPP", null!)).Select(e => e.Entity));
        Assert.Equal(["Company"], (await connector.GetTables("SLSYS", null!)).Select(e => e.Entity));
        Assert.Equal(["QQ_ardoc", "QQ_customer"], (await connector.GetViews("SLAPP", null!)).Select(e => e.Name));

        var fields = await connector.GetFields("Customer", "SLAPP", null!);
        Assert.Equal([("CustId", FieldType.String), ("Name", FieldType.String), ("City", FieldType.String), ("CrLmt", FieldType.Decimal), ("Crtd_DateTime", FieldType.DateTime)],
            fields.Select(f => (f.Field, f.FieldType)));
        // A plain table name with no company part exports the table whole, so both ARDoc rows come
        // back.
        var (sql, rows) = await Export(connector, "SLAPP", "ARDoc");
        Assert.Equal(2, rows.Count);
    }

    [Fact]
    public async Task Validate_and_export_fail_cleanly_on_a_database_without_companies_and_a_missing_entity()
    {
        // SALESDB holds no SL company data, so Validate fails and its message names the Company
        // table it looked for.
        var (valid, message) = await Connector(SqlServerFixture.SalesDatabase).Validate();
        Assert.False(valid);
        Assert.Contains("Company", message);

        // QQ_ardoc does not exist in SLSYS, so GetSqlScript returns null and Export reports a null
        // Sql.
        Assert.Null((await Export(Connector(), "SLSYS", "QQ_ardoc")).Sql);
    }
}
