/*
 * Exposes purchase invoices as an entity; it inherits the purchase transaction tables and narrows
 * the first table's query to purchase header rows with document type 2.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("purchase-invoice", false, false)]
public class PurchaseInvoiceOpen : PurchaseTransaction
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("purchase-invoice", "Purchase invoices", true, false));
    }

    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        var tables = base.GetTables(company, service, credentials);
        // Indexing [0] throws if the base list is empty; the escaped braces emit {Company} as
        // literal text in the query.
        tables[0].Script = $"SELECT * FROM [{{Company}}$Purchase Header] WHERE [Document Type] = 2";

        return tables;
    }
}
