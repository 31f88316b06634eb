/*
 * Defines the purchase blanket order entity on top of PurchaseTransaction. It keeps the base
 * class's tables and inherited members, and narrows the root table to Purchase Header rows with
 * Document Type 4.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("purchase-blanket-order")]
    public class PurchaseBlanketOrder: PurchaseTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("purchase-blanket-order", "Purchase blanket orders", true));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = base.GetTables(company, service, credentials);
            // This relies on the base list's first entry being the Purchase Header root. The new
            // Script replaces whatever script that entry already had.
            tables[0].Script = "SELECT * FROM [{Company}$Purchase Header] WHERE [Document Type] = 4";

            return tables;
        }
    }
}
