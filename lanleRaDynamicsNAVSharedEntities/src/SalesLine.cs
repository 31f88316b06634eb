/*
 * Describes the sales line entity of a Dynamics NAV company database as two metadata lists.
 * GetTables gives the tables to query: the sales line table under the alias "Lines", the sales
 * header inner joined to it, and one left-joined table for each dimension that GetDimensions
 * returns. GetFields gives the columns: a long fixed list on "Lines", then a Code and a Name field
 * for each dimension, tagged with the same dimension key that GetTables passes when it adds that
 * dimension's table. Each method calls GetDimensions on its own with the same three arguments, so
 * the two lists match only while those calls return the same keys.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// The class keeps no fields of its own. Each call rebuilds both lists from scratch, so a
    /// result depends only on the arguments and on what the inherited GetDimensions and
    /// GetDimensionSql return for them.
    /// </summary>
    public class SalesLine : BaseEntity
    {
        /// <summary>
        /// Builds the join layout for a sales line query. The company, service and credentials
        /// arguments are used here only to look up dimensions. The company is never put into a
        /// table name, so the returned names keep the literal "{Company}" token as written. The
        /// method always returns at least two entries, and adds one more for each dimension key.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The first entry gets no join arguments, which makes it the base table that the
            // others attach to. The header names "Lines" as the table it joins to, and each
            // dimension table added below names "Lines" too. Nothing joins to "Header", so every
            // join hangs directly off the sales line table.
            List<TableMetadata> tables = new List<TableMetadata>()
            {
                new TableMetadata("{Company}$Sales Line")
                {
                    // Every join in this method and every fixed field in GetFields refers to this
                    // alias by its literal string. Renaming it means changing all of those strings
                    // together, or the joins and fields will name a table alias that no entry
                    // carries.
                    Alias = "Lines"
                },
                new TableMetadata("{Company}$Sales Header", "Lines", JoinMethod.Inner, new string[] { "No_", "Document No_", "Document Type", "Document Type" })
                {
                    // The header is inner joined, pairing "No_" with the line's "Document No_" and
                    // the document types. A line whose header row is missing drops out of the result.
                    Alias = "Header"
                },
            };

            // The key of each pair identifies a dimension. It is passed to GetDimensionSql and
            // into the table's constructor here, and GetFields later uses it as the table name of
            // that dimension's fields. The value is not used in this method; GetFields uses it
            // only as a label prefix. Dictionary keys are unique, so no two dimension tables get
            // the same key.
            Dictionary<string, string> dimensions = GetDimensions(company, service, credentials);
            // When the dictionary is empty, the loop is skipped and the list holds only the line
            // and header tables, so a company without dimensions still gets a working two-table
            // query.
            if (dimensions.Count > 0)
            {
                // Adds one table per dimension, after the header, in the order the dictionary
                // enumerates its pairs. For example, three dimensions give a list of five entries:
                // Lines, Header and the three dimension tables.
                foreach (KeyValuePair<string, string> dimension in dimensions)
                {
                    // The dimension table's source is whatever GetDimensionSql returns for the
                    // key. It is joined to "Lines" by pairing "Dimension Set ID" with the same
                    // column on the line, read the same way as the header join. Because the join
                    // is left rather than inner, a line with no matching row for a dimension is
                    // still returned, with that dimension's columns empty. A missing dimension
                    // value therefore never removes a sales line from the result, unlike a missing
                    // header.
                    tables.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Lines", JoinMethod.Left, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // The returned order is Lines, Header, then the dimension tables in enumeration order.
            return tables;
        }

        /// <summary>
        /// Returns every column the entity offers, each tagged with the alias of the table it comes
        /// from. The fixed sales line columns come first under "Lines", followed by two per
        /// dimension under the dimension key. These table names must stay equal to the aliases and
        /// keys used in GetTables, because that is the only thing linking a field to its table.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Every fixed entry uses the "Lines" alias, and none names "Header", so the header
            // join adds no columns and only affects which lines come back. Column names are
            // written the way the table stores them, with underscores where the labels show a
            // percent sign or a spelled-out word; for example, "VAT _" is labelled "Tax %" and
            // "Qty_ to Ship" is labelled "Quantity to ship". SummaryMethod is set as a string
            // through Enum.GetName, which for SummaryMethod.Sum gives "Sum". It is set only on
            // some Percent, Int and Decimal fields, and on no Currency field in this list. The
            // other fields leave it unset here.
            List<FieldMetadata> fields = new List<FieldMetadata>()
            {
                new FieldMetadata("Lines", "Document Type", "Document type", FieldType.List, false)
                {
                    // A List field's items map the integer stored in the column to the label shown
                    // for it. For example, a line whose "Document Type" holds 3 displays
                    // "Credit_Memo". A stored number with no item has no label here: the line
                    // "Type" list starts at 1, so 0 has no entry, and "IC Partner Ref_ Type" skips
                    // 3 and 4. "VAT Calculation Type" and "Prepmt_ VAT Calc_ Type" each build
                    // their own copy of the same four items, so changing one list does not change
                    // the other.
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0,"Quote"),
                        new FieldListItemMetadata(1,"Order"),
                        new FieldListItemMetadata(2,"Invoice"),
                        new FieldListItemMetadata(3,"Credit_Memo"),
                        new FieldListItemMetadata(4,"Blanket_Order"),
                        new FieldListItemMetadata(5,"Return_Order")
                    }
                },
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.String, false),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Int, false),
                new FieldMetadata("Lines", "Sell-to Customer No_", "Sell to customer number", FieldType.String, false),
                new FieldMetadata("Lines", "Type", "Line type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1,"G/L account"),
                        new FieldListItemMetadata(2,"Item"),
                        new FieldListItemMetadata(3,"Resource"),
                        new FieldListItemMetadata(4,"Fixed asset"),
                        new FieldListItemMetadata(5,"Charge (Item)")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.String, false),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.String, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Shipment Date", "Shipment date", FieldType.Date, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.String, false),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.String, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Currency, false),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percent, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false),
                new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.String, false),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.String, false),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.String, false),
                new FieldMetadata("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity Shipped", "Quantity shipped", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.String, false),
                new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.Int, false),
                new FieldMetadata("Lines", "Profit _", "Profit %", FieldType.Percent, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.String, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Purchase Order No_", "Purchase number order", FieldType.String, false),
                new FieldMetadata("Lines", "Purch_ Order Line No_", "Purchase number line order", FieldType.String, false),
                new FieldMetadata("Lines", "Drop Shipment", "Drop shipment", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0,"Normal"),
                        new FieldListItemMetadata(1,"Reverse charge"),
                        new FieldListItemMetadata(2,"Full"),
                        new FieldListItemMetadata(3,"Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.String, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.String, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.String, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.String, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Category", "Tax category", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.String, false),
                new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Shipped Not Inv_ (LCY) No VAT", "Shipped not invoiced (local currency) no tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.String, false),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Currency, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency, false),
                new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.String, false),
                new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1,"G/L account"),
                        new FieldListItemMetadata(2,"Item"),
                        new FieldListItemMetadata(5,"Charge (Item)"),
                        new FieldListItemMetadata(6,"Cross reference"),
                        new FieldListItemMetadata(7,"Common item number"),
                        new FieldListItemMetadata(8,"Vendor item number")
                    }
                },
                new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.String, false),
                new FieldMetadata("Lines", "Prepayment _", "Prepayment %", FieldType.Percent, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Prepmt_ Line Amount", "Prepayment line amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amt_ Inv_", "Prepayment amount invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amt_ Incl_ VAT", "Prepayment amount including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment Amount", "Prepayment amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ VAT Base Amt_", "Prepayment tax base amount", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment VAT _", "Prepayment tax %", FieldType.Percent, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Prepmt_ VAT Calc_ Type", "Prepayment tax calculation type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0,"Normal"),
                        new FieldListItemMetadata(1,"Reverse charge"),
                        new FieldListItemMetadata(2,"Full"),
                        new FieldListItemMetadata(3,"Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Prepayment VAT Identifier", "Prepayment tax identifier", FieldType.String, false),
                new FieldMetadata("Lines", "Prepayment Tax Area Code", "Prepayment tax area code", FieldType.String, false),
                new FieldMetadata("Lines", "Prepayment Tax Liable", "Prepayment tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Prepayment Tax Group Code", "Prepayment tax group code", FieldType.String, false),
                new FieldMetadata("Lines", "Prepmt Amt to Deduct", "Prepayment amount to deduct", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt Amt Deducted", "Prepayment amount deducted", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Prepmt_ Amount Inv_ Incl_ VAT", "Prepayment amount invoiced including tax", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt_ Amount Inv_ (LCY)", "Prepayment amount invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.String, false),
                new FieldMetadata("Lines", "Prepmt_ VAT Amount Inv_ (LCY)", "Prepayment tax amount invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepayment VAT Difference", "Prepayment tax difference", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt VAT Diff_ to Deduct", "Prepayment tax difference to deduct", FieldType.Currency, false),
                new FieldMetadata("Lines", "Prepmt VAT Diff_ Deducted", "Prepayment tax difference deducted", FieldType.Currency, false),
                new FieldMetadata("Lines", "Line Discount Calculation", "Line discount calculation", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0,"None"),
                        new FieldListItemMetadata(1,"Percentage"),
                        new FieldListItemMetadata(2,"Amount")
                    }
                },
                new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Qty_ to Assemble to Order", "Quantity to assemble to order", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Asm_ to Order (Base)", "Quantity to assemble to order (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.String, false),
                new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.String, false),
                new FieldMetadata("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.Date, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.String, false),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.String, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Planned", "Planned", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Outstanding Qty_ (Base)", "Outstanding quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Ship (Base)", "Quantity to ship (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invd_ (Base)", "Quantity shipped not invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Shipped (Base)", "Quantity shipped (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.String, false),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.String, false),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.String, false),
                new FieldMetadata("Lines", "Out-of-Stock Substitution", "Out-of-stock substitution", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Originally Ordered No_", "Originally ordered number", FieldType.String, false),
                new FieldMetadata("Lines", "Originally Ordered Var_ Code", "Originally ordered variant code", FieldType.String, false),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.String, false),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.String, false),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1,"Customer"),
                        new FieldListItemMetadata(2,"Vendor"),
                        new FieldListItemMetadata(3,"Barcode")
                    }
                },
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.String, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.String, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.String, false),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.String, false),
                new FieldMetadata("Lines", "Special Order", "Special order", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Special Order Purchase No_", "Special order purchase number", FieldType.String, false),
                new FieldMetadata("Lines", "Special Order Purch_ Line No_", "Special order purchase line number", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Completely Shipped", "Completely shipped", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Requested Delivery Date", "Requested delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Promised Delivery Date", "Promised delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Shipping Time", "Shipping time", FieldType.DateFormula, false),
                new FieldMetadata("Lines", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.String, false),
                new FieldMetadata("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Planned Shipment Date", "Planned shipment date", FieldType.Date, false),
                new FieldMetadata("Lines", "Shipping Agent Code", "Shipping agent code", FieldType.String, false),
                new FieldMetadata("Lines", "Shipping Agent Service Code", "Shipping agent service code", FieldType.String, false),
                new FieldMetadata("Lines", "Allow Item Charge Assignment", "Allow item charge assignment", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Return Qty_ to Receive", "Return quantity to receive", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ to Receive (Base)", "Return quantity to receive (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ Rcd_ Not Invd_", "Return quantity received not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Ret_ Qty_ Rcd_ Not Invd_(Base)", "Return quantity received not invoiced (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_", "Return received not invoiced", FieldType.Currency, false),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_ (LCY)", "Return received not invoiced (local currency)", FieldType.Currency, false),
                new FieldMetadata("Lines", "Return Qty_ Received", "Return quantity received", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ Received (Base)", "Return quantity received (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "BOM Item No_", "BOM item number", FieldType.String, false),
                new FieldMetadata("Lines", "Return Receipt No_", "Return receipt number", FieldType.String, false),
                new FieldMetadata("Lines", "Return Receipt Line No_", "Return receipt line number", FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Return Reason Code", "Return readon code", FieldType.String, false),
                new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.String, false),
                new FieldMetadata("Lines", "Subtype", "Subtype", FieldType.String, false),
                new FieldMetadata("Lines", "Price description", "Price description", FieldType.String, false),
                new FieldMetadata("Lines", "Package Tracking No_", "Package tracking number", FieldType.String, false),
            };

            // Calls GetDimensions again instead of reusing the result from GetTables, so the extra
            // fields match the extra tables only if both calls return the same keys. When the
            // dictionary is empty, the loop adds nothing and only the fixed "Lines" columns are
            // returned. Each pair adds exactly two fields, so three dimensions add six fields at
            // the end of the list.
            foreach (KeyValuePair<string, string> dimension in GetDimensions(company, service, credentials))
            {
                // The table name is the dimension key, which is the same key that GetTables passes
                // when it adds that dimension's table. The label takes the dictionary value as its
                // prefix: for a pair whose value is "Area", this field is labelled "Area code" and
                // reads the "Code" column of that dimension's table.
                fields.Add(new FieldMetadata(dimension.Key, "Code", $"{dimension.Value} code", FieldType.String, false));
                // The name field is built the same way from the same pair, so the same example
                // gives "Area name". Both fields are typed as String and get no SummaryMethod.
                fields.Add(new FieldMetadata(dimension.Key, "Name", $"{dimension.Value} name", FieldType.String, false));
            }

            // The returned order is the fixed "Lines" columns in their declared order, then each
            // dimension's Code and Name pair in the order the dictionary enumerates them.
            return fields;
        }
    }
}
