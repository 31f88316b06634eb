/*
 * Describes the "vendor-comment" entity. GetTables uses a raw SQL script over the company's
 * Comment Line table, filtered on one fixed Table Name value, as the base "CommentLine" alias, and
 * left-joins the Vendor table to it on No_. GetFields lists fixed columns from both aliases and
 * reads nothing from the request, so its list never varies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using FieldMetadata = lanleRa.Microservice.Shared.Response.FieldMetadata;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    using static lanleRa.Microservice.Shared.Enums.FieldType;
    [EntityAttribute("vendor-comment")]
    public class VendorComment : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            EntityMetadata result = new EntityMetadata(
                id: "vendor-comment",
                label: "Vendor comments",
                startable: true,
                defaultEntity: false);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Puts the company name straight into a bracketed identifier, doubling any "]" so it
        /// cannot close the bracket early: "A]B" gives "[A]]B$Comment Line]". A null company
        /// interpolates as an empty string, giving "[$Comment Line]".
        /// </summary>
        private static string GetCommentLineScript(string company)
        {
            return $"SELECT * FROM [{company?.Replace("]", "]]")}$Comment Line] WHERE [Table Name] = 2";
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> result = new List<TableMetadata>();
            // Passes null for the table name and supplies the script instead. The "CommentLine"
            // alias is what the join below and every comment field refer to.
            TableMetadata commentLine = new TableMetadata(null) { Script = GetCommentLineScript(company), Alias = "CommentLine" };
            result.Add(commentLine);
            // Left join matching No_ to No_, so a comment line whose number has no matching vendor
            // row is still returned, with empty Vendor columns.
            TableMetadata vendor = new TableMetadata("{Company}$Vendor", "CommentLine", JoinMethod.Left, "No_", "No_")
                {
                    Alias = "Vendor"
                };
            result.Add(vendor);
            return result;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            List<FieldMetadata> result = new List<FieldMetadata>
                {
                    new FieldMetadata("CommentLine", "No_", "Number", String, true),
                    new FieldMetadata("CommentLine", "Line No_", "Line number", Integer, false),
                    new FieldMetadata("CommentLine", "Date", "Date", DateTime, true),
                    new FieldMetadata("CommentLine", "Code", "Code", String, false),
                    new FieldMetadata("CommentLine", "Comment", "Comment", String, true),
                    new FieldMetadata("Vendor", "Name", "Vendor name", String, true),
                    new FieldMetadata("Vendor", "Name 2", "Vendor name 2", String, false)
                };
            return Task.FromResult(result);
        }
    }
}
