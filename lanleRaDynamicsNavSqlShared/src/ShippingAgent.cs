/*
 * Describes the shipping-agent entity: its metadata, the one company table behind it and four
 * columns read from that table. The alias ShippingAgent set in GetTables is the first argument of
 * every FieldMetadata in GetFields, which ties each column to that table.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("shipping-agent")]
public class ShippingAgent : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("shipping-agent", "Shipping agents", true));
    }
    
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        return new System.Collections.Generic.List<TableMetadata>
        {
            new TableMetadata("{Company}$Shipping Agent")
            {
                Alias = "ShippingAgent"
            }
        };
    }

    /// <summary>
    /// Column names follow the stored ones, such as Account No_ with its trailing underscore, while
    /// the third argument gives the readable label; Internet Address is the only field here built
    /// without the final boolean argument.
    /// </summary>
    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("ShippingAgent", "Code", "Code", FieldType.Text, true),
            new FieldMetadata("ShippingAgent", "Name", "Name", FieldType.Text, true),
            new FieldMetadata("ShippingAgent", "Internet Address", "Internet address", FieldType.Text),
            new FieldMetadata("ShippingAgent", "Account No_", "Account number", FieldType.Text, true)
        });
    }
}
