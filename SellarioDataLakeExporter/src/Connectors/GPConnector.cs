/*
 * Connects the exporter to the source database through shared helper classes, handing the same
 * service and credential dictionaries to each validation, metadata, query and connection request.
 * The metadata methods wrap a typed request, call the metadata helper and cast its response to the
 * kind they expect. GetQueryRequest turns field metadata into query fields with cleaned,
 * de-duplicated aliases. DumpVersion and GetFiles run their own SQL on connections they open and
 * close themselves. GetSqlConnection instead hands a connection back for the caller to manage.
 * GetSplitField is a fixed lookup from entity keys to table-qualified date columns.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Bugsnag;
using lanleRa.DynamicsGp.Shared.Helpers;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace Sellario.DataLakeExporter.Connectors;

public class GPConnector : IConnector
{
    /// <summary>
    /// SystemDatabase and DumpVersion read the "Database" key from this dictionary. The first
    /// constructor takes whatever keys the caller supplies, so a missing "Database" key throws
    /// KeyNotFoundException there.
    /// </summary>
    private Dictionary<string, string> service;
    private Dictionary<string, string> credentials;

    /// <summary>
    /// Stores the caller's dictionaries as given, without checking which keys they hold.
    /// </summary>
    public GPConnector(Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        this.service = service;
        this.credentials = credentials;
    }

    /// <summary>
    /// Maps the settings onto the key names that the other methods and the helpers read.
    /// </summary>
    public GPConnector(DatabaseSettings settings)
    {
        service = new()
        {
            { "Server", settings.Server },
            { "Port", settings.Port },
            { "Database", settings.Database },
            { "Version", settings.Version },
        };
        credentials = new()
        {
            { "Username", settings.Username },
            { "Password", settings.Password },
        };
    }
    
    public string SystemDatabase => service["Database"];
    
    public async Task<(bool isConnected, string message)> Validate()
    {
        ValidateRequest request = new ValidateRequest
        {
            Service = service,
            Credentials = credentials,
        };
        var response = await ValidateHelper.IsValid(request);
        // Only the exact status string "valid" counts as connected. The helper's message is
        // returned in either case.
        return (response.Status == "valid", response.Message);
    }

    public async Task DumpVersion(TextWriter writer)
    {
        // Reads up to 1000 company rows with PRODID 0 from DU000020 in the configured database,
        // joined to SY01500 on the company id. Closing brackets in the database name are doubled
        // so the name stays one bracketed identifier: "a]b" becomes [a]]b].
        string cmd = @"SELECT TOP (1000) [companyID]
      ,CMPNYNAM
      ,INTERID
      ,[PRODID]
      ,[versionMajor]
      ,[versionMinor]
      ,[versionBuild]
    FROM [" + service["Database"]?.Replace("]", "]]") + @"].[dbo].[DU000020]
    INNER JOIN SY01500 ON SY01500.CMPANYID = companyID
    where PRODID=0";
        
        // No company is passed here, because the command names its database explicitly in the
        // query text.
        DbConnection connection = DatabaseHelper.GetDbConnection(null, service, credentials);
        
        // The connection is opened only when it is closed, so a connection in any other state is
        // used as it is.
        if (connection.State == ConnectionState.Closed)
        {
            connection.Open();
        }
        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = cmd;
            command.CommandTimeout = 45;

            DataSet? result = new DataSet();
            DataTable? table = new DataTable();
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Load reads every row before the reader is disposed, so the connection can be
                // closed before any output is written.
                table.Load(reader);
            }
            result.Tables.Add(table);
            connection.Close();

            if (result != null && result.Tables.Count > 0)
            {
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    // A DBNull value turns into an empty string through ToString. Trim strips the
                    // space padding of fixed-width columns.
                    var companyName = row["CMPNYNAM"].ToString().Trim();
                    var interId = row["INTERID"].ToString().Trim();
                    var major = row["versionMajor"].ToString().Trim();
                    var minor = row["versionMinor"].ToString().Trim();
                    var build = row["versionBuild"].ToString().Trim();
                    // For company "Sample", INTERID "TWO" and version 18, 4, 1234 this writes
                    // "VERSION INFO: Sample --- TWO --- 18.4.1234".
                    writer.WriteLine($"VERSION INFO: {companyName} --- {interId} --- {major}.{minor}.{build}");
                }

                // Writes a blank line after the version lines to separate them from whatever the
                // writer receives next.
                writer.WriteLine();
            }
        }
    }

    /// <summary>
    /// This async iterator runs the query only when enumeration starts. It yields one row at a time
    /// while the reader and connection stay open. The finally block runs when enumeration ends or
    /// the enumerator is disposed early.
    /// </summary>
    public async IAsyncEnumerable<FileAttachment> GetFiles(string company)
    {
        string sql = "select coAttachmentItems.fileName as FileName, CO00105.FileType as FileType, coAttachmentItems.BinaryBlob as Blob, coAttachmentItems.Attachment_ID as FileId from coAttachmentItems inner join CO00105 on CO00105.Attachment_ID = coAttachmentItems.Attachment_ID";
        DbConnection connection = DatabaseHelper.GetDbConnection(company, service, credentials);
        try
        {
            if (connection.State == ConnectionState.Closed)
            {
                await connection.OpenAsync();
            }
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandTimeout = 45;

                using (DbDataReader reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        var fileName = reader["FileName"]?.ToString()?.Trim() ?? string.Empty;
                        var fileType = reader["FileType"]?.ToString()?.Trim() ?? string.Empty;
                        var fileId = reader["FileId"]?.ToString()?.Trim() ?? string.Empty;
                        // Any value that is not a byte array, DBNull included, becomes an empty
                        // array, so Blob is never null.
                        var blob = reader["Blob"] as byte[] ?? Array.Empty<byte>();
                        yield return new FileAttachment
                        {
                            FileId = fileId,
                            FileName = fileName,
                            FileType = fileType,
                            Blob = blob,
                            Company = company
                        };
                    }
                }
            }
        }
        finally
        {
            // Closes the connection only when it reached the Open state, which also covers a
            // failure while opening.
            if (connection.State == ConnectionState.Open)
            {
                await connection.CloseAsync();
            }
        }
    }

    public async Task<List<CompanyMetadata>> GetCompanies(IClient bugsnag)
    {
        var request = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Companies,
        };
        // The cast throws InvalidCastException if the helper returns another response type. A null
        // response passes the cast, and reading Companies then throws NullReferenceException.
        var response = ((CompanyMetadataResponse)MetadataHelper.GetMetadata(request, bugsnag));
        return response.Companies;
    }

    public async Task<List<EntityMetadata>> GetEntities(IClient bugsnag)
    {
        var request = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Entities,
        };
        var response = ((EntityMetadataResponse)MetadataHelper.GetMetadata(request, bugsnag));
        return response.Entities;
    }

    public async Task<List<EntityMetadata>> GetTables(string company, IClient bugsnag)
    {
         // With IncludeViews set to false, views stay out of this list; GetViews fetches them
         // through its own request type.
         var request = new MetadataRequest
         {
             Service = service,
             Credentials = credentials,
             Type = MetadataType.Tables,
             Company = company,
             IncludeViews = false,
         };
         var response = ((EntityMetadataResponse)MetadataHelper.GetMetadata(request, bugsnag));
         return response.Entities;
    }

    public async Task<List<EntityMetadata>> GetViews(string company, IClient bugsnag)
    {
        var request = new MetadataRequest
        {
            Service = service,
            Credentials = credentials,
            Type = MetadataType.Views,
            Company = company,
        };
        var response = ((EntityMetadataResponse)MetadataHelper.GetMetadata(request, bugsnag));
        return response.Entities;
    }

    public async Task<List<FieldMetadata>> GetFields(string entity, string company, IClient bugsnag)
    {
         var request = new MetadataRequest
         {
             Service = service,
             Credentials = credentials,
             Type = MetadataType.Fields,
             Entity = entity,
             Company = company,
         };
         var response = (FieldMetadataResponse)MetadataHelper.GetMetadata(request, bugsnag);
         // Unlike the other metadata methods, a null response here yields null instead of
         // throwing.
         return response?.Fields;
    }

    public QueryRequest GetQueryRequest(string company, string companyName, string entity,
        List<FieldMetadata> fields)
    {
        // Each field takes its Name from Field and its alias from the display Name, with every
        // non-alphanumeric character replaced by an underscore. Enum.Parse is case-sensitive and
        // throws ArgumentException for a type string that matches no FieldType name.
        QueryRequest request = new QueryRequest
        {
            Service = service,
            Credentials = credentials,
            Entity = entity,
            Company = company,
            CompanyName = companyName,
            Query = new QueryModel()
            {
                Fields = ModifyFields(entity, fields.Select(field => new QueryFieldModel
                {
                    Name = field.Field,
                    Alias = Regex.Replace(field.Name, "[^a-zA-Z0-9]", "_"),
                    Script = field.Script,
                    TableName = field.TableName,
                    Type = Enum.Parse<FieldType>(field.Type),
                }).ToList()),
            }
        };
        
        // Handle duplicate aliases
        foreach (var group in request.Query.Fields.GroupBy(field => field.Alias))
        {
            // Every member of a repeated group gets a suffix, the first one included. "Unit Price"
            // and "Unit-Price" both clean to "Unit_Price", and they become "Unit_Price_1" and
            // "Unit_Price_2".
            if (group.Count() > 1)
            {
                int index = 1;
                foreach (var field in group)
                {
                    field.Alias = $"{field.Alias}_{index}";
                    index++;
                }
            }
        }

        return request;
    }

    private List<QueryFieldModel> ModifyFields(string entity, List<QueryFieldModel> fields)
    {
        // Only the "cmp-attachment" entity is changed; fields of every other entity pass through
        // untouched.
        if (entity == "cmp-attachment")
        {
            // We need this so we can download the files.
            foreach (var field in fields)
            {
                if (field.Name == "FileId")
                {
                    // Replaces any script that came from metadata. The match is on Name, which
                    // holds the column value, not the alias. A FileId of "ABC" is selected as
                    // "Attachments/ABC".
                    field.Script = "'Attachments/' + FileId";
                }

            }
        }

        return fields;
    }

    public string GetSqlScript(DbConnection db, QueryRequest query, IClient bugsnag)
    {
        // Delegates without changes, so the SQL text depends entirely on the helper, the
        // connection and the request.
        return QueryHelper.GetSqlScript(db, query, bugsnag);
    }

    public DbConnection GetSqlConnection(string database)
    {
        // The database name goes into the same helper argument that GetFiles fills with a company.
        var connection = DatabaseHelper.GetDbConnection(database, service, credentials);
        return connection;
    }

    /// <summary>
    /// Nothing is awaited here; this is a plain case-sensitive lookup. Several line entities share
    /// their header's column, so "pa-timesheet-line" and "pa-timesheet" both return
    /// paTimesheet.PADOCDT.
    /// </summary>
    public async Task<string?> GetSplitField(string entity)
    {
        switch (entity)
        {
            case "gl-account-transaction":
                return "svGLTrx.TRXDATE";
            case "gl-bank-deposit":
                return "CM10100.DEPDATE";
            case "gl-bank-transaction":
                return "svBankTrx.MODIFDT";
            case "pa-billing":
                return "paBilling.PADOCDT";
            case "pa-change-order":
                return "paChangeOrder.PADOCDT";
            case "pa-equipment-log-line":
                return "paEquipmentLog.PADOCDT";
            case "pa-equipment-log":
                return "paEquipmentLog.PADOCDT";
            case "pa-iv-transfer":
                return "paInventoryTransfer.PADOCDT";
            case "iv-purchase-receipt":
                return "IV10200.DATERECD";
            case "iv-inventory-transaction":
                return "svIVTrx.DOCDATE";
            case "pa-misc-log-line":
                return "paMiscLog.PADOCDT";
            case "pa-misc-log":
                return "paMiscLog.PADOCDT";
            case "pm-payables-dist":
                return "PmTrx.DOCDATE";
            case "pm-payables-trx":
                return "svPMTrx.DOCDATE";
            case "pm-purchase-order-line":
                return "svPopHeader.DOCDATE";
            case "pm-purchase-order":
                return "svPOPTrx.DOCDATE";
            case "rm-trx-dist":
                return "RmTrx.DOCDATE";
            case "rm-trx":
                return "svRMTrx.DOCDATE";
            case "pm-receivings-trx-line":
                return "svReceivingLine.CREATDDT";
            case "pm-receivings-trx":
                return "svReceivingTrx.CREATDDT";
            case "srv-rma-line":
                return "srvRmaLine.ENTDTE";
            case "srv-rma":
                return "srvRma.ENTDTE";
            case "srv-rtv-line":
                return "srvRtvLine.ENTDTE";
            case "srv-rtv":
                return "srvRtv.ENTDTE";
            case "rm-sales-line-item":
                return "svSOPTrx.DOCDATE";
            case "rm-sales-trx":
                return "svSOPTrx.DOCDATE";
            case "pa-timesheet-line":
                return "paTimesheet.PADOCDT";
            case "pa-timesheet":
                return "paTimesheet.PADOCDT";
            case "srv-work-order":
                return "SVC06100.ENTDTE";
            // Any unlisted key, including a listed key written with different casing, yields null.
            default:
                return null;
        }
    }
}
