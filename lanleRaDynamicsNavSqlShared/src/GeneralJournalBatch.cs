/*
 * Exposes general journal batches as an entity whose rows come from a grouped SQL summary rather
 * than from a plain table. GetTables wraps the text from GetGeneralJournalBatchScript as the only
 * table source, and GetFields describes the columns that query returns under the same alias. The
 * company name is bracket-escaped and written into each table name, so the query is fixed for that
 * company when GetTables is called. Every field name must match a column name or alias in the
 * SELECT list, including the computed "Line Count" and the summed amount columns.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The key "general-journal-batch" is repeated in GetEntityMetadata, so the two strings must be
    /// changed together.
    /// </summary>
    [EntityAttribute("general-journal-batch", false, false)]
    public class GeneralJournalBatch : BaseEntity
    {
        /// <summary>
        /// Returns an already completed task, and the request is not read, so the metadata is the
        /// same for every company and caller.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("general-journal-batch", "General journal batches", true, false));
        }

        /// <summary>
        /// One row per batch that belongs to a template of type 0. Batches with no lines are kept
        /// and show a line count of 0.
        /// </summary>
        private static string GetGeneralJournalBatchScript(string company)
        {
            // Doubles any closing bracket so the company name cannot end the [ ] identifier early.
            company = company?.Replace("]", "]]");
            // The left join gives a batch with no lines a single row of null line values. COUNT on
            // "Line No_" then returns 0, and ISNULL turns the null sums into 0.
            return $@"SELECT
            gjb.[Name], gjb.[Description], gjb.[Bal_ Account Type], gjb.[Bal_ Account No_],
            gjb.[Copy VAT Setup to Jnl_ Lines], gjb.[Allow VAT Difference], gjb.[Journal Template Name],
            COUNT(gjl.[Line No_]) AS [Line Count],
            ISNULL(SUM(gjl.[Amount]), 0) AS [Amount],
            ISNULL(SUM(gjl.[Debit Amount]), 0) AS [Debit Amount],
            ISNULL(SUM(gjl.[Credit Amount]), 0) AS [Credit Amount],
            ISNULL(SUM(gjl.[Amount (LCY)]), 0) AS [Amount (LCY)],
            ISNULL(SUM(gjl.[Balance (LCY)]), 0) AS [Balance (LCY)],
            ISNULL(SUM(gjl.[VAT Amount]), 0) AS [VAT Amount]
        FROM [{company}$Gen_ Journal Batch] gjb
        LEFT OUTER JOIN [{company}$Gen_ Journal Line] gjl ON gjl.[Journal Batch Name] = gjb.[Name] AND gjl.[Journal Template Name] = gjb.[Journal Template Name]
        INNER JOIN [{company}$Gen_ Journal Template] gjt ON gjt.[Name] = gjb.[Journal Template Name] AND gjt.[Type] = 0
        GROUP BY gjb.[Name], gjb.[Description], gjb.[Bal_ Account Type], gjb.[Bal_ Account No_],
            gjb.[Copy VAT Setup to Jnl_ Lines], gjb.[Allow VAT Difference], gjb.[Journal Template Name]";
        }

        /// <summary>
        /// The query text is passed as the table source under the alias "GenJournalBatch", and
        /// every field below must use that alias.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // A single entry with no parent alias and no join columns, so the summary query is the
            // whole row source. The name argument is null because the rows come from Script.
            return new List<TableMetadata>
            {
                new TableMetadata(null) { Script = GetGeneralJournalBatchScript(company), Alias = "GenJournalBatch" }
            };
        }

        /// <summary>
        /// The request is not read here, so unlike a schema-checked field list this one is fixed
        /// and is not matched against the live database. The "Bal_ Account Type" list maps stored
        /// integers 0 to 6 to labels. For example, a stored 3 shows as "Bank account", and a stored
        /// value outside that range has no label in this list.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // "Line Count" is typed Integer to hold the COUNT result. The amount fields are
            // Currency. For a batch with no lines, the query's ISNULL gives 0 rather than null in
            // each amount field, so a batch with no lines shows a line count of 0 and six zero
            // amounts.
            return Task.FromResult(new List<FieldMetadata>
            {
                new FieldMetadata("GenJournalBatch", "Name", "Name", FieldType.Text, true),
                new FieldMetadata("GenJournalBatch", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("GenJournalBatch", "Bal_ Account Type", "Balance account type", FieldType.List, true)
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
                new FieldMetadata("GenJournalBatch", "Bal_ Account No_", "Balance account number", FieldType.Text, true),
                new FieldMetadata("GenJournalBatch", "Copy VAT Setup to Jnl_ Lines", "Copy VAT setup to journal lines", FieldType.Boolean, false),
                new FieldMetadata("GenJournalBatch", "Allow VAT Difference", "Allow VAT difference", FieldType.Boolean, false),
                new FieldMetadata("GenJournalBatch", "Journal Template Name", "Journal template name", FieldType.Text, false),
                new FieldMetadata("GenJournalBatch", "Line Count", "Line count", FieldType.Integer, false),
                new FieldMetadata("GenJournalBatch", "Amount", "Amount", FieldType.Currency, false),
                new FieldMetadata("GenJournalBatch", "Debit Amount", "Debit amount", FieldType.Currency, true),
                new FieldMetadata("GenJournalBatch", "Credit Amount", "Credit amount", FieldType.Currency, true),
                new FieldMetadata("GenJournalBatch", "Amount (LCY)", "Amount (LCY)", FieldType.Currency, false),
                new FieldMetadata("GenJournalBatch", "Balance (LCY)", "Balance (LCY)", FieldType.Currency, false),
                new FieldMetadata("GenJournalBatch", "VAT Amount", "VAT amount", FieldType.Currency, false),
            });
        }
    }
}
