/*
 * Describes the sales cycle entity as one table aliased SalesCycle and four fields read from it.
 * Every field names SalesCycle as its table, so that first constructor argument must match the
 * alias set in GetTables. The metadata is built new on each call, and no state is shared between
 * calls.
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
    [Entity("sales-cycle", false, false)]
    public class SalesCycle : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("sales-cycle", "Sales cycles", true, false));
        }

        /// <summary>
        /// The service and credential arguments are not used, so every call returns the same table,
        /// Sales Cycle prefixed by the company placeholder.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$Sales Cycle")
                {
                    Alias = "SalesCycle"
                }
            };
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            return Task.FromResult(new List<FieldMetadata>
            {
                new FieldMetadata("SalesCycle", "Code", "Code", FieldType.Text, true),
                new FieldMetadata("SalesCycle", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("SalesCycle", "Probability Calculation", "Probability calculation", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Multiply"),
                        new FieldListItemMetadata(1, "Add"),
                        new FieldListItemMetadata(2, "Chances of success percentage"),
                        new FieldListItemMetadata(3, "Completed percentage")
                    }
                },
                new FieldMetadata("SalesCycle", "Blocked", "Blocked", FieldType.Boolean, false)
            });
        }
    }
}
