/*
 * Describes one item table to a generic metadata layer. GetTables names the source table and gives
 * it the alias "Items". GetFields lists that table's columns, each with the same alias, a display
 * label and a FieldType, and for enum columns the stored codes mapped to their labels. The two
 * lists are joined only by the alias string, so the alias set in GetTables and the first argument
 * of every FieldMetadata must stay identical. The class keeps no state, and both methods build new
 * lists on each call whose content does not depend on the arguments given.
 */
using lanleRa.Microservice.Shared.Entities;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Item supplies its metadata only through the two BaseEntity overrides below. It declares no
    /// fields or constructor of its own, so every instance returns lists with the same content.
    /// </summary>
    public class Item : BaseEntity
    {
        /// <summary>
        /// Returns a one-element list describing the single table behind this entity. The company,
        /// service and credentials arguments are not read, so the result is the same for every
        /// company. Because nothing here dereferences them, null arguments raise no exception
        /// inside this method. A new list and TableMetadata are created per call, so a caller that
        /// edits the result does not change what later calls return.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The table name is an ordinary string literal, not an interpolated one. As a result,
            // "{Company}" stays in the name as literal text with its braces, followed by "$Item",
            // and the company argument is not substituted here. For a call with company "X", the
            // name produced is still "{Company}$Item".
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$Item")
                {
                    // "Items" is the key the field list refers back to: every FieldMetadata in
                    // GetFields passes "Items" as its first argument. If the alias is renamed here
                    // without changing all of those entries, the fields would name an alias that
                    // this list no longer defines.
                    Alias = "Items"
                }
            };
        }

        /// <summary>
        /// Returns the column catalogue for the table aliased "Items". Like GetTables, it reads
        /// none of its arguments and builds fresh objects on each call. Every entry passes "Items",
        /// the stored column name, a display label, a FieldType and false as its last argument.
        /// Enum columns add ListItems, and many numeric columns add SummaryMethod. Column names are
        /// written as stored, with "_" where the label shows ".", "%" or "/": for example, "Profit
        /// _" is labelled "Profit %" and "Country_Region of Origin Code" is labelled
        /// "Country/region of origin code". Matching must therefore use the second string, not the
        /// label.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each enum entry maps a stored long code to a label; for example, "Costing Method"
            // maps 3 to "Average" and 4 to "Standard". Most lists start at 0 and rise by one, but
            // "Reordering Policy" lists only codes 1 to 4, so a stored 0 has no label there.
            // SummaryMethod is set with nameof, which yields the string "None". It is set on most
            // Decimal, Int and Percent columns, but numeric columns such as "Budget Quantity",
            // "Budgeted Amount", "Lot Size", "Rounding Precision" and "Low-Level Code" keep the
            // FieldMetadata default. Last-modified date and time are separate columns, typed Date
            // and Time.
            return new List<FieldMetadata>
            {
                new FieldMetadata("Items", "No_", "Item number", FieldType.String, false),
                new FieldMetadata("Items", "No_ 2", "Item number 2", FieldType.String, false),
                new FieldMetadata("Items", "Description", "Description", FieldType.String, false),
                new FieldMetadata("Items", "Description 2", "Description 2", FieldType.String, false),
                new FieldMetadata("Items", "Base Unit of Measure", "Base unit of measure", FieldType.String, false),
                new FieldMetadata("Items", "Price Unit Conversion", "Price unit conversion", FieldType.String, false),
                new FieldMetadata("Items", "Type", "Type", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Inventory"),
                        new FieldListItemMetadata(1L, "Service"),
                        new FieldListItemMetadata(2L, "Non-inventory")
                    }
                },
                new FieldMetadata("Items", "Inventory Posting Group", "Inventory posting group", FieldType.String, false),
                new FieldMetadata("Items", "Shelf No_", "Shelf number", FieldType.String, false),
                new FieldMetadata("Items", "Item Disc_ Group", "Item discount group", FieldType.String, false),
                new FieldMetadata("Items", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Items", "Statistics Group", "Statistics group", FieldType.String, false),
                new FieldMetadata("Items", "Commission Group", "Commission group", FieldType.String, false),
                new FieldMetadata("Items", "Unit Price", "Unit price", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Price_Profit Calculation", "Price/profit calculation", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Profit = Price - Cost"),
                        new FieldListItemMetadata(1L, "Price = Cost + Profit"),
                        new FieldListItemMetadata(2L, "No relationship")
                    }
                },
                new FieldMetadata("Items", "Profit _", "Profit %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Costing Method", "Costing method", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "FIFO"),
                        new FieldListItemMetadata(1L, "LIFO"),
                        new FieldListItemMetadata(2L, "Specific"),
                        new FieldListItemMetadata(3L, "Average"),
                        new FieldListItemMetadata(4L, "Standard")
                    }
                },
                new FieldMetadata("Items", "Unit Cost", "Unit cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Standard Cost", "Standard cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Last Direct Cost", "Last direct cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Indirect Cost _", "Indirect cost %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Cost is Adjusted", "Cost is adjusted", FieldType.Boolean, false),
                new FieldMetadata("Items", "Allow Online Adjustment", "Allow online adjustment", FieldType.Boolean, false),
                new FieldMetadata("Items", "Vendor No_", "Vendor number", FieldType.String, false),
                new FieldMetadata("Items", "Vendor Item No_", "Vendor item number", FieldType.String, false),
                new FieldMetadata("Items", "Reorder Point", "Reorder point", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Maximum Inventory", "Maximum inventory", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Reorder Quantity", "Reorder quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Alternative Item No_", "Alternative item number", FieldType.String, false),
                new FieldMetadata("Items", "Unit List Price", "Unit list price", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Duty Due _", "Duty due %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Duty Code", "Duty code", FieldType.String, false),
                new FieldMetadata("Items", "Gross Weight", "Gross weight", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Net Weight", "Net weight", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Units per Parcel", "Units per parcel", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Unit Volume", "Unit volume", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Durability", "Durability", FieldType.String, false),
                new FieldMetadata("Items", "Freight Type", "Freight type", FieldType.String, false),
                new FieldMetadata("Items", "Tariff No_", "Tariff number", FieldType.String, false),
                new FieldMetadata("Items", "Duty Unit Conversion", "Duty unit conversion", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Country_Region Purchased Code", "Country/region purchased code", FieldType.String, false),
                new FieldMetadata("Items", "Budget Quantity", "Budget quantity", FieldType.Int, false),
                new FieldMetadata("Items", "Budgeted Amount", "Budgeted amount", FieldType.Decimal, false),
                new FieldMetadata("Items", "Budget Profit", "Budget profit", FieldType.Decimal, false),
                new FieldMetadata("Items", "Blocked", "Blocked", FieldType.Boolean, false),
                new FieldMetadata("Items", "Block Reason", "Block reason", FieldType.String, false),
                new FieldMetadata("Items", "Last Date Modified", "Last modified date", FieldType.Date, false),
                new FieldMetadata("Items", "Last Time Modified", "Last modified time", FieldType.Time, false),
                new FieldMetadata("Items", "Price Includes VAT", "Prices include tax", FieldType.Boolean, false),
                new FieldMetadata("Items", "VAT Bus_ Posting Gr_ (Price)", "Tax business posting group (price)", FieldType.String, false),
                new FieldMetadata("Items", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
                new FieldMetadata("Items", "Country_Region of Origin Code", "Country/region of origin code", FieldType.String, false),
                new FieldMetadata("Items", "Automatic Ext_ Texts", "Automatic ext. texts", FieldType.Boolean, false),
                new FieldMetadata("Items", "Tax Group Code", "Tax group code", FieldType.String, false),
                new FieldMetadata("Items", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
                new FieldMetadata("Items", "Reserve", "Reserve", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Never"),
                        new FieldListItemMetadata(1L, "Optional"),
                        new FieldListItemMetadata(2L, "Always")
                    }
                },
                new FieldMetadata("Items", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
                new FieldMetadata("Items", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
                new FieldMetadata("Items", "Stockout Warning", "Stockout warning", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Default"),
                        new FieldListItemMetadata(1L, "No"),
                        new FieldListItemMetadata(2L, "Yes")
                    }
                },
                new FieldMetadata("Items", "Prevent Negative Inventory", "Prevent negative inventory", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Default"),
                        new FieldListItemMetadata(1L, "No"),
                        new FieldListItemMetadata(2L, "Yes")
                    }
                },
                new FieldMetadata("Items", "Application Wksh_ User ID", "", FieldType.String, false),
                new FieldMetadata("Items", "Assembly Policy", "Assembly policy", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Assemble-to-Stock"),
                        new FieldListItemMetadata(1L, "Assemble-to-Order")
                    }
                },
                new FieldMetadata("Items", "GTIN", "GTIN", FieldType.String, false),
                new FieldMetadata("Items", "Default Deferral Template Code", "Default deferral template code", FieldType.String, false),
                new FieldMetadata("Items", "Low-Level Code", "Low level code", FieldType.Short, false),
                new FieldMetadata("Items", "Lot Size", "Lot size", FieldType.Int, false),
                new FieldMetadata("Items", "Serial Nos_", "Serial numbers", FieldType.Boolean, false),
                new FieldMetadata("Items", "Last Unit Cost Calc_ Date", "Last unit cost calculation date", FieldType.Date, false),
                new FieldMetadata("Items", "Rolled-up Material Cost", "Rolled up material cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Rolled-up Capacity Cost", "Rolled up capacity cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Scrap _", "Scrap %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Inventory Value Zero", "Inventory value zero", FieldType.Boolean, false),
                new FieldMetadata("Items", "Discrete Order Quantity", "Discrete order quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Minimum Order Quantity", "Minimum order quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Maximum Order Quantity", "Maximum order quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Safety Stock Quantity", "Safety stock quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Order Multiple", "Order multiple", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Safety Lead Time", "Safety lead time", FieldType.String, false),
                new FieldMetadata("Items", "Flushing Method", "Flushing method", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Manual"),
                        new FieldListItemMetadata(1L, "Forward"),
                        new FieldListItemMetadata(2L, "Backward"),
                        new FieldListItemMetadata(3L, "Pick + Forward"),
                        new FieldListItemMetadata(4L, "Pick + Backward")
                    }
                },
                new FieldMetadata("Items", "Replenishment System", "Replenishment system", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Purchase"),
                        new FieldListItemMetadata(1L, "Production order"),
                        new FieldListItemMetadata(2L, "Transfer"),
                        new FieldListItemMetadata(3L, "Assembly")
                    }
                },
                new FieldMetadata("Items", "Rounding Precision", "Rounding precision", FieldType.Int, false),
                new FieldMetadata("Items", "Sales Unit of Measure", "Sales unit of measure", FieldType.String, false),
                new FieldMetadata("Items", "Purch_ Unit of Measure", "Purchase unit of measure", FieldType.String, false),
                new FieldMetadata("Items", "Time Bucket", "Time bucket", FieldType.String, false),
                new FieldMetadata("Items", "Reordering Policy", "Reordering policy", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1L, "Fixed reorder quantity"),
                        new FieldListItemMetadata(2L, "Maximum quantity"),
                        new FieldListItemMetadata(3L, "Order"),
                        new FieldListItemMetadata(4L, "Lot for lot")
                    }
                },
                new FieldMetadata("Items", "Include Inventory", "Include inventory", FieldType.Boolean, false),
                new FieldMetadata("Items", "Manufacturing Policy", "Manufacturing policy", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Make to stock"),
                        new FieldListItemMetadata(1L, "Make to order")
                    }
                },
                new FieldMetadata("Items", "Rescheduling Period", "Rescheduling period", FieldType.String, false),
                new FieldMetadata("Items", "Lot Accumulation Period", "Lot accumulation period", FieldType.String, false),
                new FieldMetadata("Items", "Dampener Period", "Dampener period", FieldType.String, false),
                new FieldMetadata("Items", "Dampener Quantity", "Dampener quantity", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Overflow Level", "Overflow level", FieldType.Int, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Manufacturer Code", "Manufacturer code", FieldType.String, false),
                new FieldMetadata("Items", "Item Category Code", "Item category code", FieldType.String, false),
                new FieldMetadata("Items", "Created From Nonstock Item", "Created from nonstock item", FieldType.Boolean, false),
                new FieldMetadata("Items", "Product Group Code", "Product group code", FieldType.String, false),
                new FieldMetadata("Items", "Service Item Group", "Service item code", FieldType.String, false),
                new FieldMetadata("Items", "Item Tracking Code", "Item tracking code", FieldType.String, false),
                new FieldMetadata("Items", "Lot Nos_", "Lot numbers", FieldType.String, false),
                new FieldMetadata("Items", "Expiration Calculation", "Expiration calculation", FieldType.String, false),
                new FieldMetadata("Items", "Warehouse Class Code", "Warehouse class code", FieldType.String, false),
                new FieldMetadata("Items", "Special Equipment Code", "Special equipment code", FieldType.String, false),
                new FieldMetadata("Items", "Put-away Template Code", "Put-away template code", FieldType.String, false),
                new FieldMetadata("Items", "Put-away Unit of Measure Code", "Put-away unit of measure code", FieldType.String, false),
                new FieldMetadata("Items", "Phys Invt Counting Period Code", "Physical inventory counting period code", FieldType.String, false),
                new FieldMetadata("Items", "Last Counting Period Update", "Last counting period update", FieldType.Date, false),
                new FieldMetadata("Items", "Use Cross-Docking", "Use cross docking", FieldType.Boolean, false),
                new FieldMetadata("Items", "Next Counting Start Date", "Next counting start date", FieldType.Date, false),
                new FieldMetadata("Items", "Next Counting End Date", "Next counting end date", FieldType.Date, false),
                new FieldMetadata("Items", "Id", "ID", FieldType.SystemId, false),
                new FieldMetadata("Items", "Unit of Measure Id", "Unit of measure ID", FieldType.SystemId, false),
                new FieldMetadata("Items", "Tax Group Id", "Tax group ID", FieldType.SystemId, false),
                new FieldMetadata("Items", "Duty Class", "Duty class", FieldType.String, false),
                new FieldMetadata("Items", "Has Sales Forecast", "Has sales forecast", FieldType.Boolean, false),
                new FieldMetadata("Items", "SAT Item Classification", "SAT item classification", FieldType.String, false),
                new FieldMetadata("Items", "Routing No_", "Routing number", FieldType.String, false),
                new FieldMetadata("Items", "Production BOM No_", "Production BOM number", FieldType.String, false),
                new FieldMetadata("Items", "Single-Level Material Cost", "Single-level material cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Single-Level Capacity Cost", "Single-level capacity cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Single-Level Subcontrd_ Cost", "Single-level subctracted cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Single-Level Cap_ Ovhd Cost", "Single-level capacity overhead cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Single-Level Mfg_ Ovhd Cost", "Single-level manufacturing overhead cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Overhead Rate", "Overhead rate", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Rolled-up Subcontracted Cost", "Rolled-up subcontracted cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Rolled-up Mfg_ Ovhd Cost", "Rolled-up manufacturing overhead cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Rolled-up Cap_ Overhead Cost", "Rolled-up capacity overhead cost", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Items", "Order Tracking Policy", "Order tracking policy", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "None"),
                        new FieldListItemMetadata(1L, "Tracking only"),
                        new FieldListItemMetadata(2L, "Tracking and action msg")
                    }
                },
                new FieldMetadata("Items", "Critical", "Critical", FieldType.Boolean, false),
                new FieldMetadata("Items", "Common Item No_", "Common item number", FieldType.String, false)
            };
        }
    }
}
