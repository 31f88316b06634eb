/*
 * Describes a queryable entity over detailed vendor ledger entries. GetTables gives the join plan,
 * and GetFields gives the columns that may be selected, each naming its table by an alias set in
 * GetTables. The detailed entry is joined straight to its vendor and currency, with no join to the
 * parent vendor ledger entry and no dimension tables. As a result, the only dimension values
 * offered are the two initial-entry global dimension columns on the detailed row. GetFields reads
 * live column sets to add optional columns only where the database has them.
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
    /// Handles queries targeting <c>detailed-vendor-ledger-entry</c>. Each row is one row of the
    /// <c>Detailed Vendor Ledg_ Entry</c> table, joined to its vendor and currency.
    /// </summary>
    [EntityAttribute("detailed-vendor-ledger-entry", false, false)]
    public class DetailedVendorLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Returns fixed metadata without touching the database; the identifier matches the entity
        /// attribute on the class.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("detailed-vendor-ledger-entry", "Detailed vendor ledger entries", true, false));
        }

        /// <summary>
        /// Builds the join plan rooted at the detailed entry under alias DetailedVendorLedgEntry,
        /// and both joins pair a column of the joined table with a column of that root row. The
        /// company, service and credentials arguments are not used here, because the table names
        /// carry a {Company} placeholder instead.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();
            tables.Add(new TableMetadata("{Company}$Detailed Vendor Ledg_ Entry") { Alias = "DetailedVendorLedgEntry" });
            // Inner join, unlike the left join to Customer in the customer entity. A detailed
            // entry whose Vendor No_ matches no Vendor row's No_ is dropped from the results
            // rather than returned with empty vendor fields.
            tables.Add(new TableMetadata("{Company}$Vendor", "DetailedVendorLedgEntry", JoinMethod.inner, "No_", "Vendor No_") { Alias = "Vendor" });
            // Also an inner join, so rows whose Currency Code has no matching Currency Code are
            // dropped too. A detailed row therefore needs both a vendor match and a currency match
            // to appear.
            tables.Add(new TableMetadata("{Company}$Currency", "DetailedVendorLedgEntry", JoinMethod.inner, "Code", "Currency Code") { Alias = "Currency" });
            return tables;
        }

        /// <summary>
        /// Builds the selectable fields in two parts. The first is a fixed list added on every
        /// call. The second is columns that some databases lack, added only after checking the live
        /// column sets. The aliases used here must match those set in GetTables.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // Only the detailed entry and Currency tables are read; the Vendor fields are offered
            // without checking the Vendor table's columns.
            var detailedCols = BaseEntity.GetColumnSet(company, "Detailed Vendor Ledg_ Entry", service, credentials);
            var currencyCols = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
            // Value-list fields map the stored integer option to its label, with 0 shown as a
            // blank. For example, an Entry Type of 5 shows as Realized loss, and a Document Type
            // of 2 shows as Invoice. Because both joins are inner, the Vendor and Currency fields
            // always come from a matched row.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("DetailedVendorLedgEntry", "Entry No_", "Entry number", FieldType.number),
                new FieldMetadata("DetailedVendorLedgEntry", "Vendor Ledger Entry No_", "Vendor ledger entry number", FieldType.number),
                new FieldMetadata("DetailedVendorLedgEntry", "Entry Type", "Entry type", FieldType.valueList, true) { ListItems = new List<FieldListItemMetadata>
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
                new FieldMetadata("DetailedVendorLedgEntry", "Posting Date", "Posting date", FieldType.datetime, true),
                new FieldMetadata("DetailedVendorLedgEntry", "Document Type", "Document type", FieldType.valueList, true) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "), new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund"),
                } },
                new FieldMetadata("DetailedVendorLedgEntry", "Document No_", "Document number", FieldType.text, true),
                new FieldMetadata("DetailedVendorLedgEntry", "Amount", "Amount", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Amount (LCY)", "Amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Vendor No_", "Vendor number", FieldType.text, true),
                new FieldMetadata("DetailedVendorLedgEntry", "Currency Code", "Currency code", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "User ID", "User ID", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Source Code", "Source code", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Transaction No_", "Transaction number", FieldType.number),
                new FieldMetadata("DetailedVendorLedgEntry", "Journal Batch Name", "Journal batch name", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Reason Code", "Reason code", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Debit Amount", "Debit amount", FieldType.money, true),
                new FieldMetadata("DetailedVendorLedgEntry", "Credit Amount", "Credit amount", FieldType.money, true),
                new FieldMetadata("DetailedVendorLedgEntry", "Debit Amount (LCY)", "Debit amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Credit Amount (LCY)", "Credit amount (LCY)", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Initial Entry Due Date", "Initial entry due date", FieldType.datetime),
                new FieldMetadata("DetailedVendorLedgEntry", "Initial Entry Global Dim_ 1", "Initial entry global dimension 1", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Initial Entry Global Dim_ 2", "Initial entry global dimension 2", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Use Tax", "Use tax", FieldType.boolean),
                new FieldMetadata("DetailedVendorLedgEntry", "VAT Bus_ Posting Group", "VAT business posting group", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "VAT Prod_ Posting Group", "VAT product posting group", FieldType.text),
                new FieldMetadata("DetailedVendorLedgEntry", "Initial Document Type", "Initial document type", FieldType.valueList) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "), new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund"),
                } },
                new FieldMetadata("DetailedVendorLedgEntry", "Applied Vend_ Ledger Entry No_", "Applied vendor ledger entry number", FieldType.number),
                new FieldMetadata("DetailedVendorLedgEntry", "Unapplied", "Unapplied", FieldType.boolean),
                new FieldMetadata("DetailedVendorLedgEntry", "Unapplied by Entry No_", "Unapplied by entry number", FieldType.number),
                new FieldMetadata("DetailedVendorLedgEntry", "Remaining Pmt_ Disc_ Possible", "Remaining payment discount possible", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Max_ Payment Tolerance", "Max payment tolerance", FieldType.money),
                new FieldMetadata("DetailedVendorLedgEntry", "Tax Jurisdiction Code", "Tax jurisdiction code", FieldType.text),
                new FieldMetadata("Vendor", "Name", "Vendor name", FieldType.text, true),
                new FieldMetadata("Vendor", "Name 2", "Vendor name 2", FieldType.text),
                new FieldMetadata("Vendor", "Phone No_", "Vendor phone number", FieldType.text),
                new FieldMetadata("Vendor", "E-Mail", "Vendor email", FieldType.text),
                new FieldMetadata("Vendor", "Primary Contact No_", "Vendor primary contact number", FieldType.text),
                new FieldMetadata("Vendor", "Contact", "Vendor contact", FieldType.text),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.text),
            };

            // Application No_ is added only when the detailed table has that column, so a query
            // never asks for a column the database lacks.
            if (detailedCols.Contains("Application No_"))
            {
                fields.Add(new FieldMetadata("DetailedVendorLedgEntry", "Application No_", "Application number", FieldType.number));
            }

            // Symbol is checked against the Currency table's own column set for the same reason.
            if (currencyCols.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.text));
            }

            // No dimension fields are appended here, in line with GetTables, which adds no
            // dimension tables for this entity.
            return Task.FromResult(fields);
        }
    }
}
