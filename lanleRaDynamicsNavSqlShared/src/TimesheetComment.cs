/*
 * Describes the timesheet-comment entity: its metadata, the Time Sheet Comment Line table it reads
 * and six columns from that table. GetTables returns no tables when the comment table does not
 * exist for the company, and otherwise a single table aliased TimeSheetCommentLine, the alias
 * every field in GetFields refers to.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("timesheet-comment")]
public class TimesheetComment : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("timesheet-comment", "Timesheet comments", true));
    }
    
    public override System.Collections.Generic.List<TableMetadata> GetTables(string company, System.Collections.Generic.Dictionary<string, string> service, System.Collections.Generic.Dictionary<string, string> credentials)
    {
        // Only this check uses the company, service and credentials arguments; the returned table
        // name still carries the {Company} token.
        if (!CompanyTableExists(company, "Time Sheet Comment Line", service, credentials))
            return new System.Collections.Generic.List<TableMetadata>();

        return new System.Collections.Generic.List<TableMetadata>
        {
            new TableMetadata("{Company}$Time Sheet Comment Line")
            {
                Alias = "TimeSheetCommentLine"
            }
        };
    }

    /// <summary>
    /// Unlike the timesheet entity, the integer line-number fields here set no Count summary
    /// method, and No_, Comment and Date are the fields built with true as the last argument.
    /// </summary>
    public override Task<System.Collections.Generic.List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new System.Collections.Generic.List<FieldMetadata>
        {
            new FieldMetadata("TimeSheetCommentLine", "No_", "Number", FieldType.Text, true),
            new FieldMetadata("TimeSheetCommentLine", "Line No_", "Line number", FieldType.Integer, false),
            new FieldMetadata("TimeSheetCommentLine", "Time Sheet Line No_", "Time sheet line number", FieldType.Integer, false),
            new FieldMetadata("TimeSheetCommentLine", "Comment", "Comment", FieldType.Text, true),
            new FieldMetadata("TimeSheetCommentLine", "Code", "Code", FieldType.Text, false),
            new FieldMetadata("TimeSheetCommentLine", "Date", "Date", FieldType.Date, true)
        });
    }
}
