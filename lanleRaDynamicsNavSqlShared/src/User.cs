/*
 * Describes the user entity over the User table, which is read without a company-table check and
 * whose name has no {Company} prefix. GetFields asks GetColumnSet which columns that table has. It
 * adds a field for each of four known columns only when that column is found, so the exposed
 * fields follow the columns actually present.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("user")]
public class User : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("user", "Users", true));
    }

    public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        return new List<TableMetadata>
        {
            new TableMetadata("User")
            {
                Alias = "NavUser"
            }
        };
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var service = request.Service;
        var credentials = request.Credentials;

        // Null is passed as the company, matching the unprefixed table name in GetTables. The
        // returned set decides every field added below.
        var columns = GetColumnSet(null, "User", service, credentials);

        var fields = new List<FieldMetadata>();

        if (columns.Contains("User Name"))
        {
            // User Name and Full Name are marked mandatory only when they exist, so a table
            // lacking them yields no mandatory field.
            fields.Add(new FieldMetadata("NavUser", "User Name", "User name", FieldType.Text, isMandatory: true));
        }

        if (columns.Contains("Full Name"))
        {
            fields.Add(new FieldMetadata("NavUser", "Full Name", "Full name", FieldType.Text, isMandatory: true));
        }

        if (columns.Contains("Expiry Date"))
        {
            fields.Add(new FieldMetadata("NavUser", "Expiry Date", "Expiry date", FieldType.Date));
        }

        if (columns.Contains("License Type"))
        {
            // License Type values 0 to 6 map to the labels below; for example, a stored 2 shows as
            // Device only user.
            fields.Add(new FieldMetadata("NavUser", "License Type", "License type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Full user"),
                    new FieldListItemMetadata(1, "Limited user"),
                    new FieldListItemMetadata(2, "Device only user"),
                    new FieldListItemMetadata(3, "Windows group"),
                    new FieldListItemMetadata(4, "External user"),
                    new FieldListItemMetadata(5, "External administrator"),
                    new FieldListItemMetadata(6, "External accountant")
                }
            });
        }

        // If none of the four columns is present, an empty list is returned.
        return Task.FromResult(fields);
    }
}
