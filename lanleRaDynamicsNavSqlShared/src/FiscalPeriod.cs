/*
 * Describes accounting periods as a connector entity: GetTables names one company-prefixed table
 * under an alias, and GetFields lists three columns read through that alias.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Exposes accounting periods as the "fiscal-period" entity.
/// </summary>
[Entity("fiscal-period")]
public class FiscalPeriod : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("fiscal-period", $"Fiscal periods", true, false));
    }

    /// <summary>
    /// A single table with no joins; field definitions use the AccountingPeriod alias.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Doubled braces in the interpolated string yield a literal {Company} placeholder, so the
        // name stays "{Company}$Accounting Period" and no company value is filled in here.
        return new List<TableMetadata> {
            new TableMetadata($"{{Company}}$Accounting Period")
            {
                // Each FieldMetadata in GetFields names this alias as its first argument, so
                // renaming it means changing all three.
                Alias = "AccountingPeriod"
            }
        };
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata> {
            new FieldMetadata("AccountingPeriod", "Name", "Name", FieldType.String, true),
            new FieldMetadata("AccountingPeriod", "Starting Date", "Starting date", FieldType.Date, true),
            new FieldMetadata("AccountingPeriod", "New Fiscal Year", "New fiscal year", FieldType.Boolean, true)
        });
    }
}
