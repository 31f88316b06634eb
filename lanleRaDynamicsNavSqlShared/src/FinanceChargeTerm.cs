/*
 * Describes the finance charge terms entity as one table with no joins, exposing only its Code and
 * Description columns. Neither method reads the request or the connection settings, so the
 * metadata is the same for every company.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("finance-charge-term")]
public class FinanceChargeTerm : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("finance-charge-term", $"Finance charge terms", true, false));
    }

    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // The doubled braces leave a literal {Company} placeholder in the table name; the company
        // parameter itself is not used.
        return new List<TableMetadata> {
            new TableMetadata($"{{Company}}$Finance Charge Terms")
            {
                // Both fields in GetFields refer to this alias, so the two must change together.
                Alias = "FinanceChargeTerms"
            }
        };
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata> {
            new FieldMetadata("FinanceChargeTerms", "Code", "Code", FieldType.String, true),
            new FieldMetadata("FinanceChargeTerms", "Description", "Description", FieldType.String, true)
        });
    }
}
