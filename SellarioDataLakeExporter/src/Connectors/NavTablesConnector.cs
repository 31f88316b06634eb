/*
 * Wraps a NavConnector and passes nearly every IConnector call straight to it, adding two
 * behaviours of its own. GetEntities collects tables from each company whose database differs from
 * the system database, adds views fetched with an empty database argument, then removes duplicate
 * names and sorts by name. GetFields and GetQueryRequest both run the entity name through
 * ReconstructEntityName before delegating. As a result, field lookup and query building see the
 * same company-prefixed name.
 */
using System.Data.Common;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Bugsnag;

namespace Sellario.DataLakeExporter.Connectors;

public class NavTablesConnector : IConnector
{
    private readonly NavConnector nav;

    public NavTablesConnector(DatabaseSettings settings)
    {
        
        nav = new NavConnector(settings);
    }

    public string SystemDatabase => nav.SystemDatabase;

    public Task<(bool, string)> Validate()
    {
        return nav.Validate();
    }

    public Task<List<CompanyMetadata>> GetCompanies(IClient bugsnag)
    {
        return nav.GetCompanies(bugsnag);
    }

    public async Task<List<EntityMetadata>> GetEntities(IClient bugsnag)
    {
        var companies = await nav.GetCompanies(bugsnag);
        var result = new List<EntityMetadata>();
        // Companies stored in the system database are skipped, so their tables are not listed as
        // entities.
        foreach (var company in companies.Where(c => c.Database != SystemDatabase))
        {
            var entities = await nav.GetTables(company.Database, bugsnag);
            result.AddRange(entities);
        }

        // Views are fetched once with an empty database rather than once per company.
        var views = await nav.GetViews("", bugsnag);
        result.AddRange(views);

        // DistinctBy keeps the first entry for each name, so a table found in several companies
        // appears once, with the first company's metadata. A view sharing a table's name is
        // dropped.
        return result.DistinctBy(e => e.Name).OrderBy(e => e.Name).ToList();
    }

    public Task<List<EntityMetadata>> GetTables(string database, IClient bugsnag)
    {
        return nav.GetTables(database, bugsnag);
    }

    public Task<List<EntityMetadata>> GetViews(string database, IClient bugsnag)
    {
        return nav.GetViews(database, bugsnag);
    }

    public Task<List<FieldMetadata>> GetFields(string entity, string company, IClient bugsnag)
    {
        // Reconstruct company-prefixed entity name for metadata lookup
        entity = ReconstructEntityName(entity, company);
        return nav.GetFields(entity, company, bugsnag);
    }

    public Task<string?> GetSplitField(string entity)
    {
        return nav.GetSplitField(entity);
    }

    public QueryRequest GetQueryRequest(string company, string companyName, string entity, List<FieldMetadata> fields)
    {
        entity = ReconstructEntityName(entity, company);
        return nav.GetQueryRequest(company, companyName, entity, fields);
    }

    public DbConnection GetSqlConnection(string database)
    {
        return nav.GetSqlConnection(database);
    }

    public string GetSqlScript(DbConnection db, QueryRequest query, IClient bugsnag)
    {
        return nav.GetSqlScript(db, query, bugsnag);
    }

    /// <summary>
    /// Splits at the first dash and inserts "company$" before the table part. For example,
    /// "Sales-Customer" with company "CRONUS" gives "Sales-CRONUS$Customer", and "Item" gives
    /// "CRONUS$Item". An already prefixed name is returned unchanged, so repeated calls are
    /// harmless. A null or empty company leaves the name untouched.
    /// </summary>
    private static string ReconstructEntityName(string entity, string company)
    {
        if (string.IsNullOrEmpty(company)) return entity;

        int dashIndex = entity.IndexOf('-');
        var prefix = dashIndex >= 0 ? entity[..(dashIndex + 1)] : "";
        var tableName = dashIndex >= 0 ? entity[(dashIndex + 1)..] : entity;

        // If already prefixed with this company, return as-is
        if (tableName.StartsWith(company + "$")) return entity;

        return prefix + company + "$" + tableName;
    }

    public async IAsyncEnumerable<FileAttachment> GetFiles(string database)
    {
        // Yields no items; this connector reports no file attachments.
        yield break;
    }

    public IEnumerable<object[]> TransformData(string entity, IEnumerable<object[]> data, IReadOnlyCollection<DbColumn> columns)
    {
        return nav.TransformData(entity, data, columns);
    }
}
