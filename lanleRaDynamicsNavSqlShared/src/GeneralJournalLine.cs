/*
 * Describes general journal lines to a connector as metadata: an entity descriptor, a join layout
 * of tables, and a list of selectable fields with labels, types and value lists. The aliases set
 * in GetTables are the names that field definitions and SQL scripts in GetFields refer to, so the
 * two methods must stay in step. GetFields reads the live column set of the journal line table
 * once. It uses that set both to add columns that only some databases have and to drive the
 * dimension fields. Dimension tables and fields come from base class helpers, called after the
 * fixed entries are built.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Registers the entity under the id general-journal-line, the same id GetEntityMetadata
    /// returns.
    /// </summary>
    [Entity("general-journal-line", false, false)]
    public class GeneralJournalLine : BaseEntity
    {
        /// <summary>
        /// Builds the SQL text of a derived table holding the Name of each journal template row
        /// whose Type is 0. The company name is spliced into a bracket-quoted identifier, so each
        /// ']' is doubled to keep it inside the brackets; company "A]B" gives [A]]B$Gen_ Journal
        /// Template]. A null company makes the ?. call yield null, which string concatenation
        /// treats as empty, giving [$Gen_ Journal Template].
        /// </summary>
        static string GetGenJournalTemplateScript(string company)
        {
            return @"SELECT gjt.[Name]
            FROM [" + company?.Replace("]", "]]") + @"$Gen_ Journal Template] gjt
            WHERE gjt.[Type] = 0";
        }

        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("general-journal-line", "General journal lines", true, false));
        }

        /// <summary>
        /// Order matters: the base table comes first, then tables joined to it, then the template
        /// subquery joined to the batch, then whatever AddDimensionTables appends. The {Company}
        /// token in table names is left as is here.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // Its alias GenJournalLine is used by every journal-line field and by the Related
            // record ID script, so renaming it means changing those too.
            tables.Add(new TableMetadata("{Company}$Gen_ Journal Line")
            {
                Alias = "GenJournalLine"
            });

            // Left join matching the currency table's Code to the line's Currency Code, so lines
            // with no or an unknown currency are kept with null currency columns.
            tables.Add(new TableMetadata(
                    "{Company}$Currency",
                    "GenJournalLine",
                    JoinMethod.LeftJoin,
                    "Code", "Currency Code")
            {
                Alias = "Currency"
            });

            // Batches match on two pairs at once, Name to Journal Batch Name and Journal Template
            // Name to itself, so a batch name reused under another template does not match the
            // line.
            tables.Add(new TableMetadata(
                    "{Company}$Gen_ Journal Batch",
                    "GenJournalLine",
                    JoinMethod.LeftJoin)
            {
                Alias = "GenJournalBatch",
                JoinFields = new Dictionary<string, string>
                {
                    { "Name", "Journal Batch Name" },
                    { "Journal Template Name", "Journal Template Name" }
                }
            });

            // The template is the script text from GetGenJournalTemplateScript rather than a plain
            // table, joined to the GenJournalBatch alias on Name against Journal Template Name.
            // Unlike the left joins above, this is an inner join, so under the usual join meaning
            // a line whose batch has no Type 0 template row drops out.
            tables.Add(new TableMetadata(
                  GetGenJournalTemplateScript(company),
                  "GenJournalTemplate",
                  "GenJournalBatch",
                  JoinMethod.InnerJoin,
                  "Name", "Journal Template Name")
            {
                Alias = "GenJournalTemplate"
            });

            // Runs last and receives the base alias plus the raw table name "Gen_ Journal Line".
            AddDimensionTables(tables, "GenJournalLine", company, service, credentials, "Gen_ Journal Line");

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // Fetched once and reused for the optional fields and the dimension helper below.
            var columns = GetColumnSet(company, "Gen_ Journal Line", service, credentials);

            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("GenJournalLine", "Journal Template Name", "Journal Template Name", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Line No_", "Line number", FieldType.Number, false),
                new FieldMetadata("GenJournalLine", "Account Type", "Account type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "G/L account"),
                        new FieldListItemMetadata(1, "Customer"),
                        new FieldListItemMetadata(2, "Vendor"),
                        new FieldListItemMetadata(3, "Bank account"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "IC partner"),
                        new FieldListItemMetadata(6, "Employee")
                    }
                },
                new FieldMetadata("GenJournalLine", "Account No_", "Account number", FieldType.GetFromPredefinedList, true),
                new FieldMetadata("GenJournalLine", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("GenJournalLine", "Document Type", "Document type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, " "),
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit Memo"),
                        new FieldListItemMetadata(4, "Finance Charge Memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("GenJournalLine", "Document No_", "Document number", FieldType.GetFromPredefinedList, true),
                new FieldMetadata("GenJournalLine", "Description", "Description", FieldType.GetFromPredefinedList, true),
                new FieldMetadata("GenJournalLine", "Bal_ Account No_", "Balance account number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Currency Code", "Currency code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Amount", "Amount", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Debit Amount", "Debit amount", FieldType.Decimal, true),
                new FieldMetadata("GenJournalLine", "Credit Amount", "Credit amount", FieldType.Decimal, true),
                new FieldMetadata("GenJournalLine", "Amount (LCY)", "Amount (LCY)", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Balance (LCY)", "Balance (LCY)", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Currency Factor", "Currency factor", FieldType.Float, false),
                new FieldMetadata("GenJournalLine", "Sales_Purch_ (LCY)", "Sales/purchase (LCY)", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Profit (LCY)", "Profit (LCY)", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Inv_ Discount (LCY)", "Invoice discount (LCY)", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "Bill-to_Pay-to No_", "Bill-to/pay-to number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Posting Group", "Posting group", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Salespers__Purch_ Code", "Salesperson/purchaser code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Source Code", "Source code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "System-Created Entry", "System-created entry", FieldType.Boolean, false),
                new FieldMetadata("GenJournalLine", "On Hold", "On hold", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Applies-to Doc_ Type", "Applies-to document type", FieldType.Number, false),
                new FieldMetadata("GenJournalLine", "Applies-to Doc_ No_", "Applies-to document number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Due Date", "Due date", FieldType.Date, false),
                new FieldMetadata("GenJournalLine", "Job No_", "Job number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Quantity", "Quantity", FieldType.Float, false),
                new FieldMetadata("GenJournalLine", "VAT Amount", "VAT amount", FieldType.Decimal, false),
                new FieldMetadata("GenJournalLine", "VAT Posting", "VAT posting", FieldType.Number, false),
                new FieldMetadata("GenJournalLine", "Payment Terms Code", "Payment terms code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalLine", "Journal Batch Name", "Journal batch name", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("GenJournalBatch", "Description", "Batch description", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("", "Related record ID", FieldType.GetFromPredefinedList, false)
                {
                    Script = "'81, ' + [GenJournalLine].[Journal Template Name] + ', ' + [GenJournalLine].[Journal Batch Name] + ', ' + CAST([GenJournalLine].[Line No_] as VARCHAR)",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                }
            };

            // The percent and dimension-set columns exist only in some databases. Each is added
            // only when its column is in the set, so no field names a column the table lacks.
            if (columns.Contains("Payment Discount _"))
            {
                fields.Add(new FieldMetadata("GenJournalLine", "Payment Discount _", "Payment discount percent", FieldType.Percent, false));
            }

            if (columns.Contains("VAT _"))
            {
                fields.Add(new FieldMetadata("GenJournalLine", "VAT _", "VAT percent", FieldType.Percent, false));
            }

            if (columns.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("GenJournalLine", "Dimension Set ID", "Dimension set ID", FieldType.Number, false));
            }

            // Called after all fixed and optional fields are listed, with the same column set.
            AddDimensionFields(fields, company, service, credentials, columns);

            // Built synchronously; the returned Task is already complete.
            return Task.FromResult(fields);
        }
    }
}
