/*
 * Describes sales documents as table and field metadata. GetTables names the sales header table, a
 * per-document totals subquery over the sales line table and one lookup table per dimension.
 * GetFields names the columns exposed from those tables, with labels, field types, dropdown values
 * and summary methods. The two methods share no state and are linked only through string aliases:
 * "Header", "Lines" and each dimension key. GetTables assigns these to tables, and GetFields uses
 * them as the first argument of every field. Both call GetDimensions with the same company,
 * service and credentials, and each call of either method builds and returns a new list.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Adds no fields or state of its own and overrides only the two metadata methods, plus one
    /// private helper that supplies the line totals SQL. Everything except the dimension part is
    /// fixed text. The company, service and credentials arguments are passed only to GetDimensions,
    /// so they change the results only through the dimensions it returns.
    /// </summary>
    public class SalesTransaction : BaseEntity
    {
        /// <summary>
        /// Returns the header table first, then the line totals, then one table per configured
        /// dimension. Each of these names the header as its parent.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Join key arrays are written as pairs, with the joined table's column before the
            // parent's. For Lines, DocumentType (an alias from GetLineScript) meets Header's
            // Document Type, and DocumentNumber meets No_. For example, a header row with Document
            // Type 1 and No_ "S-100" joins the totals row grouped under 1 and "S-100".
            // GetDimensions must not return null: its Count is read below with no null check, so a
            // null would throw NullReferenceException before any table is returned.
            var metadata = new List<TableMetadata>();
            // "{Company}" is left as a placeholder in the table name and is not filled in from the
            // company argument here. The header must keep the alias "Header", because the lines
            // table and every dimension table name it as their join parent.
            metadata.Add(new TableMetadata("{Company}$Sales Header") { Alias = "Header" });
            // The lines table is a grouped subquery, so each document contributes at most one row
            // of totals and the inner join on document type and number does not multiply header rows.
            // Because the join is inner, a header with no sales lines at all drops out of the
            // result instead of appearing with empty totals.
            metadata.Add(new TableMetadata(GetLineScript(), "Lines", "Header", JoinMethod.Inner, new[] { "DocumentType", "Document Type", "DocumentNumber", "No_" }));
            // The dimensions are looked up again in GetFields, and both methods build their
            // aliases from the same keys. Every table added here needs matching Code and Name
            // fields there, and the reverse holds too. A different dimension list between the two
            // calls would leave fields pointing at tables that do not exist.
            var dimensions = GetDimensions(company, service, credentials);
            // An empty dictionary adds no dimension tables, leaving just the header and the line
            // totals.
            if (dimensions.Count > 0)
            {
                // Each key is used twice, as the argument to GetDimensionSql and as the table
                // alias, so a key equal to "Header" or "Lines" would give two tables the same
                // alias. Both names in the join pair are "Dimension Set ID", so the query built
                // for the key must expose a column with exactly that name. A left join repeats the
                // header row, and its line totals with it, once for every matching row. To keep
                // one row per document, each dimension query must yield at most one row per
                // Dimension Set ID.
                foreach (var dimension in dimensions)
                {
                    // Each dimension becomes its own aliased table, keyed by the dimension's key,
                    // and joins the header on Dimension Set ID. The join is left, so a header
                    // whose set has no entry for this dimension is kept with empty dimension
                    // fields.
                    metadata.Add(new TableMetadata(GetDimensionSql(dimension.Key),
                        dimension.Key, "Header", JoinMethod.Left, new[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // The count is two plus one per dimension: with three dimensions the list holds five
            // entries, and with none it holds only the header and the line totals. A new list and
            // new TableMetadata objects are built on each call, so a caller can change the result
            // without affecting later calls.
            return metadata;
        }
        /// <summary>
        /// Takes no arguments and reads no state, so every call returns the same text, still
        /// holding the {Company} placeholder like the header table name. The four summed aliases
        /// are exactly the column names GetFields lists under "Lines". DocumentType and
        /// DocumentNumber are the names the join pair in GetTables refers to, so renaming any alias
        /// here must be matched in both methods. For example, a document with two lines of Amount
        /// 100 and 50 comes out as one row with Amount 150, and that sum is the Amount shown for
        /// the document.
        /// </summary>
        private static string GetLineScript()
        {
            // Groups by document type and number, so a quote and an order that share a number
            // keep their own line totals. Every column outside the group key is aggregated; adding a
            // non-aggregated column here also requires adding it to the group by clause, or the
            // query fails.
            return @"select [Document Type] as DocumentType, [Document No_] as DocumentNumber, sum([Quantity]) as Quantity, sum([Amount]) as Amount, sum([Amount Including VAT]) as AmountIncludingVat, sum([Line Discount Amount]) as LineDiscountAmount from [{Company}$Sales Line] group by [Document Type], [Document No_]";
        }

        /// <summary>
        /// Returns header fields, line-total fields and per-dimension fields. The table alias in
        /// each entry must match an alias produced by GetTables ("Header", "Lines" or a dimension
        /// key).
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Every entry before the last four uses the alias "Header" and the last four use
            // "Lines", so all of them point at tables GetTables adds on every call. Column names
            // keep underscores where the labels show other characters, for example "Payment
            // Discount _" labelled "Payment discount %". Only the first five entries pass true as
            // a fifth argument. SummaryMethod is given the string "Sum", which nameof yields from
            // SummaryMethod.Sum. Nine header numbers set it, while none of the Lines totals and
            // not the Money field Invoice Discount Value do.
            var metadata = new List<FieldMetadata>
            {
                new FieldMetadata("Header", "Document Type", "Document type", FieldType.Dropdown, true)
                {
                    // Each dropdown stores the option's integer value in the column. The numbers
                    // must match the stored values, not the order of the list. For example,
                    // "Applies to document type" starts at 1, so a stored 0 matches no item.
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote"),
                        new FieldListItemMetadata(1, "Order"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit_Memo"),
                        new FieldListItemMetadata(4, "Blanket_Order"),
                        new FieldListItemMetadata(5, "Return_Order")
                    }
                },
                new FieldMetadata("Header", "No_", "Document number", FieldType.Text, true),
                new FieldMetadata("Header", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Name", "Bill to name", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Name 2", "Bill to name 2", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Address", "Bill to address line 1", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Address 2", "Bill to address line 2", FieldType.Text),
                new FieldMetadata("Header", "Bill-to City", "Bill to city", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Contact", "Bill to contact", FieldType.Text),
                new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Code", "Ship to code", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Name", "Ship to name", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Address", "Ship to address line 1", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.Text),
                new FieldMetadata("Header", "Ship-to City", "Ship to city", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", FieldType.Text),
                new FieldMetadata("Header", "Order Date", "Order date", FieldType.Date),
                new FieldMetadata("Header", "Posting Date", "Posting date", FieldType.Date),
                new FieldMetadata("Header", "Shipment Date", "Shipment date", FieldType.Date),
                new FieldMetadata("Header", "Posting Description", "Posting description", FieldType.Text),
                new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", FieldType.Text),
                new FieldMetadata("Header", "Due Date", "Due date", FieldType.Date),
                new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Decimal) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.Date),
                new FieldMetadata("Header", "Shipment Method Code", "Shipment method code", FieldType.Text),
                new FieldMetadata("Header", "Location Code", "Location code", FieldType.Text),
                new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
                new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),
                new FieldMetadata("Header", "Customer Posting Group", "Customer posting group", FieldType.Text),
                new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.Text),
                new FieldMetadata("Header", "Currency Factor", "Exchange rate", FieldType.Number) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Customer Price Group", "Customer price group", FieldType.Text),
                new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
                new FieldMetadata("Header", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text),
                new FieldMetadata("Header", "Customer Disc_ Group", "Customer discount group", FieldType.Text),
                new FieldMetadata("Header", "Language Code", "Language code", FieldType.Text),
                new FieldMetadata("Header", "Salesperson Code", "Salesperson code", FieldType.Text),
                new FieldMetadata("Header", "Order Class", "Order class", FieldType.Text),
                new FieldMetadata("Header", "No_ Printed", "Number of times printed", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "On Hold", "On hold", FieldType.Boolean),
                new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text),
                new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", FieldType.Text),
                new FieldMetadata("Header", "Ship", "Ship", FieldType.Boolean),
                new FieldMetadata("Header", "Invoice", "Invoice", FieldType.Boolean),
                new FieldMetadata("Header", "Print Posted Documents", "Print posted documents", FieldType.Boolean),
                new FieldMetadata("Header", "Shipping No_", "Shipping number", FieldType.Text),
                new FieldMetadata("Header", "Posting No_", "Posting number", FieldType.Text),
                new FieldMetadata("Header", "Last Shipping No_", "Last shipping number", FieldType.Text),
                new FieldMetadata("Header", "Last Posting No_", "Last posting number", FieldType.Text),
                new FieldMetadata("Header", "Prepayment No_", "Prepayment number", FieldType.Text),
                new FieldMetadata("Header", "Last Prepayment No_", "Last prepayment number", FieldType.Text),
                new FieldMetadata("Header", "Prepmt_ Cr_ Memo No_", "Prepayment credit memo number", FieldType.Text),
                new FieldMetadata("Header", "Last Prepmt_ Cr_ Memo No_", "Last prepayment credit memo number", FieldType.Text),
                new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", FieldType.Text),
                new FieldMetadata("Header", "Combine Shipments", "Combine shipments", FieldType.Boolean),
                new FieldMetadata("Header", "Reason Code", "Reason code", FieldType.Text),
                new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
                new FieldMetadata("Header", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean),
                new FieldMetadata("Header", "Transaction Type", "Transaction type", FieldType.Text),
                new FieldMetadata("Header", "Transport Method", "Transport method", FieldType.Text),
                new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Customer Name", "Sell to customer name", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Customer Name 2", "Sell to customer name 2", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Address", "Sell to address line 1", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Address 2", "Sell to address line 2", FieldType.Text),
                new FieldMetadata("Header", "Sell-to City", "Sell to city", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Contact", "Sell to contact", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Post Code", "Bill to postal code", FieldType.Text),
                new FieldMetadata("Header", "Bill-to County", "Bill to state", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Post Code", "Sell to postal code", FieldType.Text),
                new FieldMetadata("Header", "Sell-to County", "Sell to state", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Country_Region Code", "Sell to country/region code", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Post Code", "Ship to postal code", FieldType.Text),
                new FieldMetadata("Header", "Ship-to County", "Ship to state", FieldType.Text),
                new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text),
                new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", FieldType.Dropdown)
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
                new FieldMetadata("Header", "Exit Point", "Exit point", FieldType.Text),
                new FieldMetadata("Header", "Correction", "Correction", FieldType.Boolean),
                new FieldMetadata("Header", "Document Date", "Document date", FieldType.Date),
                new FieldMetadata("Header", "External Document No_", "External document number", FieldType.Text),
                new FieldMetadata("Header", "Area", "Area", FieldType.Text),
                new FieldMetadata("Header", "Transaction Specification", "Transaction specification", FieldType.Text),
                new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.Text),
                new FieldMetadata("Header", "Shipping Agent Code", "Shipping agent code", FieldType.Text),
                new FieldMetadata("Header", "Package Tracking No_", "Package tracking number", FieldType.Text),
                new FieldMetadata("Header", "Tax Area Code", "Tax area code", FieldType.Text),
                new FieldMetadata("Header", "Tax Liable", "Tax liable", FieldType.Boolean),
                new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
                new FieldMetadata("Header", "Reserve", "Reserve", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                       new FieldListItemMetadata(0, "Never"),
                       new FieldListItemMetadata(1, "Optional"),
                       new FieldListItemMetadata(2, "Always")
                    }
                },
                new FieldMetadata("Header", "Applies-to ID", "Applies to ID", FieldType.Text),
                new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.Decimal) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Status", "Status", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Open"),
                        new FieldListItemMetadata(1, "Released"),
                        new FieldListItemMetadata(2, "Pending_Approval"),
                        new FieldListItemMetadata(3, "Pending_Prepayment"),
                    }
                },
                new FieldMetadata("Header", "Invoice Discount Calculation", "Invoice discount calculation", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "None"),
                        new FieldListItemMetadata(1, "Percent"),
                        new FieldListItemMetadata(2, "Amount"),
                    }
                },
                new FieldMetadata("Header", "Invoice Discount Value", "Invoice discount amount", FieldType.Money),
                new FieldMetadata("Header", "Send IC Document", "Send IC document", FieldType.Boolean),
                new FieldMetadata("Header", "IC Status", "IC Status", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "New"),
                        new FieldListItemMetadata(1, "Pending"),
                        new FieldListItemMetadata(2, "Sent"),
                    }
                },
                new FieldMetadata("Header", "Sell-to IC Partner Code", "Sell to IC partner code", FieldType.Text),
                new FieldMetadata("Header", "Bill-to IC Partner Code", "Bill to IC partner code", FieldType.Text),
                new FieldMetadata("Header", "IC Direction", "IC direction", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Outgoing"),
                        new FieldListItemMetadata(1, "Incoming"),
                    }
                },
                new FieldMetadata("Header", "Prepayment _", "Prepayment %", FieldType.Decimal) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Compress Prepayment", "Compress prepayment", FieldType.Boolean),
                new FieldMetadata("Header", "Prepayment Due Date", "Prepayment due date", FieldType.Date),
                new FieldMetadata("Header", "Prepmt_ Posting Description", "Prepayment posting description", FieldType.Text),
                new FieldMetadata("Header", "Prepmt_ Pmt_ Discount Date", "Prepayment payment discount date", FieldType.Date),
                new FieldMetadata("Header", "Prepmt_ Payment Terms Code", "Prepayment payment terms code", FieldType.Text),
                new FieldMetadata("Header", "Prepmt_ Payment Discount _", "Prepayment payment discount %" ,FieldType.Decimal) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Quote No_", "Quote number", FieldType.Text),
                new FieldMetadata("Header", "Quote Valid Until Date", "Quote valid until date", FieldType.Date),
                new FieldMetadata("Header", "Quote Sent to Customer", "Quote sent to customer", FieldType.Boolean),
                new FieldMetadata("Header", "Quote Accepted", "Quote accepted", FieldType.Boolean),
                new FieldMetadata("Header", "Quote Accepted Date", "Quote accepted date", FieldType.Date),
                new FieldMetadata("Header", "Job Queue Status", "Job queue status", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Scheduled for posting"),
                        new FieldListItemMetadata(1, "Error"),
                        new FieldListItemMetadata(2, "Posting"),
                    }
                },
                new FieldMetadata("Header", "Job Queue Entry ID", "Job queue entry ID", FieldType.Text),
                new FieldMetadata("Header", "Incoming Document Entry No_", "Incoming document entry number", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Work Description", "Work description", FieldType.Text),
                new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Payment Service Set ID", "Payment service set ID", FieldType.Text),
                new FieldMetadata("Header", "Direct Debit Mandate ID", "Direct debit mandate ID", FieldType.Text),
                new FieldMetadata("Header", "Doc_ No_ Occurrence", "Document number occurrence", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("Header", "Campaign No_", "Campaign number", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Customer Template Code", "Sell to customer template code", FieldType.Text),
                new FieldMetadata("Header", "Sell-to Contact No_", "Sell to contact number", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Contact No_", "Bill to contact number", FieldType.Text),
                new FieldMetadata("Header", "Bill-to Customer Template Code", "Bill to customer template code", FieldType.Text),
                new FieldMetadata("Header", "Opportunity No_", "Opportunity number", FieldType.Text),
                new FieldMetadata("Header", "Responsibility Center", "Responsibility center", FieldType.Text),
                new FieldMetadata("Header", "Shipping Advice", "Shipping advice", FieldType.Dropdown)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Partial"),
                        new FieldListItemMetadata(1, "Complete"),
                    }
                },
                new FieldMetadata("Header", "Posting from Whse_ Ref_", "", FieldType.Text),
                new FieldMetadata("Header", "Requested Delivery Date", "Requested delivery date", FieldType.Date),
                new FieldMetadata("Header", "Promised Delivery Date", "Promised delivery date", FieldType.Date),
                new FieldMetadata("Header", "Shipping Time", "Shipping time", FieldType.Duration),
                new FieldMetadata("Header", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.Text),
                new FieldMetadata("Header", "Shipping Agent Service Code", "Shipping agent service code", FieldType.Text),
                new FieldMetadata("Header", "Receive", "Receive", FieldType.Boolean),
                new FieldMetadata("Header", "Return Receipt No_", "Return receipt number", FieldType.Text),
                new FieldMetadata("Header", "Last Return Receipt No_", "Last receipt return number", FieldType.Text),
                new FieldMetadata("Header", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
                new FieldMetadata("Header", "Get Shipment Used", "Get shipment used", FieldType.Boolean),
                new FieldMetadata("Header", "Id", "ID", FieldType.Guid),
                new FieldMetadata("Header", "Assigned User ID", "Assigned user ID", FieldType.Text),
                new FieldMetadata("Header", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.Text),
                new FieldMetadata("Header", "Tax Exemption No_", "Tax exemption number", FieldType.Text),
                new FieldMetadata("Header", "STE Transaction ID", "STE transaction ID", FieldType.Text),
                new FieldMetadata("Header", "Prepmt_ Include Tax", "Prepayment includes tax", FieldType.Boolean),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Number),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Money),
                new FieldMetadata("Lines", "AmountIncludingVat", "Amount including tax", FieldType.Money),
                new FieldMetadata("Lines", "LineDiscountAmount", "Discount amount", FieldType.Money)
            };
            // Two fields are added per dimension, "Code" and "Name", on the table aliased by the
            // dimension key. The label prefix comes from the dictionary value. For example, an
            // entry with value "Department" yields "Department code" and "Department name".
            var dimensions = GetDimensions(company, service, credentials);
            // Unlike GetTables, this loop has no Count check; an empty result just adds nothing,
            // so the list ends with the four Lines fields. The key names the table, while the
            // value is used only in labels. So two keys that share a value, say both "Department",
            // yield two pairs of fields with identical labels that differ only in their alias.
            // Each dimension adds exactly two entries, so three dimensions append six fields after
            // the fixed list.
            foreach (var dimension in dimensions)
            {
                // The column names "Code" and "Name" must exist in the result of GetDimensionSql
                // for this key.
                metadata.Add(new FieldMetadata(dimension.Key, "Code", $"{dimension.Value} code", FieldType.Text));
                // Name is added right after Code within each pass, so the dimension fields come
                // out grouped by key. For keys A and B the order is A Code, A Name, B Code, B
                // Name. Both use the shorter constructor and set no SummaryMethod, like most of
                // the header text fields.
                metadata.Add(new FieldMetadata(dimension.Key, "Name", $"{dimension.Value} name", FieldType.Text));
            }

            // Order is header fields, then line totals, then dimension fields in the order the
            // dictionary gives them.
            return metadata;
        }
    }
}
