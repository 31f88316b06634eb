/*
 * Reads metadata and builds queries for a Dynamics SL database through shared helper classes.
 * Every request reuses the same two dictionaries, built once in the constructor: one holds the
 * server location and one the login credentials. Each metadata method sends a MetadataRequest with
 * a different MetadataType and casts the helper's response to the matching response type.
 * GetQueryRequest turns field metadata into a QueryRequest with sanitized, unique column aliases.
 * GetSqlConnection and GetSqlScript then supply the connection and the SQL text for that query.
 * File attachments and split fields are not provided.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using lanleRa.DynamicsSL.Shared.Helpers;
using Bugsnag;

namespace Sellario.DataLakeExporter.Connectors;

public class SLConnector : IConnector
{
    private Dictionary<string, string> service;
    private Dictionary<string, string> credentials;

    public SLConnector(DatabaseSettings settings)
    {
        service = new Dictionary<string, string>
        {
            { "Server", settings.Server },
            { "Port", settings.Port },
            { "Database", settings.Database }
        };

        credentials = new Dictionary<string, string>
        {
            { "Username", settings.Username },
            { "Password", settings.Password }
        };
    }

    /// <summary>
    /// The system database is simply the database named in the settings.
    /// </summary>
    public string SystemDatabase => service["Database"];

    public async Task<List<CompanyMetadata>> GetCompanies(IClient bugsnag)
    {
        var metadataRequest = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Companies
        };

        var metadata = (CompanyMetadataResponse)await MetadataHelper.GetMetadata(null, metadataRequest); 
        // An empty company list is treated as an error rather than returned.
        if (metadata.Companies.Count == 0) throw new Exception("No companies found");
        var companies = metadata.Companies;
        return companies;
    }

    public async Task<List<EntityMetadata>> GetEntities(IClient bugsnag)
    {
        var metadataRequest = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Entities,
        };
        // No Company is set here, unlike GetTables and GetViews, so the request is not limited to
        // one company.
        var metadata = (EntityMetadataResponse)await MetadataHelper.GetMetadata(null, metadataRequest);
        var entities = metadata.Entities;
        return entities;
    }

    public async Task<List<EntityMetadata>> GetTables(string database, IClient bugsnag)
    {
        // IncludeViews is false, so only tables come back; views are requested separately by
        // GetViews.
        var metadataRequest = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Tables,
            Company = database,
            IncludeViews = false
        };
        var metadata = (EntityMetadataResponse)await MetadataHelper.GetMetadata(null, metadataRequest);
        var entities = metadata.Entities;
        return entities;
    }

    public async Task<List<EntityMetadata>> GetViews(string database, IClient bugsnag)
    {
        var metadataRequest = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Views,
            Company = database
        };
        var metadata = (EntityMetadataResponse)await MetadataHelper.GetMetadata(null, metadataRequest);
        var entities = metadata.Entities;
        return entities;
    }

    public async Task<List<FieldMetadata>> GetFields(string entity, string company, IClient bugsnag)
    {
        var metadataRequest = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Fields,
            Entity = entity,
            Company = company
        };
        // If the helper returns null, the method returns null instead of throwing.
        var metadata = (FieldMetadataResponse)await MetadataHelper.GetMetadata(".", metadataRequest);
        return metadata?.Fields;
    }

    public QueryRequest GetQueryRequest(string company, string companyName, string entity, List<FieldMetadata> fields)
    {
        // Each alias is the field name with every character outside A–Z, a–z and 0–9 replaced by
        // an underscore, so "Cust. No" becomes "Cust__No". Enum.Parse throws if field.Type does
        // not match a FieldType name exactly.
        var query = new QueryRequest
        {
            Service = service,
            Credentials = credentials,
            Entity = entity,
            Company = company,
            CompanyName = companyName,
            Query = new QueryModel
            {
                Fields = fields.Select(field => new QueryFieldModel
                {
                    Name = field.Field,
                    Alias = System.Text.RegularExpressions.Regex.Replace(field.Name, @"[^a-zA-Z0-9]", "_"),
                    Script = field.Script,
                    Type = Enum.Parse<FieldType>(field.Type)
                }).ToList()
            }
        };

        //handle duplicate alias fields
        foreach (var group in query.Query.Fields.GroupBy(field => field.Alias))
        {
            // Grouping happens after sanitizing, so names that differed only in punctuation can
            // collide. Every member of a duplicate group gets a suffix, the first one included.
            // For example, two "Cust_No" aliases become "Cust_No_1" and "Cust_No_2".
            if (group.Count() > 1)
            {
                int count = 1;
                foreach (var field in group)
                {
                    // The group holds the same objects as query.Query.Fields, so this assignment
                    // renames the query's own fields.
                    field.Alias = field.Alias + "_" + count.ToString();
                    count++;
                }
            }
        }
        return query;
    }

    public string GetSqlScript(DbConnection db, QueryRequest query, IClient bugsnag)
    {
        // The cast throws for any DbConnection that is not a SqlConnection, so db is expected to
        // come from GetSqlConnection.
        return QueryHelper.GetSqlScript((SqlConnection)db, query);
    }

    public DbConnection GetSqlConnection(string database)
    {
        return DatabaseHelper.GetSqlConnection(database, service, credentials);
    }

    public async Task<(bool, string)> Validate()
    {
        var validateRequest = new ValidateRequest()
        {
            Service = service,
            Credentials = credentials
        };
        var validateResponse = await ValidateHelper.IsValid(validateRequest);
        // Validation succeeds only when Status is exactly "valid". The helper's message is
        // returned either way.
        return (validateResponse.Status == "valid", validateResponse.Message);
    }

    public async IAsyncEnumerable<FileAttachment> GetFiles(string database)
    {
        yield break; // SL connector does not support file attachments
    }

    /// <summary>
    /// Null tells callers that no split field is available for any entity.
    /// </summary>
    public async Task<string?> GetSplitField(string entity) { return null; }
}
