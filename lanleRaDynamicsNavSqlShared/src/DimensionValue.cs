/*
 * Describes the dimension value entity over the company's Dimension Value table. The field list is
 * mostly fixed, but GetFields first reads the table's actual columns. It offers the Dimension
 * Value ID field only when that column is present.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Represents Business Central dimension values.
/// </summary>
[Entity("dimension-value", false, false)]
public class DimensionValue : BaseEntity
{
    /// <inheritdoc />
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("dimension-value", "Dimension values", true, false));
    }

    /// <inheritdoc />
    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        return [new TableMetadata("{Company}$Dimension Value") { Alias = "DimensionValue" }];
    }

    /// <inheritdoc />
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // This lookup uses the request's company, service and credentials, unlike GetTables, which
        // gives the table by name with a {Company} token.
        var existing = GetColumnSet(company, "Dimension Value", service, credentials);
        // The value type is an enum whose stored numbers 0 to 4 map to the labels below, so a
        // stored 2 is shown as Total.
        var list = new List<FieldMetadata>
        {
            new("DimensionValue", "Dimension Code", "Dimension code", FieldType.String, true),
            new("DimensionValue", "Code", "Code", FieldType.String, true),
            new("DimensionValue", "Name", "Name", FieldType.String, true),
            new("DimensionValue", "Dimension Value Type", "Dimension value type", FieldType.Enum, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Standard"),
                    new FieldListItemMetadata(1, "Heading"),
                    new FieldListItemMetadata(2, "Total"),
                    new FieldListItemMetadata(3, "Begin total"),
                    new FieldListItemMetadata(4, "End total"),
                ],
            },
            new("DimensionValue", "Blocked", "Blocked", FieldType.Boolean, false),
        };
        // Adding the ID field only when GetColumnSet reports the column keeps the field list in
        // line with the table that is actually read.
        if (existing.Contains("Dimension Value ID"))
        {
            list.Add(new FieldMetadata("DimensionValue", "Dimension Value ID", "Dimension value ID", FieldType.Integer, false));
        }
        return Task.FromResult(list);
    }
}
