/*
 * Describes purchase comment lines for a SQL-backed connector: it returns entity metadata, maps
 * the entity to one per-company comment table under an alias, and lists the fields read from that
 * table. GetFields first reads the table's real column set, so a column present in only some
 * schemas is exposed only where it exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("purchase-transaction-comment", false, false)]
    public class PurchaseTransactionComment : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("purchase-transaction-comment", "Purchase transaction comments", true, false));
        }

        public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$Purch_ Comment Line")
                {
                    // Every field in GetFields names this alias as its table, so changing it here
                    // means changing each field too.
                    Alias = "PurchCommentLine"
                }
            };
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Fetches the columns that actually exist on the comment table for this request's
            // company, used below to decide whether the optional column is listed.
            var columns = GetColumnSet(request.Company, "Purch_ Comment Line", request.Service, request.Credentials);

            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("PurchCommentLine", "Document Type", "Document type", FieldType.Options, true)
                {
                    // Stored option values map by integer, so a row holding 3 is shown as Credit
                    // memo; values outside 0 to 5 have no label here.
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote"),
                        new FieldListItemMetadata(1, "Order"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Blanket order"),
                        new FieldListItemMetadata(5, "Return order")
                    }
                },
                new FieldMetadata("PurchCommentLine", "No_", "Number", FieldType.String, true),
                new FieldMetadata("PurchCommentLine", "Line No_", "Line number", FieldType.Integer),
                new FieldMetadata("PurchCommentLine", "Date", "Date", FieldType.Date, true),
                new FieldMetadata("PurchCommentLine", "Code", "Code", FieldType.String),
                new FieldMetadata("PurchCommentLine", "Comment", "Comment", FieldType.String, true)
            };

            //  Optional column
            if (columns.Contains("Document Line No_"))
                fields.Add(new FieldMetadata("PurchCommentLine", "Document Line No_", "Document line number", FieldType.Integer));

            // No asynchronous work is done, so the finished list is wrapped in a completed task.
            return Task.FromResult(fields);
        }
    }
}
