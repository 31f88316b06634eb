/*
 * Exposes purchase credit memos as an entity, reusing the inherited purchase transaction tables
 * but reading only purchase header rows with document type 3.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("purchase-credit-memo", false, false)]
public class PurchaseCreditMemoOpen : PurchaseTransaction
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("purchase-credit-memo", "Purchase credit memos", true, false));
    }

    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        var tables = base.GetTables(company, service, credentials);
        // Doubled braces leave a literal {Company} token in the SQL rather than the company
        // argument; other tables keep their inherited scripts.
        tables[0].Script = $"SELECT * FROM [{{Company}}$Purchase Header] WHERE [Document Type] = 3";

        return tables;
    }
}
