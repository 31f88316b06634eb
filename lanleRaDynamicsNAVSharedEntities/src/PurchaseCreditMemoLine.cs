/*
 * Describes posted purchase credit memo lines to a metadata-driven query layer as two parallel
 * catalogs: the tables to read and the fields that can be selected from them. The base table is
 * registered under the alias "Lines", and every field in the static list points at that alias.
 * Both methods call GetDimensions with the same arguments and use each dimension's Key as a table
 * alias. Each dimension therefore gets one joined table in GetTables and a matching Code/Name
 * field pair in GetFields. The two catalogs only line up if GetDimensions returns the same set on
 * both calls.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Helpers;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Entity metadata for purchase credit memo lines; it holds no state of its own, so each call
    /// rebuilds its lists from the shared dimension lookup in BaseEntity.
    /// </summary>
    public class PurchaseCreditMemoLine : BaseEntity
    {
        /// <summary>
        /// Builds the table list with the line table first, followed by one inner-joined table per
        /// dimension. The company, service and credentials arguments are only forwarded to
        /// GetDimensions, which decides how many extra tables appear.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The table name keeps a literal "{Company}" token instead of the company argument.
            // The "Lines" alias is the name every field in GetFields and every dimension join
            // refers back to, so renaming it means changing all of those references together.
            var tables = new List<TableMetadata> {
                new TableMetadata("{Company}$Purch_ Cr_ Memo Line"){Alias="Lines"}
            };

            // The dimension lookup is repeated in GetFields rather than shared. If it returns an
            // empty collection, the result holds only the line table.
            var dimensions = GetDimensions(company, service, credentials);
            // With no dimensions the loop would not run anyway, so this guard does not change the
            // result. It only makes the empty case explicit.
            if (dimensions.Count > 0)
            {
                foreach (var dimension in dimensions)
                {
                    // Each dimension becomes a table built from the SQL text GetDimensionSql
                    // returns for its Key. That Key also serves as its alias, and it is joined to
                    // "Lines" on "Dimension Set ID" on both sides. Because the join is inner, a
                    // line with no row in a dimension's query does not match that table. So adding
                    // a dimension can shrink the row set, not only widen it. Two dimensions with
                    // the same Key would produce two tables under one alias.
                    tables.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Lines", JoinMethod.Inner, "Dimension Set ID", "Dimension Set ID"));
                }
            }

            // Order matters to readers of this list: the parent alias "Lines" is always at index
            // 0, ahead of any join that names it as a parent.
            return tables;
        }

        /// <summary>
        /// Builds the selectable field catalog. The list is a fixed set of columns from the "Lines"
        /// table, followed by two text fields per dimension. The table alias passed to each
        /// FieldMetadata must match an alias produced by GetTables. Each column name must match the
        /// stored column spelling exactly, including the underscores in names such as "No_" and
        /// "VAT _". A mismatch in either would point a field at a table or column the query does
        /// not have.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry carries the table alias, the column name, a display caption and a
            // FieldType. Identifiers, line numbers, percentages, unit prices, weights and factors
            // set SummaryMethod to the string name of SummaryMethod.None (that is, "None"),
            // because adding them across rows gives no meaningful total. Entries without it keep
            // whatever default FieldMetadata assigns. List fields map stored integer option values
            // to labels. Only the listed values get a label, so for example "IC Partner Ref_ Type"
            // labels 1, 2, 5, 6, 7 and 8, and other stored values have none here.
            var fields = new List<FieldMetadata> {
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text),
                new FieldMetadata("Lines", "Type", "Type", FieldType.List){ ListItems = new List<FieldListItemMetadata>{
                    new FieldListItemMetadata(1, "G/L account"),
                    new FieldListItemMetadata(2, "Item"),
                    new FieldListItemMetadata(3, "Resource"),
                    new FieldListItemMetadata(4, "Fixed asset"),
                    new FieldListItemMetadata(5, "Charge (Item)")
                }},
                new FieldMetadata("Lines", "No_", "Number", FieldType.Text),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text),
                new FieldMetadata("Lines", "Expected Receipt Date", "Expected receipt date", FieldType.Date),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal),
                new FieldMetadata("Lines", "Direct Unit Cost", "Direct unit cost", FieldType.Currency),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency),
                new FieldMetadata("Lines", "VAT _", "Tax percentage", FieldType.Percentage){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency),
                new FieldMetadata("Lines", "Unit Price (LCY)", "Unit price", FieldType.Currency){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text),
                new FieldMetadata("Lines", "Indirect Cost _", "Indirect cost %", FieldType.Percentage){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency),
                new FieldMetadata("Lines", "Vendor Item No_", "Vendor item number", FieldType.Text),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.List){ ListItems = new List<FieldListItemMetadata>{
                    new FieldListItemMetadata(0, "Normal"),
                    new FieldListItemMetadata(1, "Reverse charge"),
                    new FieldListItemMetadata(2, "Full"),
                    new FieldListItemMetadata(3, "Sales tax")
                }},
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Entry Point", "Entry point", FieldType.Text),
                new FieldMetadata("Lines", "Area", "Area", FieldType.Text),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text),
                new FieldMetadata("Lines", "Use Tax", "Use tax", FieldType.Boolean),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.Text),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Currency),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text),
                new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC parter reference type", FieldType.List){ ListItems = new List<FieldListItemMetadata>{
                    new FieldListItemMetadata(1, "G/L account"),
                    new FieldListItemMetadata(2, "Item"),
                    new FieldListItemMetadata(5, "Charge (Item)"),
                    new FieldListItemMetadata(6, "Cross reference"),
                    new FieldListItemMetadata(7, "Common item number"),
                    new FieldListItemMetadata(8, "Vendor item number")
                }},
                new FieldMetadata("Lines", "IC Partner Reference", "IC parter reference", FieldType.Text),
                new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.Boolean),
                new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.Text),
                new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date),
                new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text),
                new FieldMetadata("Lines", "Job Line Type", "Job line type", FieldType.List){ ListItems = new List<FieldListItemMetadata>{
                    new FieldListItemMetadata(1, "Budget"),
                    new FieldListItemMetadata(2, "Billable"),
                    new FieldListItemMetadata(3, "Both budget and billable")
                }},
                new FieldMetadata("Lines", "Job Unit Price", "Job unit price", FieldType.Currency){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Job Total Price", "Job total price", FieldType.Currency),
                new FieldMetadata("Lines", "Job Line Amount", "Job line amount", FieldType.Currency),
                new FieldMetadata("Lines", "Job Line Discount Amount", "Job line discount amount", FieldType.Currency),
                new FieldMetadata("Lines", "Job Line Discount _", "Job line discount %", FieldType.Percentage){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Job Unit Price (LCY)", "Job unit price (local currency)", FieldType.Currency),
                new FieldMetadata("Lines", "Job Total Price (LCY)", "Job total price (local currency)", FieldType.Currency),
                new FieldMetadata("Lines", "Job Line Amount (LCY)", "Job line amount (local currency)", FieldType.Currency),
                new FieldMetadata("Lines", "Job Line Disc_ Amount (LCY)", "Job line discount amount (local currency)", FieldType.Currency),
                new FieldMetadata("Lines", "Job Currency Factor", "Job exchange rate", FieldType.Decimal),
                new FieldMetadata("Lines", "Job Currency Code", "Job currency code", FieldType.Text),
                new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.Text),
                new FieldMetadata("Lines", "Prod_ Order No_", "", FieldType.Text),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.Text),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date),
                new FieldMetadata("Lines", "FA Posting Type", "FA posting type", FieldType.List),
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.Text),
                new FieldMetadata("Lines", "Salvage Value", "Salvage value", FieldType.Currency),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "", FieldType.Date),
                new FieldMetadata("Lines", "Depr_ Acquisition Cost", "", FieldType.Text),
                new FieldMetadata("Lines", "Maintenance Code", "Maintenance code", FieldType.Text),
                new FieldMetadata("Lines", "Insurance No_", "Insurance code", FieldType.Text),
                new FieldMetadata("Lines", "Budgeted FA No_", "", FieldType.Text),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.Text),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.Boolean),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.Text),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.Text),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.List){ ListItems = new List<FieldListItemMetadata>{
                    new FieldListItemMetadata(1, "Customer"),
                    new FieldListItemMetadata(2, "Vendor"),
                    new FieldListItemMetadata(3, "Barcode"),
                }},
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.Text),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.Text),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.Text),
                new FieldMetadata("Lines", "Return Shipment No_", "Return shipment number", FieldType.Text),
                new FieldMetadata("Lines", "Return Shipment Line No_", "Return shipment line number", FieldType.Number){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text),
                new FieldMetadata("Lines", "Provincial Tax Area Code", "", FieldType.Text),
                new FieldMetadata("Lines", "IRS 1099 Liable", "1099 liable", FieldType.Boolean),
            };

            // A second call with the same arguments as in GetTables. The aliases used below only
            // resolve if this returns the same keys that produced the joined tables.
            var dimensions = GetDimensions(company, service, credentials);
            // Every dimension adds exactly two fields, so the catalog length is the static count
            // plus twice the dimension count. An empty collection leaves only the static list.
            foreach (var dimension in dimensions)
            {
                // The Key becomes the table alias and the Value becomes the caption prefix. For
                // example, an entry with Key "DEPT" and Value "Department" yields the field
                // DEPT.Code captioned "Department code". The column names "Code" and "Name" are
                // fixed, so each dimension's SQL from GetDimensionSql has to expose columns with
                // those names for the fields to resolve.
                fields.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code", FieldType.Text));
                // Pairs with the Code field above under the same alias. With the example entry
                // this gives DEPT.Name captioned "Department name", so each dimension offers both
                // its code and its readable name for selection.
                fields.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name", FieldType.Text));
            }

            // Static fields come first in their declared order, followed by dimension fields in
            // the order GetDimensions enumerates them.
            return fields;
        }
    }
}
