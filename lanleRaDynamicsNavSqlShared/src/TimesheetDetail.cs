/*
 * Describes a timesheet-detail entity as metadata: an entity record, the tables to read and the
 * fields to expose. GetTables returns the per-company Time Sheet Detail table under the alias
 * Details and left-joins the Resource table as Resources. GetFields names its columns by those
 * same aliases, so the aliases in both methods have to stay in step. Two list fields carry fixed
 * integer-to-label mappings for line type and status, and resource name and type come from the
 * joined table.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("timesheet-detail")]
public class TimesheetDetail : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("timesheet-detail", "Timesheet details", true));
    }

    public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // When CompanyTableExists reports that Time Sheet Detail is absent for the given company,
        // the entity offers no tables and an empty list is returned.
        if (!CompanyTableExists(company, "Time Sheet Detail", service, credentials))
        {
            return new List<TableMetadata>();
        }

        // Both table names keep the {Company} token before the $ separator rather than using the
        // company argument. The Resource table is joined to the Details alias through a left join
        // on No_ and Resource No_, which in SQL terms keeps detail rows that have no matching
        // resource.
        return new List<TableMetadata>
        {
            new TableMetadata("{Company}$Time Sheet Detail")
            {
                // Details is the alias that every Details field in GetFields refers to, so
                // renaming it here requires the same change there.
                Alias = "Details"
            },
            new TableMetadata("{Company}$Resource", "Details", JoinMethod.Left, "No_", "Resource No_")
            {
                Alias = "Resources"
            }
        };
    }

    /// <summary>
    /// Returns the same fixed list whatever the request holds. Each entry gives the table alias,
    /// the column, a label and a type, and some entries are marked mandatory. Type values run from
    /// 1 to 5, while Status and resource Type values start at 0. Each stored integer maps to the
    /// label beside it, so a Status of 2 shows as Rejected and a resource Type of 1 shows as
    /// Machine.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>
        {
            new FieldMetadata("Details", "Time Sheet No_", "Time sheet number", FieldType.Text, isMandatory: true),
            new FieldMetadata("Details", "Time Sheet Line No_", "Time sheet line number", FieldType.Text),
            new FieldMetadata("Details", "Date", "Date", FieldType.Date, isMandatory: true),
            new FieldMetadata("Details", "Type", "Type", FieldType.List, isMandatory: true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Resource"),
                    new FieldListItemMetadata(2, "Job"),
                    new FieldListItemMetadata(3, "Service"),
                    new FieldListItemMetadata(4, "Absence"),
                    new FieldListItemMetadata(5, "Assembly order")
                }
            },
            new FieldMetadata("Details", "Resource No_", "Resource number", FieldType.Text),
            new FieldMetadata("Details", "Job No_", "Job number", FieldType.Text, isMandatory: true),
            new FieldMetadata("Details", "Job Task No_", "Job task number", FieldType.Code),
            new FieldMetadata("Details", "Cause of Absence Code", "Cause of absence code", FieldType.Text),
            new FieldMetadata("Details", "Service Order No_", "Service order number", FieldType.Text),
            new FieldMetadata("Details", "Service Order Line No_", "Service order line number", FieldType.Code),
            new FieldMetadata("Details", "Quantity", "Quantity", FieldType.Numeric, isMandatory: true),
            new FieldMetadata("Details", "Posted Quantity", "Posted quantity", FieldType.Numeric),
            new FieldMetadata("Details", "Assembly Order No_", "Assembly order number", FieldType.Text),
            new FieldMetadata("Details", "Assembly Order Line No_", "Assembly order line number", FieldType.Text),
            new FieldMetadata("Details", "Status", "Status", FieldType.List, isMandatory: true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Submitted"),
                    new FieldListItemMetadata(2, "Rejected"),
                    new FieldListItemMetadata(3, "Approved")
                }
            },
            new FieldMetadata("Details", "Posted", "Posted", FieldType.Boolean),
            new FieldMetadata("Resources", "Name", "Resource name", FieldType.Text, isMandatory: true),
            new FieldMetadata("Resources", "Type", "Resource type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Person"),
                    new FieldListItemMetadata(1, "Machine")
                }
            }
        });
    }
}
