/*
 * Describes sales transaction attachments as a queryable entity. Metadata is offered only when the
 * database holds a user table whose name ends in "$Document Attachment". That one table is exposed
 * under the alias Attachment. A fixed field list maps its columns and turns the integer codes for
 * file type and document type into labels. The field list ignores the request, so it is the same
 * for every call.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("sales-transaction-attachment")]
public class SalesTransactionAttachment : BaseEntity
{
    /// <summary>
    /// The LIKE pattern starts with %, so a matching table is found whatever prefix comes before
    /// the suffix, and xtype 'U' limits the search to user tables. When nothing matches, the
    /// completed task holds null instead of entity metadata.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        using DbConnection con = DatabaseHelper.GetDbConnection(request.Service, request.Credentials);
        return
            Task.FromResult(DatabaseHelper.RecordExists(con, "SELECT TOP 1 name FROM sysobjects WHERE xtype = 'U' AND name LIKE '%$Document Attachment'")
                ? new EntityMetadata("sales-transaction-attachment", "Sales transaction attachments", true)
                : null!);
    }
    
    /// <summary>
    /// Ignores all its parameters and keeps the {Company} token in the table name as written, so
    /// every company gets the same list.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        return new List<TableMetadata>
        {
            new("{Company}$Document Attachment")
            {
                // Every field in GetFields passes this alias as its first argument, which ties
                // each column to this table.
                Alias = "Attachment"
            }
        };
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Table ID and Line No_ are numbers but get SummaryMethod None. The two List fields map
        // stored integers to labels, so a Document Type value of 3 shows as Credit Memo.
        return Task.FromResult(new List<FieldMetadata>
        {
            new("Attachment", "No_", "Document number", FieldType.Text, true),
            new("Attachment", "User ID", "User", FieldType.Text, true),
            new("Attachment", "Attached Date", "Attached date", FieldType.DateTime, true),
            new("Attachment", "File Name", "File name", FieldType.Text, true),
            new("Attachment", "Table ID", "Table ID", FieldType.Number, false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Attachment", "Line No_", "Line number", FieldType.Number, false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Attachment", "File Extension", "File extension", FieldType.Text, false),
            new("Attachment", "File Type", "File type", FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Other"),
                    new(1, "Image"),
                    new(2, "PDF"),
                    new(3, "Word"),
                    new(4, "Excel"),
                    new(5, "PowerPoint"),
                    new(6, "Email"),
                    new(7, "XML")
                }
            },
            new("Attachment", "Flow to Sales", "Document flow sales", FieldType.Boolean, false),
            new("Attachment", "Document Type", "Document type", FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Quote"),
                    new(1, "Order"),
                    new(2, "Invoice"),
                    new(3, "Credit Memo"),
                    new(4, "Blanket Order"),
                    new(5, "Return Order")
                }
            }
        });
    }
}
