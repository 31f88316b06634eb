/*
 * Adapts a SQL Server database to the exporter's IConnector interface. Metadata lookups, query SQL
 * generation, connections and validation are all delegated to a shared Connector built from
 * service and credential dictionaries. Both constructors keep these dictionaries in fields and
 * send them with every metadata and query request. The configured database is reported as the
 * single company. Each metadata call casts the result of GetMetadata to the response type that
 * matches the requested MetadataType, and GetQueryRequest builds the query model that GetSqlScript
 * turns into SQL.
 */
using Bugsnag;
using lanleRa.Database.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Response;
using lanleRa.Microservice.Shared.Request;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Sellario.DataLakeExporter.Connectors;

public class SqlServerConnector : IConnector
{
    /// <summary>
    /// Connection settings sent with every request; its Database entry also serves as the company
    /// name.
    /// </summary>
    Dictionary<string, string> service;
    Dictionary<string, string> credentials;
    Connector connector;

	public SqlServerConnector(Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		connector = new Connector(service, credentials, "", null);
        this.service = service;
        this.credentials = credentials;
    }

    public SqlServerConnector(DatabaseSettings settings)
    {
        // These keys match the ones the dictionary constructor receives, and Type fixes the
        // dialect to SqlServer for the Connector.
        service = new Dictionary<string, string>
        {
            { "Server", settings.Server },
            { "Port", settings.Port }, 
            { "Database", settings.Database }, 
            { "Type", "SqlServer" }, 
            { "Schema", settings.Schema } 
        };
        credentials = new Dictionary<string, string>
        {
            { "Username", settings.Username }, 
            { "Password", settings.Password } 
        };
        connector = new Connector(service, credentials, "", null);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if a caller-supplied service dictionary
    /// has no Database entry.
    /// </summary>
    public string SystemDatabase => service["Database"];

    public async Task<List<CompanyMetadata>> GetCompanies(IClient? bugsnag)
    {
        // No lookup is made: the one configured database is returned as the only company, named
        // after itself.
        return new List<CompanyMetadata>()
        {
            new CompanyMetadata()
            {
                Name = SystemDatabase,
                Database = SystemDatabase
            }
        };
    }

    public async Task<List<EntityMetadata>> GetEntities(IClient? bugsnag)
    {
        // The cast throws InvalidCastException if GetMetadata returns a different response type
        // for a TABLE request.
        var response = (EntityMetadataResponse)await connector.GetMetadata(new MetadataRequest()
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.TABLE

        }, null);

        return response.Entities;        
    }

    public async Task<List<EntityMetadata>> GetTables(string company, IClient? bugsnag)
    {
        var response = (TableMetadataResponse)await connector.GetMetadata(new MetadataRequest()
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.PHYSICALTABLE,
            Company = company,
            IncludeViews = false
        }, null);

        // Each physical table row is reshaped so that Name and Entity both carry the table name
        // and Company carries the database it was found in.
        return response.Tables.Select(table => {
            return new EntityMetadata()
            {
                Name = table.Table,
                Company = table.DatabaseName,
                Entity = table.Table
            };
        }).ToList();        
    }

    public async Task<List<EntityMetadata>> GetViews(string company, IClient? bugsnag)
    {
        var response = (TableMetadataResponse)await connector.GetMetadata(new MetadataRequest()
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.PHYSICALVIEW,
            Company = company,
            IncludeViews = false
        }, null);

        return response.Tables.Select(table => {
            return new EntityMetadata()
            {
                Name = table.Table,
                Company = table.DatabaseName,
                Entity = table.Table
            };
        }).ToList();        
    }

    public async Task<List<FieldMetadata>> GetFields(string entity, string company, IClient? bugsnag)
    {
        var response = (FieldMetadataResponse)await connector.GetMetadata(new MetadataRequest()
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.ATTRIBUTE,
            Entity = entity,
            Company = company
        }, null);

        // A null response yields null rather than an empty list.
        return response?.Fields;
    }

    public QueryRequest GetQueryRequest(string company, string companyName, string entity, List<FieldMetadata> fields)
    {
        var query = new QueryRequest()
        {
            Service = service,
            Credentials = credentials,
            Entity = entity,
            Company = company,
            CompanyName = companyName,
            Query = new QueryModel()
            {
                Fields = fields.Select(field => new QueryFieldModel()
                {
                    Name = field.Field,
                    Alias = Regex.Replace(field.Name, @"[^a-zA-Z0-9]", "_"),
                    Script = field.Script,
                    TableName = field.TableName,
                    Type = Enum.Parse<FieldType>(field.Type)
                }).ToList()
            }
        };

        // Colliding aliases get numbered suffixes in field order, so the two Order_No fields
        // become Order_No_1 and Order_No_2. Aliases used only once keep no suffix.
        foreach (var group in query.Query.Fields.GroupBy(field => field.Alias))
        {
            if (group.Count() > 1)
            {
                int index = 1;
                foreach (var field in group)
                {
                    field.Alias = field.Alias + "_" + index.ToString();
                    index++;
                }
            }
        }

        return query;
    }

    public string GetSqlScript(DbConnection db, QueryRequest query, IClient? bugsnag)
    {
        // Produces the SQL text for a request built by GetQueryRequest, using the connector's own
        // settings.
        return connector.GetQuerySql(query, null);
    }

    public DbConnection GetSqlConnection(string database)
    {
        return connector.GetSqlConnection();
    }
    
    public async Task<(bool isConnected, string message)> Validate()
	{
		try
		{
            return await connector.Validate(null);
		}
		catch(Exception ex)
		{
            // Failures come back as a false result whose message joins the exception text and the
            // stack trace, so callers need not catch.
            return (false, ex.Message + ex.StackTrace);
		}
	}

    public async IAsyncEnumerable<FileAttachment> GetFiles(string database)
    {
        yield break;
    }

    public async Task<string> GetSplitField(string entity)
    {
        return null;
    }
}
