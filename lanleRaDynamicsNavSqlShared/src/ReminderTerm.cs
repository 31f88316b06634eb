/*
 * Describes reminder terms as a standalone entity: one table with no joins, aliased ReminderTerms,
 * and a fixed list of six fields.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("reminder-term")]
public class ReminderTerm : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("reminder-term", "Reminder terms", incremental: true));
    }

    public override List<TableMetadata> GetTables(string company, Dictionary<string, string>? service, Dictionary<string, string>? credentials)
    {
        return
        [
            new TableMetadata("{Company}$Reminder Terms") { Alias = "ReminderTerms" },
        ];
    }

    /// <summary>
    /// The fields ignore the request, so every company gets the same six fields with no schema or
    /// version checks. The ReminderTerms alias here must match the one declared in GetTables.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>
        {
            new("ReminderTerms", "Code", "Code", FieldType.String, true),
            new("ReminderTerms", "Description", "Description", FieldType.String, true),
            new("ReminderTerms", "Post Interest", "Post interest", FieldType.Boolean),
            new("ReminderTerms", "Post Additional Fee", "Post additional fee", FieldType.Boolean),
            new("ReminderTerms", "Max_ No_ of Reminders", "Max number of reminders", FieldType.Number),
            new("ReminderTerms", "Minimum Amount (LCY)", "Minimum amount (LCY)", FieldType.Currency),
        });
    }
}
