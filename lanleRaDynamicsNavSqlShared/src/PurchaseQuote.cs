/*
 * Exposes purchase quotes as an entity by taking the PurchaseTransaction table list and replacing
 * the first table's script with one that keeps Purchase Header rows whose Document Type is 0.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Gateway.Client;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("purchase-quote", false, false)]
    public class PurchaseQuote : PurchaseTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("purchase-quote", "Purchase quotes", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = base.GetTables(company, service, credentials);
            // Only the first table is changed; the others come back from the base exactly as
            // built, and an empty list would make this index throw.
            tables[0].Script = "SELECT * FROM [{Company}$Purchase Header] WHERE [Document Type] = 0";
            return tables;
        }
    }
}
