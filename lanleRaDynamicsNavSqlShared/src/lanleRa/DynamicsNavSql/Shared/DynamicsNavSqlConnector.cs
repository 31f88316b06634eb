/*
 * Exposes a Dynamics NAV SQL database to the connector framework. Company, table and view metadata
 * are answered here directly from DatabaseHelper queries, and other metadata requests fall through
 * to the base Connector. Company lookup yields the sanitized prefixes that NAV puts before "$" in
 * per-company table names. Table and view listings turn those names into "table-" entity ids,
 * which DatabaseHelper.GetTableFields later strips again. Field metadata from entity classes is
 * extended with any physical columns they do not declare.
 */
using lanleRa.DynamicsNavSql.Shared.Entities;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using lanleRa.Microservice.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.IO.Compression;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;

namespace lanleRa.DynamicsNavSql.Shared
{
    public class DynamicsNavSqlConnector(IServiceProvider services = null) : Connector(services ?? NoServices.Instance)
    {
        /// <summary>
        /// Fallback provider used when none is given, so the base class always gets a provider; it
        /// resolves every service to null.
        /// </summary>
        private sealed class NoServices : IServiceProvider
        {
            public static readonly NoServices Instance = new();

            public object GetService(Type serviceType) => null;
        }

        /// <summary>
        /// Tells the base class and EntityLocator which assembly holds this connector's entity
        /// classes.
        /// </summary>
        protected override Assembly Assembly => typeof(DynamicsNavSqlConnector).Assembly;

        public override Task<ValidateResponse> Validate(ValidateRequest request)
        {
            return ValidateHelper.IsValid(request);
        }

        public override Task<object> Metadata(MetadataRequest request)
        {
            switch (request.Type)
            {
                
                case MetadataType.Companies:
                    {
                        return Task.FromResult(this.GetCompanies(request));
                    }
                // GetTables returns a concrete response type, so it is cast to object to match the
                // Task<object> result.
                case MetadataType.Tables:
                    {
                        return Task.FromResult(this.GetTables(request) as object);
                    }
                // Views and Queries share one listing, so both return the database's views.
                case MetadataType.Views:
                case MetadataType.Queries:
                    {
                        return Task.FromResult(this.GetViews(request) as object);
                    }
                default:
                    return base.Metadata(request);
            }
        }

        protected override Task<ConnectorMetadataResponse> GetConnectorMetadata(MetadataRequest request)
        {
            var response = new ConnectorMetadataResponse()
            {
                Name = "Dynamics NAV",
                HasCompanies = true,
                HasDefaultEntities = false
            };

            response.Status = "ok";

            return Task.FromResult(response);
        }

        /// <summary>
        /// Starts from the base field list and adds physical columns only for a non-physical
        /// BaseEntity with a plain named first table. Requests with a script or action, empty field
        /// lists, scripted tables or unresolved entities are returned unchanged.
        /// </summary>
        protected override async Task<FieldMetadataResponse> GetFieldMetadata(MetadataRequest request)
        {
            var response = await base.GetFieldMetadata(request);

            if (response.Fields == null || response.Fields.Count == 0 || !string.IsNullOrEmpty(request.Script) || !string.IsNullOrEmpty(request.Action))
            {
                return response;
            }

            var entity = EntityLocator.Get(this.Assembly, this.ServiceProvider, request.Entity) as BaseEntity;

            if (entity == null || entity is PhysicalTable)
            {
                return response;
            }

            var table = entity.GetTables(request.Company, request.Service, request.Credentials).FirstOrDefault();
            if (table == null || string.IsNullOrWhiteSpace(table.Table) || !string.IsNullOrWhiteSpace(table.Script))
            {
                return response;
            }

            using (var db = DatabaseHelper.GetDbConnection(request.Service, request.Credentials))
            {
                // AddAdditionalTableFields appends to response.Fields in place, so the same
                // response object is returned.
                DatabaseHelper.AddAdditionalTableFields(db, table, response.Fields, request.Company);
                return response;
            }
        }

        /// <summary>
        /// Builds the SQL for a query request by delegating to the entity; an unknown entity raises
        /// a ConnectorException instead of returning null.
        /// </summary>
        public string GetQuerySql(QueryRequest request)
        {
            var entity = EntityLocator.Get(this.Assembly, this.ServiceProvider, request.Entity) as BaseEntity;
            if (entity == null)
            {
                throw new ConnectorException("Entity '" + request.Entity + "' not found.");
            }

            return entity.GetQuerySql(request);
        }

        /// <summary>
        /// Provides the ability to download an incoming document's attachments
        /// </summary>
        /// <param name="request">The details of the attachment file requested as well as authentication</param>
        /// <returns>A response object containing the requested file</returns>
        public override async Task<FileContentResponse> Download(DownloadFileRequest request)
        {
            // Any status other than "ok" is raised as a ConnectorException carrying the attachment
            // helper's error text.
            var response = await AttachmentHelper.GetIncomingDocumentAttachment(request);
            if (response.Status != "ok")
            {
                throw new ConnectorException(response.Error);
            }
            return response;
        }

        /// <summary>
        /// Failures are reported by returning an ErrorResponse, not by throwing, which is why the
        /// result type is object.
        /// </summary>
        private object GetCompanies(MetadataRequest request)
        {
            var definition = request.Service;
            var credentials = request.Credentials;

            try
            {
                using var db = DatabaseHelper.GetDbConnection(definition, credentials);

                var databaseName = definition["Database"]?.Replace("]", "]]");

                // Newer Company tables have a "Display Name" column, and this probe checks for it
                // so that the next query never names a column that does not exist.
                var companySql = $"SELECT TOP 1 1 FROM [{databaseName}].sys.columns c " +
                                 $"INNER JOIN [{databaseName}].sys.objects o ON c.object_id = o.object_id " +
                                 $"WHERE o.name = 'Company' AND c.name = 'Display Name'";

                var hasDisplayName = DatabaseHelper.GetSingleValue(db, companySql) != null;

                var sql = hasDisplayName
                    ? "select Name, [Display Name] as 'DisplayName', Id from [" + databaseName + "]..Company"
                    : "select Name, Name as 'DisplayName', Name as Id from [" + databaseName + "]..Company";

                var ds = DatabaseHelper.GetDataSet(db, sql);

                if (ds == null || ds.Tables.Count == 0)
                {
                    return new ErrorResponse { ErrorDescription = "No companies found" };
                }

                var companyMetadata = new CompanyMetadataResponse
                {
                    Companies = new List<CompanyMetadata>()
                };

                foreach (DataRow dRow in ds.Tables[0].Rows)
                {
                    var id = dRow["Id"].ToString();

                    var name = dRow["Name"].ToString();

                    var database = name;

                    // The company name is turned into its table prefix by replacing each of these
                    // characters with "_": "Cronus Ltd." becomes "Cronus Ltd_".
                    foreach (var character in "[]./\\'\"")
                    {
                        database = database?.Replace(character, '_');
                    }

                    var displayName = dRow["DisplayName"].ToString();

                    displayName = string.IsNullOrWhiteSpace(displayName) ? name : displayName;

                    companyMetadata.Companies.Add(new CompanyMetadata(displayName, database) { CompanyId = id });
                }

                return companyMetadata;
            }
            catch (Exception exception)
            {
                return new ErrorResponse { ErrorDescription = exception.Message };
            }
        }

        private EntityMetadataResponse GetTables(MetadataRequest request)
        {
            var definition = request.Service;
            var credentials = request.Credentials;

            var defaultCompany = request.Company;

            var removeEmpty = request.RemoveEmpty;

            var includeViews = request.IncludeViews;

            using (var db = DatabaseHelper.GetDbConnection(definition, credentials))
            {
                // When the requested company equals the database name, the request is treated as
                // having no company, so only tables without "$" are listed.
                var entities = DatabaseHelper.GetTables(db, defaultCompany == definition["Database"]
                    ? null
                    : defaultCompany, removeEmpty, includeViews)
                    .OrderBy(table => table)
                    .Select(table => GetTableEntityMetadata(table, defaultCompany))
                    .ToList();

                var metadata = new EntityMetadataResponse
                {
                    Entities = entities
                };

                return metadata;
            }
        }

        private EntityMetadataResponse GetViews(MetadataRequest request)
        {
            var definition = request.Service;
            var credentials = request.Credentials;

            var removeEmpty = request.RemoveEmpty;

            using (var db = DatabaseHelper.GetDbConnection(definition, credentials))
            {
                var views = DatabaseHelper.GetViews(db, removeEmpty);

                // Opens a second connection to read companies. An ErrorResponse casts to null
                // here, and then no view is matched to a company.
                var companies = (this.GetCompanies(request) as CompanyMetadataResponse)?.Companies;

                var entities = views.OrderBy(table => table)
                    .Select(view =>
                    {
                        // A view belongs to the first company whose prefix plus "$" begins its
                        // name.
                        var company = companies?.FirstOrDefault(company => view.StartsWith(company.Database + "$"));

                        return GetTableEntityMetadata(view, company?.Database);
                    }).ToList();

                var metadata = new EntityMetadataResponse
                {
                    Entities = entities
                };

                return metadata;
            }
        }

        /// <summary>
        /// The id keeps the full physical name after "table-". The display name drops every
        /// occurrence of the prefix plus "$" and turns "_" into ".", so "CRONUS$Sales_Header" with
        /// prefix "CRONUS" shows as "Sales.Header". With a null prefix only "$" characters are
        /// removed.
        /// </summary>
        private static EntityMetadata GetTableEntityMetadata(string table, string companyPrefix)
        {
            var tableWithoutCompany = table.Replace(companyPrefix + "$", "");
            return new EntityMetadata("table-" + table, tableWithoutCompany.Replace("_", "."), false, false);
        }
    }
}
