/*
 * Describes the tax-group entity: its metadata, the single company table it maps to and its Code
 * and Description columns. GetTables and GetFields share the alias TaxGroup, so renaming one
 * without the other detaches the fields from the table.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("tax-group")]
public class TaxGroup : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("tax-group", "Tax groups", true));
    }
    
    /// <summary>
    /// Builds a fixed list and ignores its company, service and credentials arguments, leaving the
    /// {Company} token in the table name as is.
    /// </summary>
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        return new System.Collections.Generic.List<TableMetadata>
        {
            new TableMetadata("{Company}$Tax Group")
            {
                Alias = "TaxGroup"
            }
        };
    }

    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("TaxGroup", "Code", "Code", FieldType.Text, true),
            new FieldMetadata("TaxGroup", "Description", "Description", FieldType.Text, true)
        });
    }
}
