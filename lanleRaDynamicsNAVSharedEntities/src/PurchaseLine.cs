/*
 * Builds the reporting metadata for purchase lines. GetTables returns the join list and GetFields
 * the selectable columns, and each extends a fixed core with one entry set per analysis dimension.
 * The two methods share no state: each calls GetDimensions itself with the same company, service
 * and credentials, so they can be called in either order. Every field names the alias "Lines",
 * "Transactions" or a dimension key. Each of those aliases has a table from GetTables only while
 * both GetDimensions calls return the same keys.
 */
#region Using Directives
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
#endregion

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Describes purchase document lines for reporting. The line table is the root under the alias
    /// "Lines". The purchase header is joined onto it as "Transactions". Each analysis dimension
    /// returned by GetDimensions adds one more table, keyed by that dimension's key. GetTables and
    /// GetFields must agree on these aliases, because every field names the alias of the table it
    /// is read from.
    /// </summary>
    public class PurchaseLine : BaseEntity
    {
        /// <summary>
        /// Builds the join list for one company. Table names keep the literal "{Company}" token,
        /// and the company argument is passed only to GetDimensions. The result always starts with
        /// "Lines" followed by "Transactions", and dimension tables come after them in the order
        /// GetDimensions yields its entries. Keep "Lines" first, because the header and every
        /// dimension table name "Lines" as the table they join to.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The header join matches on two column pairs. Document Type matches Document Type.
            // The header's No_ matches the line's Document No_, because a line's own No_ holds the
            // account, item or resource number, not the document number. It is a left join, so a
            // line whose header row is missing is still returned, with every "Transactions" field
            // empty.
            var tables = new List<TableMetadata>()
            {
                new TableMetadata("{Company}$Purchase Line") { Alias = "Lines" },
                new TableMetadata("{Company}$Purchase Header", "Lines", JoinMethod.LeftJoin, new string[] { "Document Type", "Document Type", "No_", "Document No_" }) { Alias = "Transactions" }
            };
            // These dimensions are fetched separately from the ones GetFields fetches. Both calls
            // must return the same keys, or a dimension field could name an alias that has no
            // table here.
            var dimensions = GetDimensions(company, service, credentials);
            // When GetDimensions returns no entries, only the line and header tables are returned.
            if (dimensions.Count > 0)
            {
                // The Count check above only skips this loop, because an empty dictionary adds
                // nothing here either. Each pass makes one GetDimensionSql call for the current
                // key, so the number of dimension tables equals the number of dictionary entries.
                // The tables are appended in the order the dictionary is enumerated.
                foreach (var dimension in dimensions)
                {
                    // Each dimension table is built from GetDimensionSql for its key, with the key
                    // as alias, and joined to "Lines" on Dimension Set ID. Because this is an
                    // inner join, a line drops out of the results wherever this table takes part
                    // if the dimension query has no row for that line's set ID. Two dimensions
                    // with the same key would produce two tables under one alias.
                    tables.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Lines", JoinMethod.Inner, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }
            // A new list is built on every call, so a caller that edits the result does not change
            // what later calls return. With two dimensions the result has four entries: "Lines",
            // "Transactions", then one table per dimension.
            return tables;
        }

        /// <summary>
        /// Lists every column a caller may select, each tied to a table alias, a column name, a
        /// display label and a field type. Column names follow the database's stored form, with
        /// characters such as "." "%" "/" and "&amp;" already turned into "_". Examples are "No_",
        /// "VAT _" and "Pay-to Country_Region Code", and these must be spelled exactly as stored.
        /// Duplicate labels such as "Unit cost" and "Outstanding amount" are told apart only by
        /// their column names. Some labels are empty strings, and those are kept as they stand.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Summing rule: fields whose values do not add up across lines are set to
            // SummaryMethod.None, stored as the enum member's name via Enum.GetName. These include
            // line numbers, entry and set IDs, unit prices and costs, percentages, rates and
            // per-unit factors. Adding them would give meaningless totals. For example, two lines
            // at a 10% discount would show 20%, and two lines at a unit cost of 5.00 would show
            // 10.00. Quantities and amounts keep whatever default FieldMetadata applies, so they
            // can be totalled. A new non-additive column needs the same setting.
            var fields = new List<FieldMetadata>()
            {
                new FieldMetadata("Lines", "Document Type", "Document type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Blanket order"), new FieldListItemMetadata(5, "Return order") } },
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text, false),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text, false),
                new FieldMetadata("Lines", "Type", "Type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Item"), new FieldListItemMetadata(2, "Resource"), new FieldListItemMetadata(3, "Fixed asset"), new FieldListItemMetadata(4, "Charge (Item)") } },
                new FieldMetadata("Lines", "No_", "Number", FieldType.Text, false),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Expected Receipt Date", "Expected receipt date", FieldType.Date, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text, false),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Receive", "Quantity to receive", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Direct Unit Cost", "Direct unit cost", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Unit Price (LCY)", "Unit price", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, false),
                new FieldMetadata("Lines", "Indirect Cost _", "Indirect cost %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Qty_ Rcd_ Not Invoiced", "Quantity received not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Amt_ Rcd_ Not Invoiced", "Amount received not invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Quantity Received", "Quantity received", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Receipt No_", "Receipt number", FieldType.Text, false),
                new FieldMetadata("Lines", "Receipt Line No_", "Receipt line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Profit _", "Profit %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Vendor Item No_", "Vendor item number", FieldType.Text, false),
                new FieldMetadata("Lines", "Sales Order No_", "Sales order number", FieldType.Text, false),
                new FieldMetadata("Lines", "Sales Order Line No_", "Sales order line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Drop Shipment", "Drop shipment", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax") } },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Entry Point", "Entry point", FieldType.Text, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, false),
                new FieldMetadata("Lines", "Use Tax", "Use tax", FieldType.Boolean, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Amt_ Rcd_ Not Invoiced (LCY)", "Amount received not invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.Text, false),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency, false),
                new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, false),
                new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(1, "G/L account"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(5, "Charge (Item)"), new FieldListItemMetadata(6, "Cross reference"), new FieldListItemMetadata(7, "Common item number"), new FieldListItemMetadata(8, "Vendor item number") } },
                new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.Text, false),
                new FieldMetadata("Lines", "Prepayment _", "Prepayment %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Prepmt_ Line Amount", "Prepayment line amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amt_ Inv_", "Prepayment amount invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amt_ Incl_ VAT", "Prepayment amount including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment Amount", "Prepayment amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ VAT Base Amt_", "Prepayment tax base amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment VAT _", "Prepayment tax %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Prepmt_ VAT Calc_ Type", "Prepayment tax calculation type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax") } },
                new FieldMetadata("Lines", "Prepayment VAT Identifier", "Prepayment tax identifier", FieldType.Text, false),
                new FieldMetadata("Lines", "Prepayment Tax Area Code", "Prepayment tax area code", FieldType.Text, false),
                new FieldMetadata("Lines", "Prepayment Tax Liable", "Prepayment tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Prepayment Tax Group Code", "Prepayment tax group code", FieldType.Text, false),
                new FieldMetadata("Lines", "Prepmt Amt to Deduct", "Prepayment amount to deduct", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt Amt Deducted", "Prepayment amount deducted", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Prepmt_ Amount Inv_ Incl_ VAT", "Prepayment amount invoiced including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amount Inv_ (LCY)", "Prepayment amount invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.Text, false),
                new FieldMetadata("Lines", "Prepmt_ VAT Amount Inv_ (LCY)", "Prepayment tax amount invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment VAT Difference", "Prepayment tax difference", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt VAT Diff_ to Deduct", "Prepayment tax difference to deduct", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt VAT Diff_ Deducted", "Prepayment tax difference deducted", FieldType.Currency, false),
                new FieldMetadata("Lines", "Outstanding Amt_ Ex_ VAT (LCY)", "Outstanding amount excluding tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "A_ Rcd_ Not Inv_ Ex_ VAT (LCY)", "Amount received not invoiced excluding tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, false),
                new FieldMetadata("Lines", "Job Line Type", "Job line type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(1, "Budget"), new FieldListItemMetadata(2, "Billable"), new FieldListItemMetadata(3, "Both budget and billable") } },
                new FieldMetadata("Lines", "Job Unit Price", "Job unit price", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Total Price", "Job title price", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Line Amount", "Job line amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Line Discount Amount", "Job line discount amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Line Discount _", "Job line discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Unit Price (LCY)", "Job unit price (local currency)", FieldType.Currency, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Total Price (LCY)", "Job total price (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Line Amount (LCY)", "Job line amount (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Line Disc_ Amount (LCY)", "Job line discount amount (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Job Currency Factor", "Job exchange rate", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Currency Code", "Job currency code", FieldType.Text, false),
                new FieldMetadata("Lines", "Job Planning Line No_", "Job planning line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Job Remaining Qty_", "Job remaining quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Job Remaining Qty_ (Base)", "Job remaining quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.Text, false),
                new FieldMetadata("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.Date, false),
                new FieldMetadata("Lines", "Prod_ Order No_", "", FieldType.Text, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.Text, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Outstanding Qty_ (Base)", "Outstaning quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Receive (Base)", "Quantity to receive (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Rcd_ Not Invoiced (Base)", "Quantity received not invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Received (Base)", "Quantity received (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "FA Posting Type", "PA posting type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(1, "Acquisition cost"), new FieldListItemMetadata(2, "Maintenance"), new FieldListItemMetadata(3, "Appreciation") } },
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.Text, false),
                new FieldMetadata("Lines", "Salvage Value", "Salvage value", FieldType.Currency, false),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Depr_ Acquisition Cost", "", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Maintenance Code", "Maintenance code", FieldType.Text, false),
                new FieldMetadata("Lines", "Insurance No_", "Insurance number", FieldType.Text, false),
                new FieldMetadata("Lines", "Budgeted FA No_", "", FieldType.Text, false),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.Text, false),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(1, "Customer"), new FieldListItemMetadata(2, "Vendor"), new FieldListItemMetadata(3, "Barcode") } },
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.Text, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.Text, false),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.Text, false),
                new FieldMetadata("Lines", "Special Order", "Special order", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Special Order Sales No_", "Special order sales number", FieldType.Text, false),
                new FieldMetadata("Lines", "Special Order Sales Line No_", "Special order sales line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Completely Received", "Completely received", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Requested Receipt Date", "Requested receipt date", FieldType.Date, false),
                new FieldMetadata("Lines", "Promised Receipt Date", "Promised receipt date", FieldType.Date, false),
                new FieldMetadata("Lines", "Inbound Whse_ Handling Time", "", FieldType.Text, false),
                new FieldMetadata("Lines", "Planned Receipt Date", "Planned receipt date", FieldType.Date, false),
                new FieldMetadata("Lines", "Order Date", "Order date", FieldType.Date, false),
                new FieldMetadata("Lines", "Allow Item Charge Assignment", "Allow item charge assignment", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Return Qty_ to Ship", "Return quantity to ship", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ to Ship (Base)", "Return quantity to ship (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ Shipped Not Invd_", "Return quantity shipped not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Ret_ Qty_ Shpd Not Invd_(Base)", "Return quantity shipped not invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Shpd_ Not Invd_", "Return shipped not invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Return Shpd_ Not Invd_ (LCY)", "Return shipped not invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Return Qty_ Shipped", "Return quantity shipped", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ Shipped (Base)", "Return quantity shipped (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Shipment No_", "Return shipment number", FieldType.Text, false),
                new FieldMetadata("Lines", "Return Shipment Line No_", "Return shipment line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text, false),
                new FieldMetadata("Lines", "Subtype", "Subtype", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(1, "Item - Inventory"), new FieldListItemMetadata(2, "Item - Service"), new FieldListItemMetadata(3, "Comment") } },
                new FieldMetadata("Lines", "Tax To Be Expensed", "Tax to be expensed", FieldType.Currency, false),
                new FieldMetadata("Lines", "Provincial Tax Area Code", "", FieldType.Text, false),
                new FieldMetadata("Lines", "IRS 1099 Liable", "1099 liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "GST_HST", "", FieldType.Text, false),
                new FieldMetadata("Lines", "Routing No_", "Routing number", FieldType.Text, false),
                new FieldMetadata("Lines", "Operation No_", "Operation number", FieldType.Text, false),
                new FieldMetadata("Lines", "Work Center No_", "Work center number", FieldType.Text, false),
                new FieldMetadata("Lines", "Finished", "Finished", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Prod_ Order Line No_", "", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Overhead Rate", "Overhead rate", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "MPS Order", "MPS order", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Planning Flexibility", "Planning flexibility", FieldType.List, false) { ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Unlimited"), new FieldListItemMetadata(1, "None") } },
                new FieldMetadata("Lines", "Safety Lead Time", "", FieldType.Text, false),
                new FieldMetadata("Lines", "Routing Reference No_", "Routing reference number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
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
                new FieldMetadata("Transactions", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
                new FieldMetadata("Transactions", "Due Date", "Due date", FieldType.Date, false),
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
                new FieldMetadata("Transactions", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text, false)
            };
            // Each dimension adds two fields, Code and Name, read from the dimension table whose
            // alias is the dimension's key. The dimension's value is used only to build the
            // labels. For a dimension whose value is "Department", the labels are "Department
            // code" and "Department name". These aliases exist only if GetTables received the same
            // keys from its own GetDimensions call.
            var dimensions = GetDimensions(company, service, credentials);
            // With no dimensions the loop adds nothing, and the result is just the fixed line and
            // header fields.
            foreach (var dimension in dimensions)
            {
                // Code and Name carry no summing setting, so they get FieldMetadata's default like
                // the other text fields.
                fields.Add(new FieldMetadata(dimension.Key, "Code", $"{dimension.Value} code", FieldType.Text, false));
                // Name is added right after Code for the same key, so each dimension contributes
                // an adjacent pair. Two dimensions add four entries: Code and Name for the first,
                // then Code and Name for the second. Interpolating a null Value yields an empty
                // string, so the labels become " code" and " name" rather than an exception.
                fields.Add(new FieldMetadata(dimension.Key, "Name", $"{dimension.Value} name", FieldType.Text, false));
            }
            // The order of the result is fixed: line fields, then header fields, then two fields
            // per dimension in the order GetDimensions yields them.
            return fields;
        }
    }
}
