/*
 * Describes the sales-quote entity by reusing the sales transaction tables and limiting the first
 * table's query to header rows whose Document Type is 0. Metadata comes back as an already
 * completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("sales-quote")]
    public class SalesQuote : SalesTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(lanleRa.Microservice.Shared.Request.MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("sales-quote", "Sales quotes", true));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = base.GetTables(company, service, credentials);
            // Only the first table's script is replaced. Any further tables from the base keep
            // their own scripts.
            tables[0].Script = "SELECT * FROM [{Company}$Sales Header] WHERE [Document Type] = 0";
            return tables;
        }
    }
}
