/*
 * Describes the dimension entity to the connector: fixed entity metadata, one source table whose
 * name carries a {Company} token instead of a real company, and a fixed list of seven string and
 * boolean fields. None of these methods query the database, so every request and company gets the
 * same results.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Represents Business Central dimensions.
/// </summary>
[Entity("dimension", false, false)]
public class Dimension : BaseEntity
{
    /// <inheritdoc />
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("dimension", "Dimensions", true, false));
    }

    /// <inheritdoc />
    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // The alias matches the table name passed as the first argument of each field in
        // GetFields. The company, service and credentials arguments are not used here.
        return [new TableMetadata("{Company}$Dimension") { Alias = "Dimension" }];
    }

    /// <inheritdoc />
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>
        {
            new("Dimension", "Code", "Code", FieldType.String, true),
            new("Dimension", "Name", "Name", FieldType.String, true),
            new("Dimension", "Description", "Description", FieldType.String, true),
            new("Dimension", "Code Caption", "Code Caption", FieldType.String, false),
            new("Dimension", "Blocked", "Blocked", FieldType.Boolean, false),
            new("Dimension", "Consolidation Code", "Consolidation Code", FieldType.String, false),
            new("Dimension", "Map-to IC Dimension Code", "Map-to IC Dimension Code", FieldType.String, false),
        });
    }
}
