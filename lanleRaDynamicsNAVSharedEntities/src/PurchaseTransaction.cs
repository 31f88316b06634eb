/*
 * Describes purchase documents to a metadata-driven query layer by returning the tables that make
 * up a purchase transaction and the fields each of those tables exposes. GetTables starts from the
 * purchase header table, aliased Transactions. It then adds a grouped subquery over purchase
 * lines, aliased Lines, and one table per dimension linked through Dimension Set ID. GetFields
 * returns fixed header and line fields whose table names match those aliases, then appends a Code
 * and a Name field for each dimension. Both methods call GetDimensions with the same company,
 * service and credentials, so their results line up only while that call returns the same
 * dimensions each time.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Overrides the two metadata methods of BaseEntity and declares no fields of its own, so every
    /// call rebuilds its lists from scratch. Nothing carries over between calls except what
    /// GetDimensions returns.
    /// </summary>
    public class PurchaseTransaction : BaseEntity
    {
        #region Method

        /// <summary>
        /// Builds the list in a fixed order: header first, aggregated lines second, dimension
        /// tables last. The company, service and credentials arguments are used here only to look
        /// up dimensions. The header and line table names carry a literal {Company} placeholder
        /// instead of the company argument.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Starts empty, but the header and line entries are always added, so with a normal
            // return the result never has fewer than two items.
            List<TableMetadata> tableMetadata = new List<TableMetadata>();
            // The doubled braces in the interpolated string are escapes, so the resulting name is
            // the literal text {Company}$Purchase Header rather than an interpolated value. The
            // Transactions alias is the table name every header field in GetFields refers to, and
            // the dimension tables below join to it.
            tableMetadata.Add(new TableMetadata($"{{Company}}$Purchase Header") { Alias = "Transactions" });
            // Adds the grouped line query from GetLineScript under the alias Lines, joined with
            // JoinMethod.Complex. The string array names DocumentType and DocumentNumber, the
            // grouping keys the line query exposes, alongside header column names, so each header
            // row can be linked to the one summed row for its document. Renaming either alias in
            // GetLineScript without changing this array would break that link.
            tableMetadata.Add(new TableMetadata(GetLineScript(), "Lines", "Header", JoinMethod.Complex, new string[] { "DocumentType", "Document type", "DocumentNumber", "No_" }));

            // Fetches the dimensions on every call. Each entry supplies a key, used here as the
            // table alias, and a value, which GetFields uses to build captions.
            var dimensions = GetDimensions(company, service, credentials);
            // With no dimensions the result holds just the header and the lines, two entries in
            // total.
            if (dimensions.Count > 0)
            {
                // Iterates in the order the dimensions were returned, so the dimension tables
                // follow the lines in that same order.
                foreach (var dimension in dimensions)
                {
                    // Each dimension becomes its own table whose SQL comes from GetDimensionSql
                    // for that key, aliased by the key and joined to Transactions on Dimension Set
                    // ID on both sides. For example, three dimensions give five tables in total.
                    // Because the key doubles as the alias, two dimensions sharing a key would
                    // produce two tables with the same alias.
                    tableMetadata.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Transactions", JoinMethod.Complex, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // A new list instance is returned on each call, so a caller can modify it without
            // affecting what later calls return.
            return tableMetadata;
        }

        /// <summary>
        /// Returns constant SQL text that collapses purchase lines to one row per document.
        /// Grouping by document type and document number means that an order with two lines of
        /// quantity 3 and 5 and amounts 10 and 20 comes back as one row with Quantity 8 and Amount
        /// 30.
        /// </summary>
        private static string GetLineScript()
        {
            // Each summed column is renamed to a name without spaces or underscores. Those aliases
            // are exactly the column names the Lines fields in GetFields use, so renaming one here
            // needs the same change there. This is a verbatim string, not an interpolated one, so
            // the braces and dollar signs stay in the returned text exactly as written.
            return @"select [Document Type] as DocumentType, [Document No_] as DocumentNumber, sum([Quantity]) as Quantity, sum([Outstanding Quantity]) as OutstandingQuantity, sum([Qty_ to Invoice]) as QuantityToInvoice, sum([Qty_ to Receive]) as QuantityToReceive, sum([Qty_ Rcd_ Not Invoiced]) as QuantityReceivedNotInvoiced, sum([Quantity Received]) as QuantityReceived, sum([Quantity Invoiced]) as QuantityInvoiced, sum([Amount]) as Amount, sum([Amount Including VAT]) as AmountIncludingVat, sum([Outstanding Amount]) as OutstandingAmount, sum([Amt_ Rcd_ Not Invoiced]) as AmountReceivedNotInvoiced, sum([Line Discount Amount]) as LineDiscountAmount from [{Company}$$Purchase Line] group by [Document Type], [Document No_]";
        }

        /// <summary>
        /// Returns field descriptions in three groups: header columns on Transactions, summed line
        /// columns on Lines, and per-dimension Code and Name fields. Each FieldMetadata takes the
        /// table alias, the column name, a display caption, the field type and a flag that is false
        /// for every field built here. The Lines entries name the aliases produced by
        /// GetLineScript, not stored line columns.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Header column names keep the stored spelling, such as No_ and Payment Discount _,
            // matching how the line query also writes [Document No_], so they must not be tidied.
            // List fields carry ListItems that map stored integers to captions: a Document Type of
            // 1 shows as Order and 5 as Return order. Applies-to Doc_ Type and Job Queue Status
            // start at 1, so a stored 0 has no caption in those lists. Numeric header fields such
            // as the percentages, Currency Factor, No_ Printed and Dimension Set ID set
            // SummaryMethod to the string Sum, which Enum.GetName produces from SummaryMethod.Sum.
            List<FieldMetadata> fieldMetadata = new List<FieldMetadata>
            {
                new FieldMetadata("Transactions", "Document Type", "Document type", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"Quote"),new FieldListItemMetadata(1,"Order"),new FieldListItemMetadata(2,"Invoice"),new FieldListItemMetadata(3,"Credit memo"),new FieldListItemMetadata(4,"Blanket order"),new FieldListItemMetadata(5,"Return order"),}},
                new FieldMetadata("Transactions", "No_", "Document number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Name", "Pay to name", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Name 2", "Pay to name 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Address", "Pay to address line 1", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Address 2", "Pay to address line 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to City", "Pay to city", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Contact", "Pay to contact", FieldType.Text, false),
                new FieldMetadata("Transactions", "Your Reference", "Your reference", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Code", "Ship to code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Name", "Ship to name", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Name 2", "Ship to name 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Address", "Ship to address line 1", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to City", "Ship to city", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Contact", "Ship to contact", FieldType.Text, false),
                new FieldMetadata("Transactions", "Order Date", "Order date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Posting Date", "Posting date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Expected Receipt Date", "Expected receipt date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Posting Description", "Posting description", FieldType.Text, false),
                new FieldMetadata("Transactions", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Due Date", "Due date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Payment Discount _", "Payment discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Shipment Method Code", "Shipment method code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Transactions", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Vendor Posting Group", "Vendor posting group", FieldType.Text, false),
                new FieldMetadata("Transactions", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Currency Factor", "Exchange rate", FieldType.ExchangeRate, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Prices Including VAT", "Prices include tax", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Language Code", "Language code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Purchaser Code", "Purchaser code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Order Class", "Order class", FieldType.Text, false),
                new FieldMetadata("Transactions", "No_ Printed", "Number of times printed", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "On Hold", "On hold", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Applies-to Doc_ Type", "Applies to document type", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(1,"Payment"),new FieldListItemMetadata(2,"Invoice"),new FieldListItemMetadata(3,"Credit memo"),new FieldListItemMetadata(4,"Finance charge memo"),new FieldListItemMetadata(5,"Reminder"),new FieldListItemMetadata(6,"Refund"),}},
                new FieldMetadata("Transactions", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Bal_ Account No_", "Balance account number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Receive", "Receive", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Invoice", "Invoice", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Print Posted Documents", "Print posted documents", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Receiving No_", "Receiving number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Posting No_", "Posting number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Last Receiving No_", "Last receiving number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Last Posting No_", "Last posting number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Vendor Order No_", "Vendor order number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Vendor Shipment No_", "Vendor shipment number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Vendor Invoice No_", "Vendor invoice number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Vendor Cr_ Memo No_", "Vendor credit memo number", FieldType.Text, false),
                new FieldMetadata("Transactions", "VAT Registration No_", "Tax registration number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Reason Code", "Reason code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Transactions", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("Transactions", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("Transactions", "VAT Country_Region Code", "Tax country/region code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Vendor Name", "Buy from vendor name", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Address", "Buy from address line 1", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Address 2", "Buy from address line 2", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from City", "Buy from city", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Contact", "Buy from contact", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Post Code", "Pay to postal code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to County", "Pay to state", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Country_Region Code", "Pay to country/region code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Post Code", "Buy from postal code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from County", "Buy from state", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Country_Region Code", "Buy from country/region code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Post Code", "Ship to postal code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to County", "Ship to state", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Bal_ Account Type", "Balance account type", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"G/L account"),new FieldListItemMetadata(1,"Customer"),new FieldListItemMetadata(2,"Vendor"),new FieldListItemMetadata(3,"Bank account"),new FieldListItemMetadata(4,"Fixed asset"),new FieldListItemMetadata(5,"IC partner"),new FieldListItemMetadata(6,"Employee"),}},
                new FieldMetadata("Transactions", "Order Address Code", "Order address code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Entry Point", "Entry point", FieldType.Text, false),
                new FieldMetadata("Transactions", "Correction", "Correction", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Document Date", "Document date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("Transactions", "Transaction Specification", "Transaction specification", FieldType.Text, false),
                new FieldMetadata("Transactions", "Payment Method Code", "Payment method code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Tax Liable", "Tax liable", FieldType.Logical, false),
                new FieldMetadata("Transactions", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Transactions", "Applies-to ID", "Applies to ID", FieldType.Text, false),
                new FieldMetadata("Transactions", "VAT Base Discount _", "Tax base discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Status", "Status", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"Open"),new FieldListItemMetadata(1,"Released"),new FieldListItemMetadata(2,"Pending approval"),new FieldListItemMetadata(3,"Pending prepayment"),}},
                new FieldMetadata("Transactions", "Invoice Discount Calculation", "Invoice discount calculation", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"None"),new FieldListItemMetadata(1,"Percentage"),new FieldListItemMetadata(2,"Amount"),}},
                new FieldMetadata("Transactions", "Invoice Discount Value", "Invoice discount value", FieldType.Decimal, false),
                new FieldMetadata("Transactions", "Send IC Document", "Send IC document", FieldType.Logical, false),
                new FieldMetadata("Transactions", "IC Status", "IC status", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"New"),new FieldListItemMetadata(1,"Pending"),new FieldListItemMetadata(2,"Sent"),}},
                new FieldMetadata("Transactions", "Buy-from IC Partner Code", "Buy from IC partner code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to IC Partner Code", "Pay to IC partner code", FieldType.Text, false),
                new FieldMetadata("Transactions", "IC Direction", "IC direction", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(0,"Outgoing"),new FieldListItemMetadata(1,"Incoming"),}},
                new FieldMetadata("Transactions", "Prepayment No_", "Prepayment number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Last Prepayment No_", "Last prepayment number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Prepmt_ Cr_ Memo No_", "Prepayment credit memo number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Last Prepmt_ Cr_ Memo No_", "Last prepayment credit memo number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Prepayment _", "Prepayment %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Compress Prepayment", "Compress prepayment", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Prepayment Due Date", "Prepayment due date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Prepmt_ Posting Description", "Prepayment posting description", FieldType.Text, false),
                new FieldMetadata("Transactions", "Prepmt_ Pmt_ Discount Date", "Prepayment payment discount date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Prepmt_ Payment Terms Code", "Prepayment payment terms code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Prepmt_ Payment Discount _", "Prepayment payment discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Quote No_", "Quote number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Job Queue Status", "Job queue status", FieldType.List, false){ListItems=new List<FieldListItemMetadata>(){new FieldListItemMetadata(1,"Scheduled for posting"),new FieldListItemMetadata(2,"Error"),new FieldListItemMetadata(3,"Posting"),}},
                new FieldMetadata("Transactions", "Job Queue Entry ID", "Job queue entry ID", FieldType.Text, false),
                new FieldMetadata("Transactions", "Incoming Document Entry No_", "Incoming document entry number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Creditor No_", "Creditor number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Payment Reference", "Payment reference", FieldType.Text, false),
                new FieldMetadata("Transactions", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Doc_ No_ Occurrence", "Document number occurrence", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod),SummaryMethod.Sum) },
                new FieldMetadata("Transactions", "Campaign No_", "Campaign number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Buy-from Contact No_", "Buy from contact number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Pay-to Contact No_", "Pay to contact number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Responsibility Center", "Responsibility center", FieldType.Text, false),
                new FieldMetadata("Transactions", "Posting from Whse_ Ref_", "", FieldType.Text, false),
                new FieldMetadata("Transactions", "Requested Receipt Date", "Requested receipt date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Promised Receipt Date", "Promised receipt date", FieldType.Date, false),
                new FieldMetadata("Transactions", "Inbound Whse_ Handling Time", "Inbound warehouse handling time", FieldType.ExchangeRate, false),
                new FieldMetadata("Transactions", "Vendor Authorization No_", "Vendor authorization number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Return Shipment No_", "Return shipment number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship", "Ship", FieldType.Logical, false),
                new FieldMetadata("Transactions", "Last Return Shipment No_", "Last return shipment number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Id", "ID", FieldType.Text, false),
                new FieldMetadata("Transactions", "Assigned User ID", "Assigned user ID", FieldType.Text, false),
                new FieldMetadata("Transactions", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.Text, false),
                new FieldMetadata("Transactions", "Tax Exemption No_", "Tax exemption number", FieldType.Text, false),
                new FieldMetadata("Transactions", "Provincial Tax Area Code", "", FieldType.Text, false),
                new FieldMetadata("Transactions", "STE Transaction ID", "STE transaction ID", FieldType.Text, false),
                new FieldMetadata("Transactions", "IRS 1099 Code", "1099 code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Fiscal Invoice Number PAC", "", FieldType.Text, false),
                new FieldMetadata("Transactions", "Prepmt_ Include Tax", "Prepayment includes tax", FieldType.Logical, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "OutstandingQuantity", "Quantity", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "QuantityToInvoice", "Quantity to invoice", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "QuantityToReceive", "Quantity to receive", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "QuantityReceivedNotInvoiced", "Quantity received not invoiced", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "QuantityReceived", "Quantity received", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "QuantityInvoiced", "Quantity invoiced", FieldType.ExchangeRate, false),
                new FieldMetadata("Lines", "OutstandingAmount", "Outstanding amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "AmountIncludingVat", "Amount including tax", FieldType.Decimal, false),
                new FieldMetadata("Lines", "AmountReceivedNotInvoiced", "Quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "LineDiscountAmount", "Discount amount", FieldType.Decimal, false),
            };

            // Calls GetDimensions again, separately from GetTables. The fields added here fit the
            // tables built there only if both calls return the same keys.
            var dimensions = GetDimensions(company, service, credentials);
            // An empty result adds nothing, leaving only the fixed header and line fields.
            foreach (var dimension in dimensions)
            {
                // The field's table is dimension.Key, the same alias GetTables gives that
                // dimension's table, while the caption is built from dimension.Value. For example,
                // a dimension whose value is Department yields the caption Department code.
                fieldMetadata.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code", FieldType.Text, false));
                // Adds the matching Name field, so each dimension contributes exactly two fields.
                // With three dimensions the list grows by six, and the example above also gains
                // Department name.
                fieldMetadata.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name", FieldType.Text, false));
            }

            // The list is new on each call, with the dimension fields after all the fixed ones, in
            // the order GetDimensions produced them.
            return fieldMetadata;
        }

        #endregion
    }
}
