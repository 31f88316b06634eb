/*
 * Exposes purchase orders as an entity by reusing the PurchaseTransaction table list and narrowing
 * its first table to Purchase Header rows whose Document Type is 1.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Gateway.Client;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("purchase-order", false, false)]
    public class PurchaseOrder : PurchaseTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("purchase-order", "Purchase orders", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = base.GetTables(company, service, credentials);
            // Needs base.GetTables to return at least one table, or the index throws; the literal
            // has no $ prefix, so {Company} stays in the script as written.
            tables[0].Script = "SELECT * FROM [{Company}$Purchase Header] WHERE [Document Type] = 1";
            return tables;
        }
    }
}
