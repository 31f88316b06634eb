/*
 * Describes sales transaction comments as an entity backed by the Sales Comment Line table. Entity
 * metadata is returned without any database check. The field list starts from five fixed columns
 * and adds Document Line No_ only when a column lookup for the requested company finds that
 * column.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("sales-transaction-comment")]
public class SalesTransactionComment : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // Unlike the attachment entity, nothing is queried here, so this entity is always offered.
        return Task.FromResult(new EntityMetadata("sales-transaction-comment", "Sales transaction comments", true));
    }
    
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        return new List<TableMetadata>
        {
            new("{Company}$Sales Comment Line")
            {
                Alias = "SalesCommentLine"
            }
        };
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        string company = request.Company;
        Dictionary<string, string> service = request.Service;
        Dictionary<string, string> credentials = request.Credentials;
        // Passes the bare table name and the company separately, not the {Company}$ form used in
        // GetTables.
        HashSet<string> columnSet = GetColumnSet(company, "Sales Comment Line", service, credentials);

        List<FieldMetadata> fields = new()
        {
            new FieldMetadata("SalesCommentLine", "Document Type", "Document Type", FieldType.List, true)
            {
                // Codes 0 to 5 map to labels, so a stored 1 shows as Order.
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Quote"),
                    new(1, "Order"),
                    new(2, "Invoice"),
                    new(3, "Credit memo"),
                    new(4, "Blanket order"),
                    new(5, "Return order")
                }
            },
            new("SalesCommentLine", "No_", "Number", FieldType.Text, true),
            new("SalesCommentLine", "Line No_", "Line number", FieldType.Number, false),
            new("SalesCommentLine", "Date", "Date", FieldType.DateTime, true),
            new("SalesCommentLine", "Comment", "Comment", FieldType.Text, true)
        };

        // Only tables that have this column get the field, so the list names no column the table
        // lacks.
        if (columnSet.Contains("Document Line No_"))
        {
            fields.Add(new FieldMetadata("SalesCommentLine", "Document Line No_", "Document line number", FieldType.Number, false));
        }

        return Task.FromResult(fields);
    }
}
