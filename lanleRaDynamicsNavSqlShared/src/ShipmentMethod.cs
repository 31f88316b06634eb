/*
 * Describes the shipment-method entity to the connector: its metadata, the single company table it
 * reads and the two text columns it exposes. GetTables gives the table the alias ShipmentMethod,
 * and GetFields refers back to that alias, so the two strings must stay equal.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("shipment-method")]
public class ShipmentMethod : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("shipment-method", "Shipment methods", true));
    }
    
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        return new System.Collections.Generic.List<TableMetadata>
        {
            new TableMetadata("{Company}$Shipment Method")
            {
                // The table name keeps the literal {Company} token, and GetTables does not use its
                // company argument.
                Alias = "ShipmentMethod"
            }
        };
    }

    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("ShipmentMethod", "Code", "Code", FieldType.Text, true),
            new FieldMetadata("ShipmentMethod", "Description", "Description", FieldType.Text, true)
        });
    }
}
