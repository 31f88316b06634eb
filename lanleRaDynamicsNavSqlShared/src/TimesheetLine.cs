/*
 * Describes the timesheet-line entity: which tables to read and which fields to expose. GetTables
 * starts from the per-company Time Sheet Line table as Lines and left-joins Work Type as WorkType.
 * It also left-joins, as Details, a grouped query over Time Sheet Detail built by GetDetailScript.
 * The two Details fields use the column names that this script assigns, so the script, its join
 * keys and the field list must change together.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("timesheet-line")]
public class TimesheetLine : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("timesheet-line", "Timesheet lines", true));
    }

    public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // When the Time Sheet Line table is absent for the company, the entity returns no tables.
        if (!CompanyTableExists(company, "Time Sheet Line", service, credentials))
        {
            return new List<TableMetadata>();
        }

        // Work Type is joined from Lines on Code and Work Type Code. The script-based table is
        // joined on two key pairs, TimeSheetNumber with Time Sheet No_ and TimeSheetLineNumber
        // with Line No_, so each line picks up only the totals of its own detail rows. A line with
        // no detail rows finds no match in the left join and is still kept.
        return new List<TableMetadata>
        {
            new TableMetadata("{Company}$Time Sheet Line")
            {
                // Lines is the alias that both joins below and most fields in GetFields refer to.
                Alias = "Lines"
            },
            new TableMetadata("{Company}$Work Type", "Lines", JoinMethod.Left, "Code", "Work Type Code")
            {
                Alias = "WorkType"
            },
            new TableMetadata(GetDetailScript(), "Details", "Lines", JoinMethod.Left,
                "TimeSheetNumber", "Time Sheet No_", "TimeSheetLineNumber", "Line No_")
        };
    }

    private static string GetDetailScript()
    {
        return "select [Time Sheet No_] as TimeSheetNumber, [Time Sheet Line No_] as TimeSheetLineNumber, " +
               "sum([Quantity]) as Quantity, sum([Posted Quantity]) as PostedQuantity " +
               "from [{Company}$Time Sheet Detail] " +
               "group by [Time Sheet No_], [Time Sheet Line No_]";
    }

    /// <summary>
    /// Returns the same list for every request, with Type values starting at 1 and Status values at
    /// 0. The last two fields read from the Details alias, so they show totals summed by
    /// GetDetailScript rather than the quantity of a single detail row.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>
        {
            new FieldMetadata("Lines", "Time Sheet No_", "Timesheet number", FieldType.Text, isMandatory: true),
            new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Code),
            new FieldMetadata("Lines", "Time Sheet Starting Date", "Starting date", FieldType.Date, isMandatory: true),
            new FieldMetadata("Lines", "Type", "Type", FieldType.List, isMandatory: true)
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
            new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, isMandatory: true),
            new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text),
            new FieldMetadata("Lines", "Cause of Absence Code", "Cause of absence code", FieldType.Text),
            new FieldMetadata("Lines", "Description", "Description", FieldType.Text, isMandatory: true),
            new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text),
            new FieldMetadata("Lines", "Approver ID", "Approver ID", FieldType.Text),
            new FieldMetadata("Lines", "Service Order No_", "Service order number", FieldType.Text),
            new FieldMetadata("Lines", "Service Order Line No_", "Service order line number", FieldType.Code),
            new FieldMetadata("Lines", "Chargeable", "Chargeable", FieldType.Boolean),
            new FieldMetadata("Lines", "Assembly Order No_", "Assembly order number", FieldType.Text),
            new FieldMetadata("Lines", "Assembly Order Line No_", "Assembly order line number", FieldType.Code),
            new FieldMetadata("Lines", "Status", "Status", FieldType.List, isMandatory: true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Submitted"),
                    new FieldListItemMetadata(2, "Rejected"),
                    new FieldListItemMetadata(3, "Approved")
                }
            },
            new FieldMetadata("Lines", "Approved By", "Approved by", FieldType.Text),
            new FieldMetadata("Lines", "Approval Date", "Approval date", FieldType.Date),
            new FieldMetadata("Lines", "Posted", "Posted", FieldType.Boolean),
            new FieldMetadata("WorkType", "Description", "Work type description", FieldType.Text),
            new FieldMetadata("Details", "Quantity", "Total quantity", FieldType.Numeric, isMandatory: true),
            new FieldMetadata("Details", "PostedQuantity", "Total posted quantity", FieldType.Numeric)
        });
    }
}
