/*
 * Describes a queryable entity over detailed customer ledger entries in a Dynamics NAV SQL
 * database. GetTables gives the join plan, and GetFields gives the columns a caller may select
 * from it. Each field names its source table by an alias set in GetTables, so the two methods must
 * keep those aliases in step. GetFields reads live column sets from the database to decide which
 * optional columns to offer. The dimension helpers on BaseEntity extend both the table list and
 * the field list off the customer ledger entry join.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Handles queries targeting <c>detailed-customer-ledger-entry</c>. Each row is one row of the
    /// <c>Detailed Cust_ Ledg_ Entry</c> table, joined to its customer ledger entry,
    /// customer and currency.
    /// </summary>
    [EntityAttribute("detailed-customer-ledger-entry", false, false)]
    public class DetailedCustomerLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Returns fixed metadata without any database access; the identifier matches the one in
        /// the entity attribute on the class, and the request is not used.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("detailed-customer-ledger-entry", "Detailed customer ledger entries", true, false));
        }

        /// <summary>
        /// Builds the join plan with the detailed entry as the root table under alias
        /// DetailedCustLedgEntry. Every joined table points back to that alias and pairs one of its
        /// own columns with a column of the root row. Table names carry a {Company} placeholder
        /// rather than the company argument, which is only passed on to the dimension helper.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();
            tables.Add(new TableMetadata("{Company}$Detailed Cust_ Ledg_ Entry") { Alias = "DetailedCustLedgEntry" });
            // Left join, so a detailed entry still appears when its parent ledger entry row is
            // missing, and the ledger entry columns then come back empty. Example: a Cust_ Ledger
            // Entry No_ of 120 matches the ledger row whose Entry No_ is 120.
            tables.Add(new TableMetadata("{Company}$Cust_ Ledger Entry", "DetailedCustLedgEntry", JoinMethod.left, "Entry No_", "Cust_ Ledger Entry No_") { Alias = "CustLedgerEntry" });
            tables.Add(new TableMetadata("{Company}$Customer", "DetailedCustLedgEntry", JoinMethod.left, "No_", "Customer No_") { Alias = "Customer" });
            // Inner join, unlike the two left joins above: a detailed entry whose Currency Code
            // matches no Currency row's Code is left out of the results entirely.
            tables.Add(new TableMetadata("{Company}$Currency", "DetailedCustLedgEntry", JoinMethod.inner, "Code", "Currency Code") { Alias = "Currency" });
            // Dimension tables are attached to the CustLedgerEntry alias, not to the detailed
            // entry, so dimension data reaches a detailed row only through its parent ledger
            // entry.
            BaseEntity.AddDimensionTables(tables, "CustLedgerEntry", company, service, credentials, "Cust_ Ledger Entry");
            return tables;
        }

        /// <summary>
        /// Builds the selectable field list in two parts. The first is a fixed set added on every
        /// call. The second is columns added only when the live database has them, so a query is
        /// never built against a column the schema lacks.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // Column sets are read for three tables so the checks below can test for columns that
            // only some databases have. The Customer table is not read, so its Name field is
            // offered without any check.
            var detailedCols = BaseEntity.GetColumnSet(company, "Detailed Cust_ Ledg_ Entry", service, credentials);
            var ledgerCols = BaseEntity.GetColumnSet(company, "Cust_ Ledger Entry", service, credentials);
            var currencyCols = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
            // Value-list fields map the stored integer option to a label, with 0 shown as a blank.
            // For example, an Entry Type of 2 shows as Application, and a Document Type of 3 shows
            // as Credit memo. Customer and ledger entry fields come through left joins and can be
            // empty for a given row.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("DetailedCustLedgEntry", "Entry No_", "Entry number", FieldType.number),
                new FieldMetadata("DetailedCustLedgEntry", "Cust_ Ledger Entry No_", "Customer ledger entry number", FieldType.number),
                new FieldMetadata("DetailedCustLedgEntry", "Entry Type", "Entry type", FieldType.valueList, true) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "), new FieldListItemMetadata(1, "Initial entry"), new FieldListItemMetadata(2, "Application"),
                    new FieldListItemMetadata(3, "Unrealized loss"), new FieldListItemMetadata(4, "Unrealized gain"), new FieldListItemMetadata(5, "Realized loss"),
                    new FieldListItemMetadata(6, "Realized gain"), new FieldListItemMetadata(7, "Payment discount"), new FieldListItemMetadata(8, "Payment discount (VAT excl.)"),
                    new FieldListItemMetadata(9, "Payment discount (VAT adjustment)"), new FieldListItemMetadata(10, "Application rounding"),
                    new FieldListItemMetadata(11, "Correction of remaining amount"), new FieldListItemMetadata(12, "Payment tolerance"),
                    new FieldListItemMetadata(13, "Payment discount tolerance"), new FieldListItemMetadata(14, "Payment tolerance (VAT excl.)"),
                    new FieldListItemMetadata(15, "Payment tolerance (VAT adjustment)"), new FieldListItemMetadata(16, "Payment discount tolerance (VAT excl.)"),
                    new FieldListItemMetadata(17, "Payment discount tolerance (VAT adjustment)"),
                } },
                new FieldMetadata("DetailedCustLedgEntry", "Posting Date", "Posting date", FieldType.datetime, true),
                new FieldMetadata("DetailedCustLedgEntry", "Document Type", "Document type", FieldType.valueList, true) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "), new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund"),
                } },
                new FieldMetadata("DetailedCustLedgEntry", "Document No_", "Document number", FieldType.text, true),
                new FieldMetadata("DetailedCustLedgEntry", "Amount", "Amount", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Customer No_", "Customer number", FieldType.text, true),
                new FieldMetadata("DetailedCustLedgEntry", "Currency Code", "Currency code", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "User ID", "User ID", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Source Code", "Source code", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Transaction No_", "Transaction number", FieldType.number),
                new FieldMetadata("DetailedCustLedgEntry", "Journal Batch Name", "Journal batch name", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Reason Code", "Reason code", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Amount (LCY)", "Amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Debit Amount", "Debit amount", FieldType.money, true),
                new FieldMetadata("DetailedCustLedgEntry", "Credit Amount", "Credit amount", FieldType.money, true),
                new FieldMetadata("DetailedCustLedgEntry", "Debit Amount (LCY)", "Debit amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Credit Amount (LCY)", "Credit amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Initial Entry Due Date", "Initial entry due date", FieldType.datetime),
                new FieldMetadata("DetailedCustLedgEntry", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Use Tax", "Use tax", FieldType.boolean),
                new FieldMetadata("DetailedCustLedgEntry", "VAT Bus_ Posting Group", "VAT business posting group", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "VAT Prod_ Posting Group", "VAT product posting group", FieldType.text),
                new FieldMetadata("DetailedCustLedgEntry", "Initial Document Type", "Initial document type", FieldType.valueList) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "), new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund"),
                } },
                new FieldMetadata("DetailedCustLedgEntry", "Applied Cust_ Ledger Entry No_", "Applied customer ledger entry number", FieldType.number),
                new FieldMetadata("DetailedCustLedgEntry", "Unapplied", "Unapplied", FieldType.boolean),
                new FieldMetadata("DetailedCustLedgEntry", "Unapplied by Entry No_", "Unapplied by entry number", FieldType.number),
                new FieldMetadata("DetailedCustLedgEntry", "Remaining Pmt_ Disc_ Possible", "Remaining payment discount possible", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Max_ Payment Tolerance", "Max payment tolerance", FieldType.money),
                new FieldMetadata("DetailedCustLedgEntry", "Tax Jurisdiction Code", "Tax jurisdiction code", FieldType.text),
                new FieldMetadata("CustLedgerEntry", "Description", "Customer ledger entry description", FieldType.text),
                new FieldMetadata("Customer", "Name", "Customer name", FieldType.text, true),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.text),
            };

            // Application No_ is offered only when the detailed entry table has that column;
            // without this check a query could select a column the database lacks.
            if (detailedCols.Contains("Application No_"))
            {
                fields.Add(new FieldMetadata("DetailedCustLedgEntry", "Application No_", "Application number", FieldType.number));
            }

            // Dimension Set ID belongs to the ledger entry, so the check uses the ledger table's
            // column set rather than the detailed table's.
            if (ledgerCols.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("CustLedgerEntry", "Dimension Set ID", "Customer ledger entry dimension set ID", FieldType.number));
            }

            // Symbol is checked against the Currency table's own column set in the same way.
            if (currencyCols.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.text));
            }

            // Dimension fields are driven by the ledger entry column set, matching the tables that
            // AddDimensionTables joins off the CustLedgerEntry alias.
            BaseEntity.AddDimensionFields(fields, company, service, credentials, ledgerCols);
            return Task.FromResult(fields);
        }
    }
}
