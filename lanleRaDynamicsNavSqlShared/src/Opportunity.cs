/*
 * Describes the opportunity entity: its route name and label, the Opportunity table with
 * salesperson and campaign lookups joined to it, and the fields offered to callers. Three fields
 * are option types whose stored integers are given readable labels. Field aliases in GetFields
 * must match the aliases set in GetTables, and nothing is kept between calls.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("opportunity")]
    public class Opportunity : BaseEntity
    {
        /// <summary>
        /// The name matches the Entity attribute route, and the task is completed at once because
        /// nothing is looked up.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "opportunity",
                "Opportunities",
                true,
                false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // This is the root table, and its {Company} prefix is literal text because the doubled
            // braces escape the interpolation.
            tables.Add(new TableMetadata($"{{Company}}$Opportunity")
            {
                Alias = "Opportunity"
            });

            // Salesperson rows are matched by their Code column against the opportunity's
            // Salesperson Code, under the alias Salesperson that the salesperson fields below use.
            tables.Add(new TableMetadata($"{{Company}}$Salesperson_Purchaser", "Opportunity", JoinMethod.OuterApply,
                "Code", "Salesperson Code")
            { Alias = "Salesperson" });

            // Campaign rows are matched by their No_ column against the opportunity's Campaign
            // No_, and the campaign fields at the end read through this alias.
            tables.Add(new TableMetadata($"{{Company}}$Campaign", "Opportunity", JoinMethod.OuterApply,
                "No_", "Campaign No_")
            { Alias = "Campaign" });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var fields = new List<FieldMetadata>();

            // Only the number, description, status and priority pass true as the fifth argument;
            // every other field passes false.
            fields.Add(new FieldMetadata("Opportunity", "No_", "Number", FieldType.String, true));
            fields.Add(new FieldMetadata("Opportunity", "Description", "Description", FieldType.String, true));
            fields.Add(new FieldMetadata("Opportunity", "Contact No_", "Contact number", FieldType.String, false));
            fields.Add(new FieldMetadata("Opportunity", "Salesperson Code", "Salesperson code", FieldType.String, false));
            // Option fields carry a list that pairs each stored integer with a label, so a stored
            // 2 in this column shows as Posted invoice.
            fields.Add(new FieldMetadata("Opportunity", "Sales Document Type", "Sales document type", FieldType.Option, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Quote"),
                    new FieldListItemMetadata(1, "Order"),
                    new FieldListItemMetadata(2, "Posted invoice")
                }
            });
            fields.Add(new FieldMetadata("Opportunity", "Sales Document No_", "Sales document number", FieldType.String, false));
            fields.Add(new FieldMetadata("Opportunity", "Campaign No_", "Campaign number", FieldType.String, false));
            fields.Add(new FieldMetadata("Opportunity", "Sales Cycle Code", "Sales cycle code", FieldType.String, false));
            // Status values run from 0 to 3, so a row holding 3 is labelled Lost, and a value
            // outside 0 to 3 has no label in this list.
            fields.Add(new FieldMetadata("Opportunity", "Status", "Status", FieldType.Option, true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Not started"),
                    new FieldListItemMetadata(1, "In progress"),
                    new FieldListItemMetadata(2, "Won"),
                    new FieldListItemMetadata(3, "Lost")
                }
            });
            fields.Add(new FieldMetadata("Opportunity", "Closed", "Closed", FieldType.Boolean, false));
            fields.Add(new FieldMetadata("Opportunity", "Creation Date", "Creation date", FieldType.DateTime, false));
            fields.Add(new FieldMetadata("Opportunity", "Date Closed", "Date closed", FieldType.DateTime, false));
            fields.Add(new FieldMetadata("Opportunity", "Segment No_", "Segment number", FieldType.String, false));
            // Priority uses 0 to 2, so Normal is 1.
            fields.Add(new FieldMetadata("Opportunity", "Priority", "Priority", FieldType.Option, true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Low"),
                    new FieldListItemMetadata(1, "Normal"),
                    new FieldListItemMetadata(2, "High")
                }
            });
            // From here on, the fields read the joined aliases rather than the Opportunity table
            // itself.
            fields.Add(new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false));
            fields.Add(new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.String, false));
            fields.Add(new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.String, false));
            fields.Add(new FieldMetadata("Campaign", "Description", "Campaign description", FieldType.String, false));
            fields.Add(new FieldMetadata("Campaign", "Starting Date", "Campaign starting date", FieldType.DateTime, false));
            fields.Add(new FieldMetadata("Campaign", "Ending Date", "Campaign ending date", FieldType.DateTime, false));

            return Task.FromResult(fields);
        }
    }
}
