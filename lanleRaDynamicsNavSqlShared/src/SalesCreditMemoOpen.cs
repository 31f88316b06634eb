/*
 * Exposes sales credit memos as an entity by reusing the table setup inherited from
 * SalesTransaction and narrowing it to Sales Header rows whose Document Type equals 3.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("sales-credit-memo", false, false)]
    public class SalesCreditMemoOpen : SalesTransaction
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("sales-credit-memo", "Sales credit memos", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> tables = base.GetTables(company, service, credentials);
            // Only the first table from the base list gets this filter, so the base list must hold
            // at least one table, and any later tables keep their inherited definitions.
            tables[0].Script = "SELECT * FROM [{Company}$Sales Header] WHERE [Document Type] = 3";
            return tables;
        }
    }
}
