/*
 * Connects the exporter to a NAV SQL database through IConnector, delegating metadata, query
 * building and validation to a DynamicsNavSqlConnector. The service and credentials dictionaries
 * are set once by a constructor and passed into every request and direct database connection.
 * GetCompanies feeds GetEntities and GetViews, which strip each company's "<company>$" prefix so
 * per-company tables and views read as shared names. GetFields drops columns that the live schema
 * lacks, and GetQueryRequest turns the remaining fields into a query with unique sanitized
 * aliases. Attachments are streamed by GetFiles, and TransformData rewrites the Related_Record_ID
 * blob of incoming document attachments into readable text.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using lanleRa.DynamicsNavSql.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Connectors
{
    public class NavConnector : IConnector
    {
        /// <summary>
        /// Both dictionaries are declared nullable, but every member dereferences them with the
        /// null-forgiving operator, so they must be set by one of the constructors before any call.
        /// </summary>
        Dictionary<string, string>? service = null;
        Dictionary<string, string>? credentials = null;

        private readonly DynamicsNavSqlConnector connector = new DynamicsNavSqlConnector();

        public NavConnector(Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            this.service = service;
            this.credentials = credentials;
        }

        /// <summary>
        /// The null-forgiving operators only silence compiler warnings, so a null setting is stored
        /// as a null dictionary value rather than rejected here.
        /// </summary>
        public NavConnector(DatabaseSettings settings)
        {
            service = new Dictionary<string, string> {
                { "Server", settings.Server! },
                { "Port", settings.Port! },
                { "Database", settings.Database! },
                { "Version", settings.Version! }
            };

            credentials = new Dictionary<string, string> {
                { "Username", settings.Username! },
                { "Password", settings.Password! }
            };
        }

        /// <summary>
        /// This is the Database entry of the service settings. GetEntities leaves it out of the
        /// company list, and GetViews sends it as an empty company. The indexer throws if the
        /// dictionary has no "Database" key.
        /// </summary>
        public string? SystemDatabase => service!["Database"] ?? null;

        public async Task<List<CompanyMetadata>?> GetCompanies(Bugsnag.IClient? bugsnag)
        {
            // The response is cast with "as", so a missing response or one of another type gives
            // null companies instead of an exception.
            CompanyMetadataResponse? metadataResponse = await connector.Metadata(new MetadataRequest
            {
                Service = service!,
                Credentials = credentials!,
                Type = MetadataType.Companies
            }) as CompanyMetadataResponse;

            return metadataResponse?.Companies;
        }

        public async Task<List<EntityMetadata>?> GetEntities(Bugsnag.IClient? bugsnag)
        {
            // A null company list makes the following Where call throw, because of the
            // null-forgiving operator.
            List<CompanyMetadata>? companies = await GetCompanies(bugsnag);

            // Get relevant companies based on database filter.
            companies = [.. companies!.Where(company => company.Database! != SystemDatabase!)];

            List<EntityMetadata> tables = [];

            foreach (var company in companies)
            {
                // Each remaining company gets its own table request, with views excluded. The
                // returned names are rewritten to a company-neutral form: for company "Main",
                // "table-Main$Customer" becomes "entity-Customer", and Company is cleared, so the
                // same table from every company looks identical.
                List<EntityMetadata>? relevantTables = ((EntityMetadataResponse)(await connector.Metadata(new MetadataRequest
                {
                    Service = service!,
                    Credentials = credentials!,
                    Type = MetadataType.Entities,
                    Company = company.Database!,
                    IncludeViews = false
                })!)!).Entities.Select(table =>
                {
                    table.Entity = table.Entity!.Replace(company.Database! + "$", "")!.Replace("table-", "entity-");
                    table.Endpoint = table.Endpoint!.Replace(company.Database! + "$", "")!.Replace("table-", "entity-");
                    table.Company = null;
                    return table;
                }).ToList();

                tables.AddRange(relevantTables!);
            }

            // DistinctBy keeps the first entity for each Name. A table found in several companies
            // is therefore listed once, with the metadata of the first company in the order the
            // connector returned them.
            return [.. tables.DistinctBy(t => t.Name!)!];
        }

        public async Task<List<EntityMetadata>?> GetTables(string company, Bugsnag.IClient? bugsnag)
        {
            EntityMetadataResponse tablesResponse = (EntityMetadataResponse)(await connector.Metadata(new MetadataRequest
            {
                // Setup request
                Service = service!,
                Credentials = credentials!,
                Type = MetadataType.Tables,
                Company = company!,
                IncludeViews = false
            }))!;

            foreach (EntityMetadata entity in tablesResponse.Entities)
            {
                // Only the first occurrence of "<company>$" is removed, so "table-Main$Item"
                // becomes "table-Item". The "table-" prefix is kept, unlike the "entity-" rewrite
                // in GetEntities.
                int startIndex = entity.Entity!.IndexOf(company + "$");

                if (startIndex != -1)
                {
                    entity.Entity = entity.Entity.Remove(startIndex, (company + "$").Length);
                }
            }

            return tablesResponse.Entities;
        }

        public async Task<List<EntityMetadata>?> GetViews(string company, Bugsnag.IClient? bugsnag)
        {
            // The system database is sent as an empty company rather than by its own name.
            if (company == SystemDatabase!) company = "";

            EntityMetadataResponse tablesResponse = (EntityMetadataResponse)(await connector.Metadata(new MetadataRequest
            {
                // Setup request
                Service = service!,
                Credentials = credentials!,
                Type = MetadataType.Queries,
                Company = company!
            }))!;

            // Company metadata is fetched here so that each returned query entity can be matched
            // back to the company whose prefix it carries.
            List<CompanyMetadata>? companies = await GetCompanies(bugsnag);

            foreach (EntityMetadata entity in tablesResponse.Entities)
            {
                // An entity matches a company when its Entity starts with "table-<db>$" or
                // "view-<db>$". If several companies match, FirstOrDefault takes the first in list
                // order.
                CompanyMetadata? relevantCompany = companies!.FirstOrDefault(c =>
                    entity.Entity!.StartsWith($"table-{c.Database!}$") || entity.Entity.StartsWith($"view-{c.Database}$"));

                if (relevantCompany != null)
                {
                    entity.Company = relevantCompany.Database;

                    // The same "<db>$" prefix is removed from both Entity and Name. For example,
                    // "view-Main$Sales" becomes "view-Sales", and "Main$Sales" becomes "Sales".
                    string entityPrefix = $"{relevantCompany.Database}$";

                    int startIndex = entity.Entity!.IndexOf(entityPrefix);

                    if (startIndex != -1)
                    {
                        entity.Entity = entity.Entity.Remove(startIndex, entityPrefix.Length);
                    }

                    int nameStartIndex = entity.Name!.IndexOf(entityPrefix);

                    if (nameStartIndex != -1)
                    {
                        entity.Name = entity.Name.Remove(nameStartIndex, entityPrefix.Length);
                    }
                }
                else
                {
                    // Entities with no company prefix are attributed to the system database.
                    entity.Company = SystemDatabase;
                }
            }

            return tablesResponse.Entities;
        }

        public async Task<List<FieldMetadata>?> GetFields(string entity, string company, Bugsnag.IClient? bugsnag)
        {
            // For the incoming-document-attachment entity, the physical table "<company>$Incoming
            // Document Attachment" is checked first. If it is absent, null is returned, so no
            // fields and no metadata request follow.
            if (entity == "incoming-document-attachment" &&
                !DatabaseHelper.TableExists(DatabaseHelper.GetDbConnection(service!, credentials!), $"{company}$Incoming Document Attachment"))
            {
                return null;
            }

            // The direct cast throws InvalidCastException for a response of another type. The
            // later ?. only guards against a null response.
            FieldMetadataResponse fieldMetadataResponse = (FieldMetadataResponse)(await connector.Metadata(new MetadataRequest
            {
                Service = service!,
                Credentials = credentials!,
                Type = MetadataType.Fields,
                Entity = entity,
                Company = company
            }))!;

            List<FieldMetadata>? fields = fieldMetadataResponse?.Fields;

            // Remove version-specific columns that don't exist in this NAV version
            if (fields != null)
            {
                fields = RemoveVersionSpecificColumns(fields, company);
            }

            return fields;
        }

        /// <summary>
        /// Removes columns that are known to be version-specific and don't exist in this NAV version.
        /// </summary>
        private List<FieldMetadata> RemoveVersionSpecificColumns(List<FieldMetadata> fields, string company)
        {
            // Check for "Date Value" column in Item Attribute Value table
            var columnsToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Check if Date Value exists (only if it's in the fields list)
            if (fields.Any(f => f.Field == "Date Value"))
            {
                // The schema is queried only when a "Date Value" field is present. The lookup is
                // always against the "<company>$Item Attribute Value" table, whichever entity is
                // being read.
                bool dateValueExists = ColumnExists($"{company}$Item Attribute Value", "Date Value");
                if (!dateValueExists)
                {
                    columnsToRemove.Add("Date Value");
                }
            }

            // Remove version-specific columns from the fields list
            if (columnsToRemove.Count > 0)
            {
                // Removal is case-insensitive, because of the set's comparer, while the presence
                // check above uses exact equality.
                return [.. fields.Where(f => !columnsToRemove.Contains(f.Field!))];
            }

            return fields;
        }

        /// <summary>
        /// Checks if a column exists in a table using INFORMATION_SCHEMA (SQL-92 standard).
        /// </summary>
        private bool ColumnExists(string tableName, string columnName)
        {
            // Each call uses its own connection and opens it here. The finally block closes it
            // only if Open succeeded, and any exception still propagates.
            DbConnection connection = DatabaseHelper.GetDbConnection(service!, credentials!);
            try
            {
                connection.Open();

                // NAV tables are in the default dbo schema, so we can use simple table name
                using var command = connection.CreateCommand();
                // The table and column names go in as parameters rather than into the SQL text.
                // COUNT(*) returns a single scalar, and any nonzero count means the column exists.
                command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @column";

                AddParameter(command, "@table", tableName);
                AddParameter(command, "@column", columnName);

                var result = command.ExecuteScalar();
                var count = (int)result!;
                return count > 0;
            }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        public QueryRequest GetQueryRequest(string company, string companyName, string entity, List<FieldMetadata> fields)
        {
            // Every character outside A–Z, a–z and 0–9 in the field name becomes an underscore in
            // its alias, so "Document No." gets the alias "Document_No_". Enum.Parse throws if a
            // field's Type string is not a FieldType member. ModifyFields runs on the new field
            // list before the duplicate-alias pass below.
            var request = new QueryRequest
            {
                // Setup request
                Service = service!,
                Credentials = credentials!,
                Entity = entity,
                Company = company,
                CompanyName = companyName,

                // Change fields with matching Names
                Query = new QueryModel 
                {
                    Fields = ModifyFields(entity, [.. fields.Select(field => new QueryFieldModel
                    {
                        Name = field.Field!,
                        Alias = Regex.Replace(field.Name!, @"[^a-zA-Z0-9]", "_"),
                        Script = field.Script!,
                        TableName = field.TableName!,
                        Type = Enum.Parse<FieldType>(field.Type!)
                    })])
                }
            };

            // Check If Fields Have Matching Aliases.
            // Fields whose names differ only in punctuation or spaces get the same alias. For
            // example, "No." and "No_" both become "No_". Each member of such a group gets a
            // numbered suffix, so there are no duplicate output columns.
            foreach (var duplicates in request.Query!.Fields!.GroupBy(field => field.Alias!))
            {
                if (duplicates.Count() > 1)
                {
                    int count = 1;
                    foreach (var duplicate in duplicates)
                    {
                        // The suffix adds an underscore, a space and a running number, in field
                        // order. Two fields aliased "No_" become "No__ 1" and "No__ 2".
                        duplicate.Alias += "_ " + count++;
                    }
                }
            }

            return request;
        }

        private List<QueryFieldModel> ModifyFields(string? entity, List<QueryFieldModel> fields)
        {
            // For both attachment entities, only the first FileLink field is changed, so its
            // column yields a path under "Attachments/". Without a script, the column itself is
            // cast to VARCHAR(36), for example a GUID as text. With a script, the script is
            // prefixed instead.
            if (entity == "incoming-document-attachment" || entity == "file-attachment")
            {
                var fileField = fields.FirstOrDefault(f => f.Type == FieldType.FileLink);

                if (fileField != null)
                {
                    fileField.Script = string.IsNullOrEmpty(fileField.Script)
                        ? $"'Attachments/' + CAST({fileField.Name} AS VARCHAR(36))"
                        : $"'Attachments/' + {fileField.Script}";
                }
            }
            return fields;
        }

        /// <summary>
        /// Parameters are created through the DbCommand abstraction, so this works for whatever
        /// provider DatabaseHelper returns.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        public string GetSqlScript(DbConnection db, QueryRequest query, Bugsnag.IClient? bugsnag)
        {
            // The SQL text comes entirely from the connector, built from the query request.
            return connector.GetQuerySql(query);
        }

        /// <summary>
        /// Gets the SQL connection for the NAV database.
        /// </summary>
        public DbConnection GetSqlConnection(string? database)
        {
            // The connection comes from DatabaseHelper for the stored settings, and callers handle
            // opening it.
            return DatabaseHelper.GetDbConnection(service!, credentials!);
        }

        public async Task<(bool isConnected, string message)> Validate()
        {
            ValidateResponse validateResponse = await ValidateHelper.IsValid(new ValidateRequest
            {
                Service = service!,
                Credentials = credentials!
            });

            // The connection counts as valid only when the status is exactly "valid". The helper's
            // message is returned either way.
            return (validateResponse.Status == "valid", validateResponse.Message!);
        }

        /// <summary>
        /// This connector never names a split field, so callers always get null.
        /// </summary>
        public async Task<string?> GetSplitField(string entity)
        {
            await Task.CompletedTask;
            return null;
        }

        public async IAsyncEnumerable<FileAttachment> GetFiles(string company)
        {
            // Attachments stream lazily and only for entities in AppHelper.SelectedEntities.
            // Incoming document attachments come first, then file attachments, each tagged with
            // the requested company.
            if (AppHelper.SelectedEntities.Contains("incoming-document-attachment"))
            {
                await foreach (var attachment in AttachmentHelper
                                    .GetIncomingDocumentAttachments(service!, credentials!, company))
                {
                    yield return ToFileAttachment(attachment, company);
                }
            }

            if (AppHelper.SelectedEntities.Contains("file-attachment"))
            {
                await foreach (var attachment in AttachmentHelper
                    .GetFileAttachments(service!, credentials!, company))
                {
                    yield return ToFileAttachment(attachment, company);
                }
            }

            yield break;
        }

        private static FileAttachment ToFileAttachment(AttachmentHelper.AttachmentFile attachment, string company)
        {
            return new FileAttachment
            {
                FileId = attachment.FileId,
                FileName = attachment.FileName,
                FileType = attachment.FileType,
                Blob = attachment.Blob,
                Company = company
            };
        }

        /// <summary>
        /// Transforms entity data before export. For "incoming-document-attachment" entity,
        /// converts RecordID T-SQL functions to decoded values.
        /// </summary>
        public IEnumerable<object?[]> TransformData(string entity, IEnumerable<object?[]> data, IReadOnlyCollection<System.Data.Common.DbColumn> columns)
        {
            // ToLower makes the entity match case-insensitive. Every other entity passes through
            // unchanged.
            if (entity.ToLower() == "incoming-document-attachment")
            {
                return TransformIncomingDocuments(data, columns);
            }

            return data;
        }

        /// <summary>
        /// Transforms incoming-document-attachment data by decoding RecordID T-SQL functions.
        /// </summary>
        private static IEnumerable<object?[]> TransformIncomingDocuments(IEnumerable<object?[]> data, IReadOnlyCollection<System.Data.Common.DbColumn> columns)
        {
            // The column is found by its exact name. Its position in columns must match the value
            // order in each row array.
            var relatedRecordIdColumn = columns.FirstOrDefault(c => c.ColumnName == "Related_Record_ID");

            // Without that column, rows are yielded as they are, still lazily.
            if (relatedRecordIdColumn == null)
            {
                // No RecordID column, return data as-is
                foreach (var row in data)
                {
                    yield return row;
                }
                yield break;
            }

            foreach (var row in data)
            {
                // The index is looked up again for every row by copying the column collection. It
                // always resolves to the same position.
                int recordIdIndex = columns.ToList().IndexOf(relatedRecordIdColumn);

                // DBNull values, empty blobs and values that are not byte arrays are left
                // unchanged.
                if (!row[recordIdIndex].Equals(DBNull.Value))
                {
                    var recordIdBlob = row[recordIdIndex] as byte[];
                    if (recordIdBlob != null && recordIdBlob.Length > 0)
                    {
                        var decoded = AttachmentHelper.DecodeRecordId(recordIdBlob);
                        // The row array is modified in place. The blob becomes the table number
                        // followed by the decoded key values, all separated by ", ".
                        row[recordIdIndex] = $"{decoded.TableNumber}, " + string.Join(", ", decoded.Keys);
                    }
                }

                yield return row;
            }
        }
    }
}
