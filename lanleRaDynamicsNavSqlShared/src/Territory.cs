/*
 * Describes the territory entity: its metadata, the one company table it reads and its Code and
 * Name columns, both Text. The Territory alias set on the table is repeated as the first argument
 * of each field in GetFields, which is how the fields are bound to it.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("territory")]
public class Territory : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("territory", "Territories", true));
    }
    
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        return new System.Collections.Generic.List<TableMetadata>
        {
            new TableMetadata("{Company}$Territory")
            {
                // Alias and table suffix are both Territory here, but the fields refer to the
                // alias, not to the table name.
                Alias = "Territory"
            }
        };
    }

    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("Territory", "Code", "Code", FieldType.Text, true),
            new FieldMetadata("Territory", "Name", "Name", FieldType.Text, true)
        });
    }
}
