/*
 * Describes customer comments stored in a company's Comment Line table. GetTables supplies a SQL
 * script over those comment lines and joins the company's Customer table on No_. GetFields lists
 * the comment columns plus the customer's name columns.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("customer-comment", false, false)]
public class CustomerComment : BaseEntity
{
 public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
 {
 return Task.FromResult(new EntityMetadata("customer-comment", "Customer comments", true, false));
 }

 private static string GetCommentLineScript(string company)
 {
 // Each closing bracket in the company name is doubled so the name stays inside the bracketed
 // identifier: "A]B" gives [A]]B$Comment Line]. A null company interpolates as empty, giving
 // [$Comment Line].
 return $@"SELECT * FROM [{company?.Replace("]", "]]")}$Comment Line] WHERE [Table Name] = 1";
 }

 public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
 {
 // With a left join on No_, comment lines that have no matching customer are still returned.
 var tables = new List<TableMetadata>
 {
 new TableMetadata(null) { Script = GetCommentLineScript(company), Alias = "CommentLine" },
 new TableMetadata("{Company}$Customer", "CommentLine", JoinMethod.Left, "No_", "No_")
 {
 Alias = "Customer"
 }
 };

 return tables;
 }

 public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
 {
 // The first argument of each field must match an alias set in GetTables.
 var fields = new List<FieldMetadata>
 {
 new FieldMetadata("CommentLine", "No_", "Number", FieldType.String, true),
 new FieldMetadata("CommentLine", "Line No_", "Line number", FieldType.Int, false),
 new FieldMetadata("CommentLine", "Date", "Date", FieldType.Date, true),
 new FieldMetadata("CommentLine", "Comment", "Comment", FieldType.String, true),
 new FieldMetadata("Customer", "Name", "Customer name", FieldType.String, true),
 new FieldMetadata("Customer", "Name 2", "Customer name 2", FieldType.String, false)
 };

 return Task.FromResult(fields);
 }
}
