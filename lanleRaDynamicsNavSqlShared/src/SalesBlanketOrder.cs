/*
 * Exposes the sales-blanket-order entity by reusing SalesTransaction's tables, with the first
 * table limited to Sales Header rows whose Document Type is 4.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[EntityAttribute("sales-blanket-order", false, false)]
public class SalesBlanketOrder : SalesTransaction
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request) =>
        Task.FromResult(new EntityMetadata("sales-blanket-order", "Sales blanket orders", true, false));

    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        var tables = base.GetTables(company, service, credentials);
        // Replaces the source of the base's first table with this script, and an empty base list
        // would make this index throw.
        tables[0].Script = "SELECT * FROM [{Company}$Sales Header] WHERE [Document Type] = 4";
        return tables;
    }
}
