/*
 * Exposes general journal lines as one row per document rather than per line, through a
 * hand-written SQL script instead of a join plan. GetTables wraps the script from
 * GetGeneralJournalScript in a single entry aliased GeneralJournal. GetFields declares each output
 * column of that script under the same alias, so a column renamed in the SELECT must be renamed in
 * GetFields too.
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
    [EntityAttribute("general-journal", false, false)]
    public class GeneralJournal : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("general-journal", "General journals", true, false));
        }

        /// <summary>
        /// Groups journal lines by posting date, document type, document number and currency, plus
        /// the currency description and the batch name and description, and sums the amounts per
        /// group. Example: two lines in one batch sharing date, type, number and currency, with
        /// amounts 100 and -100, give one row with Line Count 2 and Amount 0.
        /// </summary>
        private static string GetGeneralJournalScript(string company)
        {
            // Doubles any closing bracket so the company name cannot end the bracketed identifier
            // early. A null company stays null and interpolates as empty, giving names such as
            // [$Currency].
            company = company?.Replace("]", "]]");
            // The inner join to the template compares against batch columns, so lines with no
            // matching batch drop out despite the left join to the batch, and only templates whose
            // Type is 0 are kept. Every non-aggregated SELECT column also appears in GROUP BY, as
            // SQL requires.
            return $@"SELECT
            gjl.[Posting Date], gjl.[Document Type], gjl.[Document No_], gjl.[Currency Code],
            COUNT(*) AS [Line Count],
            SUM(gjl.[Amount]) AS [Amount],
            SUM(gjl.[Debit Amount]) AS [Debit Amount],
            SUM(gjl.[Credit Amount]) AS [Credit Amount],
            SUM(gjl.[Amount (LCY)]) AS [Amount (LCY)],
            SUM(gjl.[Balance (LCY)]) AS [Balance (LCY)],
            SUM(gjl.[VAT Amount]) AS [VAT Amount],
            cur.[Description] AS [Currency Description],
            gjb.[Name] AS [Batch Name],
            gjb.[Description] AS [Batch Description]
        FROM [{company}$Gen_ Journal Line] gjl
        LEFT OUTER JOIN [{company}$Currency] cur ON cur.[Code] = gjl.[Currency Code]
        LEFT OUTER JOIN [{company}$Gen_ Journal Batch] gjb ON gjb.[Journal Template Name] = gjl.[Journal Template Name] AND gjb.[Name] = gjl.[Journal Batch Name]
        INNER JOIN [{company}$Gen_ Journal Template] gjt ON gjt.[Name] = gjb.[Journal Template Name] AND gjt.[Type] = 0
        GROUP BY gjl.[Posting Date], gjl.[Document Type], gjl.[Document No_], gjl.[Currency Code],
            cur.[Description], gjb.[Name], gjb.[Description]";
        }

        /// <summary>
        /// Unlike the table-based entities, this entry has no table name: its Script carries the
        /// whole query. The service and credentials are not read.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new TableMetadata(null) { Script = GetGeneralJournalScript(company), Alias = "GeneralJournal" }
            };
        }

        /// <summary>
        /// Field names must match the script's AS aliases and grouped columns exactly, e.g. Line
        /// Count and Batch Name. Document type labels cover stored values 0 to 6, with 0 shown as a
        /// blank.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            return Task.FromResult(new List<FieldMetadata>
            {
                new FieldMetadata("GeneralJournal", "Posting Date", "Posting date", FieldType.DateTime, true),
                new FieldMetadata("GeneralJournal", "Document Type", "Document type", FieldType.List, true)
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
                new FieldMetadata("GeneralJournal", "Document No_", "Document number", FieldType.Text, true),
                new FieldMetadata("GeneralJournal", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("GeneralJournal", "Line Count", "Line count", FieldType.Integer, false),
                new FieldMetadata("GeneralJournal", "Amount", "Amount", FieldType.Currency, false),
                new FieldMetadata("GeneralJournal", "Debit Amount", "Debit amount", FieldType.Currency, true),
                new FieldMetadata("GeneralJournal", "Credit Amount", "Credit amount", FieldType.Currency, true),
                new FieldMetadata("GeneralJournal", "Amount (LCY)", "Amount (LCY)", FieldType.Currency, false),
                new FieldMetadata("GeneralJournal", "Balance (LCY)", "Balance (LCY)", FieldType.Currency, false),
                new FieldMetadata("GeneralJournal", "VAT Amount", "VAT amount", FieldType.Currency, false),
                new FieldMetadata("GeneralJournal", "Currency Description", "Currency description", FieldType.Text, false),
                new FieldMetadata("GeneralJournal", "Batch Name", "Batch name", FieldType.Text, false),
                new FieldMetadata("GeneralJournal", "Batch Description", "Batch description", FieldType.Text, false),
            });
        }
    }
}
