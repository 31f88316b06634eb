/*
 * Exposes purchase return orders as an entity that shares the PurchaseTransaction table list, with
 * the first table's script changed to filter Purchase Header rows to Document Type 5.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Gateway.Client;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("purchase-return-order", false, false)]
    public class PurchaseReturnOrder : PurchaseTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("purchase-return-order", "Purchase return orders", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = base.GetTables(company, service, credentials);
            // The same header table backs the sibling purchase entities, so this Document Type
            // filter alone separates return orders from them; {Company} is left as a literal
            // token.
            tables[0].Script = "SELECT * FROM [{Company}$Purchase Header] WHERE [Document Type] = 5";
            return tables;
        }
    }
}
