/*
 * Describes sales cycle stages as the Sales Cycle Stage table joined to its parent Sales Cycle, so
 * that each stage row can carry its cycle's description, probability calculation and blocked flag.
 * GetTables gives the two aliases, and the field list in GetFields refers to both. Unlike
 * GetTables, GetFields uses the request's company, service and credentials to fetch the stage
 * table's column names. It adds the completed percent field only when that column is present.
 */
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("sales-cycle-stage", false, false)]
    public class SalesCycleStage : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("sales-cycle-stage", "Sales cycle stages", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> tables = new List<TableMetadata>();
            
            tables.Add(new TableMetadata("{Company}$Sales Cycle Stage")
            {
                Alias = "SalesCycleStage"
            });

            // Joined to the SalesCycleStage alias on Code and Sales Cycle Code as an inner join,
            // so a stage whose cycle code has no matching cycle row is left out.
            tables.Add(new TableMetadata("{Company}$Sales Cycle", "SalesCycleStage", JoinMethod.Inner, "Code", "Sales Cycle Code")
            {
                Alias = "SalesCycle"
            });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            string company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // The column names are fetched before the list is built so that the optional column
            // check below is a single set lookup by exact name.
            System.Collections.Generic.HashSet<string> availableColumns = BaseEntity.GetColumnSet(company, "Sales Cycle Stage", service, credentials);

            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata("SalesCycleStage", "Sales Cycle Code", "Sales cycle code", FieldType.Text, true),
                new FieldMetadata("SalesCycleStage", "Stage", "Stage", FieldType.Number, true),
                new FieldMetadata("SalesCycleStage", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("SalesCycleStage", "Allow Skip", "Allow skip", FieldType.Boolean, false),
                new FieldMetadata("SalesCycleStage", "Activity Code", "Activity code", FieldType.Text, false),
                new FieldMetadata("SalesCycleStage", "Quote Required", "Quote required", FieldType.Boolean, false),
                new FieldMetadata("SalesCycle", "Description", "Sales cycle description", FieldType.Text, false),
                new FieldMetadata("SalesCycle", "Probability Calculation", "Sales cycle probability calculation", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Multiply"),
                        new FieldListItemMetadata(1, "Add"),
                        new FieldListItemMetadata(2, "Chances of success percentage"),
                        new FieldListItemMetadata(3, "Completed percentage")
                    }
                },
                new FieldMetadata("SalesCycle", "Blocked", "Sales cycle blocked", FieldType.Boolean, false)
            };

            // A database without this column yields only the nine fields above. With the column,
            // the list has ten, so the field is never offered where the table lacks it.
            if (availableColumns.Contains("Completed _"))
            {
                fields.Add(new FieldMetadata("SalesCycleStage", "Completed _", "Completed percent", FieldType.Decimal, false));
            }

            return Task.FromResult(fields);
        }
    }
}
