/*
 * Describes the timesheet entity as one query rooted at the Time Sheet Detail table with six
 * left-joined lookup tables, and lists the columns exposed from each. GetTables first checks that
 * the detail table exists for the company and returns nothing if not; otherwise it adds the base
 * table and then each join, naming its parent by alias. GetFields groups columns by those same
 * aliases, so an alias changed in one method has to be changed in the other. List fields carry
 * fixed integer-to-label tables for stored option values.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("timesheet")]
public class Timesheet : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("timesheet", "Timesheets", true));
    }
    
    /// <summary>
    /// The company, service and credentials arguments are used only for the existence check; the
    /// table names below still carry the {Company} token.
    /// </summary>
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        // When the detail table is missing for this company the entity yields an empty table list
        // and none of the joins are built; the check looks only at Time Sheet Detail, not at any
        // of the joined tables.
        if (!CompanyTableExists(company, "Time Sheet Detail", service, credentials))
            return new System.Collections.Generic.List<TableMetadata>();

        var tables = new System.Collections.Generic.List<TableMetadata>();

        // The base table is added first and given the alias TimesheetDetails, which every join
        // below except WorkTypes names as its parent.
        string baseTable = "{Company}$Time Sheet Detail";
        var baseTableMetadata = new TableMetadata(baseTable);
        baseTableMetadata.Alias = "TimesheetDetails";
        tables.Add(baseTableMetadata);

        // Time Sheet Line is matched on two columns through JoinFields rather than a single column
        // pair: each key is a column of the joined table and each value a column of the parent, so
        // Line No_ in Time Sheet Line matches Time Sheet Line No_ in the detail row.
        var timesheetLineTableMetadata = new TableMetadata("{Company}$Time Sheet Line", "TimesheetDetails", JoinMethod.Left);
        timesheetLineTableMetadata.Alias = "TimesheetLines";
        // With a left join, a detail row that has no matching line is still returned, and its
        // TimesheetLines columns come back without values.
        timesheetLineTableMetadata.JoinFields = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Time Sheet No_", "Time Sheet No_" },
            { "Line No_", "Time Sheet Line No_" }
        };
        tables.Add(timesheetLineTableMetadata);

        // The two-element array is a single column pair in the same order as the JoinFields keys
        // and values: the header's No_ is matched to the detail row's Time Sheet No_.
        var timesheetHeaderTableMetadata = new TableMetadata("{Company}$Time Sheet Header", "TimesheetDetails", JoinMethod.Left, new[] { "No_", "Time Sheet No_" });
        timesheetHeaderTableMetadata.Alias = "TimesheetHeaders";
        tables.Add(timesheetHeaderTableMetadata);

        // Resources and Jobs join the same way, on their No_ against the detail row's Resource No_
        // and Job No_; those detail columns are also exposed as fields, so both the raw number and
        // the looked-up name are available.
        var resourceTableMetadata = new TableMetadata("{Company}$Resource", "TimesheetDetails", JoinMethod.Left, new[] { "No_", "Resource No_" });
        resourceTableMetadata.Alias = "Resources";
        tables.Add(resourceTableMetadata);

        var jobTableMetadata = new TableMetadata("{Company}$Job", "TimesheetDetails", JoinMethod.Left, new[] { "No_", "Job No_" });
        jobTableMetadata.Alias = "Jobs";
        tables.Add(jobTableMetadata);

        // Job Task is matched through JoinFields on both Job No_ and Job Task No_, each against
        // the detail column of the same name.
        var jobTaskTableMetadata = new TableMetadata("{Company}$Job Task", "TimesheetDetails", JoinMethod.Left);
        jobTaskTableMetadata.Alias = "JobTasks";
        jobTaskTableMetadata.JoinFields = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Job No_", "Job No_" },
            { "Job Task No_", "Job Task No_" }
        };
        tables.Add(jobTaskTableMetadata);

        // Work Type hangs off TimesheetLines rather than the base table, because Work Type Code is
        // a Time Sheet Line column (it is listed under TimesheetLines in GetFields); it therefore
        // rests on the line join above and is added after it.
        var workTypeTableMetadata = new TableMetadata("{Company}$Work Type", "TimesheetLines", JoinMethod.Left, new[] { "Code", "Work Type Code" });
        workTypeTableMetadata.Alias = "WorkTypes";
        tables.Add(workTypeTableMetadata);

        // The returned order is the base table first, then joins in the order added: lines,
        // headers, resources, jobs, job tasks and work types.
        return tables;
    }

    /// <summary>
    /// Returns a fixed list whose first argument picks the table alias each column comes from, the
    /// second the stored column name and the third the label; the same column name can appear under
    /// several aliases, such as Description under TimesheetLines, Jobs, JobTasks and WorkTypes, and
    /// the labels keep them apart.
    /// </summary>
    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Integer line-number fields use Count as their summary so they are counted rather than
        // summed. List fields map stored option integers to labels, for example a Type of 4 reads
        // as "Absence". The Jobs "Blocked" item 0 is a single space, standing for the blank
        // option.
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("TimesheetDetails", "Time Sheet No_", "Timesheet number", FieldType.Text, true),
            new FieldMetadata("TimesheetDetails", "Time Sheet Line No_", "Timesheet line number", FieldType.Integer, false)
            {
                SummaryMethod = nameof(SummaryMethod.Count)
            },
            new FieldMetadata("TimesheetDetails", "Date", "Date", FieldType.Date, true),
            new FieldMetadata("TimesheetDetails", "Type", "Type", FieldType.List, true)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "),
                    new FieldListItemMetadata(1, "Resource"),
                    new FieldListItemMetadata(2, "Job"),
                    new FieldListItemMetadata(3, "Service"),
                    new FieldListItemMetadata(4, "Absence"),
                    new FieldListItemMetadata(5, "Assembly Order")
                }
            },
            new FieldMetadata("TimesheetDetails", "Quantity", "Quantity", FieldType.Decimal, true),
            new FieldMetadata("TimesheetDetails", "Posted Quantity", "Posted quantity", FieldType.Decimal, false),
            new FieldMetadata("TimesheetDetails", "Posted", "Posted", FieldType.Boolean, false),
            new FieldMetadata("TimesheetDetails", "Resource No_", "Resource number", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Job No_", "Job number", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Job Task No_", "Job task number", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Cause of Absence Code", "Cause of absence code", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Service Order No_", "Service order number", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Service Order Line No_", "Service order line number", FieldType.Integer, false)
            {
                SummaryMethod = nameof(SummaryMethod.Count)
            },
            new FieldMetadata("TimesheetDetails", "Assembly Order No_", "Assembly order number", FieldType.Text, false),
            new FieldMetadata("TimesheetDetails", "Assembly Order Line No_", "Assembly order line number", FieldType.Integer, false)
            {
                SummaryMethod = nameof(SummaryMethod.Count)
            },
            new FieldMetadata("TimesheetLines", "Description", "Description", FieldType.Text, true),
            new FieldMetadata("TimesheetLines", "Work Type Code", "Work type code", FieldType.Text, false),
            new FieldMetadata("TimesheetLines", "Approver ID", "Approver ID", FieldType.Text, false),
            new FieldMetadata("TimesheetLines", "Approval Date", "Approval date", FieldType.Date, false),
            new FieldMetadata("TimesheetLines", "Approved By", "Approved by", FieldType.Text, false),
            new FieldMetadata("TimesheetLines", "Chargeable", "Chargeable", FieldType.Boolean, false),
            new FieldMetadata("TimesheetLines", "Status", "Status", FieldType.List, true)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Submitted"),
                    new FieldListItemMetadata(2, "Rejected"),
                    new FieldListItemMetadata(3, "Approved")
                }
            },
            new FieldMetadata("TimesheetHeaders", "Owner User ID", "Owner user ID", FieldType.Text, false),
            new FieldMetadata("TimesheetHeaders", "Approver User ID", "Approver user ID", FieldType.Text, false),
            new FieldMetadata("Resources", "Name", "Resource name", FieldType.Text, false),
            new FieldMetadata("Resources", "Name 2", "Resource name 2", FieldType.Text, false),
            new FieldMetadata("Resources", "Type", "Resource type", FieldType.List, false)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Person"),
                    new FieldListItemMetadata(1, "Machine")
                }
            },
            new FieldMetadata("Resources", "Vendor No_", "Resource vendor number", FieldType.Text, false),
            new FieldMetadata("Resources", "Blocked", "Resource blocked", FieldType.Boolean, false),
            new FieldMetadata("Jobs", "Description", "Job description", FieldType.Text, false),
            new FieldMetadata("Jobs", "Description 2", "Job description 2", FieldType.Text, false),
            new FieldMetadata("Jobs", "Bill-to Name", "Job bill to name", FieldType.Text, false),
            new FieldMetadata("Jobs", "Bill-to Customer No_", "Job bill to customer number", FieldType.Text, false),
            new FieldMetadata("Jobs", "Starting Date", "Job starting date", FieldType.Date, false),
            new FieldMetadata("Jobs", "Ending Date", "Job ending date", FieldType.Date, false),
            new FieldMetadata("Jobs", "Status", "Job status", FieldType.List, false)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Planning"),
                    new FieldListItemMetadata(1, "Quote"),
                    new FieldListItemMetadata(2, "Open"),
                    new FieldListItemMetadata(3, "Completed")
                }
            },
            new FieldMetadata("Jobs", "Blocked", "Job blocked", FieldType.List, false)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "),
                    new FieldListItemMetadata(1, "Posting"),
                    new FieldListItemMetadata(2, "All")
                }
            },
            new FieldMetadata("Jobs", "Complete", "Job complete", FieldType.Boolean, false),
            new FieldMetadata("JobTasks", "Job Task Type", "Job task type", FieldType.List, false)
            {
                ListItems = new System.Collections.Generic.List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Posting"),
                    new FieldListItemMetadata(1, "Heading"),
                    new FieldListItemMetadata(2, "Total"),
                    new FieldListItemMetadata(3, "Begin - total"),
                    new FieldListItemMetadata(4, "End - total")
                }
            },
            new FieldMetadata("JobTasks", "Description", "Job task description", FieldType.Text, false),
            new FieldMetadata("WorkTypes", "Description", "Work type description", FieldType.Text, false),
            new FieldMetadata("WorkTypes", "Unit of Measure Code", "Work type unit of measure code", FieldType.Text, false)
        });
    }
}
