/*
 * Defines the contract a data source must meet to be exported: it checks its connection, lists
 * companies, entities, tables, views and fields, builds and renders queries, opens database
 * connections, streams file attachments, and may reshape result rows. Most members take a Bugsnag
 * client. TransformData is the only member with a body.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Connectors
{
    public interface IConnector
    {
        string SystemDatabase { get; }

        /// <summary>
        /// Reports connection status as a success flag paired with a text message.
        /// </summary>
        Task<(bool isConnected, string message)> Validate();

        Task<List<lanleRa.Microservice.Shared.Response.CompanyMetadata>> GetCompanies(Bugsnag.IClient bugsnag);

        Task<List<lanleRa.Microservice.Shared.Response.EntityMetadata>> GetEntities(Bugsnag.IClient bugsnag);

        Task<List<lanleRa.Microservice.Shared.Response.EntityMetadata>> GetTables(string database, Bugsnag.IClient bugsnag);

        Task<List<lanleRa.Microservice.Shared.Response.EntityMetadata>> GetViews(string database, Bugsnag.IClient bugsnag);

        /// <summary>
        /// Field metadata is looked up per entity within a given company.
        /// </summary>
        Task<List<lanleRa.Microservice.Shared.Response.FieldMetadata>> GetFields(string entity, string company, Bugsnag.IClient bugsnag);

        Task<string> GetSplitField(string entity);

        /// <summary>
        /// Takes fields in the same FieldMetadata form that GetFields returns.
        /// </summary>
        lanleRa.Microservice.Shared.Request.QueryRequest GetQueryRequest(
            string company,
            string companyName,
            string entity,
            List<lanleRa.Microservice.Shared.Response.FieldMetadata> fields);

        DbConnection GetSqlConnection(string database);

        /// <summary>
        /// Renders a query request as SQL text for a given DbConnection, such as one from
        /// GetSqlConnection.
        /// </summary>
        string GetSqlScript(DbConnection db, lanleRa.Microservice.Shared.Request.QueryRequest query, Bugsnag.IClient bugsnag);

        IAsyncEnumerable<FileAttachment> GetFiles(string database);

        /// <summary>
        /// Default implementation: connectors that do not override this return the same row
        /// sequence they were given, unchanged.
        /// </summary>
        IEnumerable<object?[]> TransformData(string entity, IEnumerable<object?[]> data, IReadOnlyCollection<DbColumn> columns)
        {
            return data;
        }
    }
}
