/*
 * Describes the posted sales invoice line entity in two parts. GetTables builds a join tree rooted
 * at the company's Sales Invoice Line table, aliased "Lines". It inner-joins the invoice header
 * and left-joins lookup tables for item, vendor, G/L account, fixed asset, resource, currency,
 * salesperson and location. GetFields lists the columns offered from those tables, each tagged
 * with the alias of the table it comes from. Every alias used in GetFields must therefore be
 * declared in GetTables, and the two methods have to change together. A few columns are added only
 * when GetColumnSet reports them in the company's own table, so optional columns are not offered
 * where the table lacks them.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The key given to the attribute is the same string that GetEntityMetadata passes as the
    /// entity's first argument.
    /// </summary>
    [Entity("posted-sales-invoice-line")]
    public class PostedSalesInvoiceLine: BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // Nothing here is awaited, so the metadata is wrapped in an already-completed task.
            return Task.FromResult(new EntityMetadata("posted-sales-invoice-line", "Posted sales invoice lines", true));
        }

        /// <summary>
        /// The table names carry a literal "{Company}" token instead of the company argument. That
        /// argument, together with service and credentials, is used only in the AddDimensionTables
        /// call.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Only the first entry names no parent; every later entry names a parent alias that
            // appears earlier in the list ("Lines", "Header" or "Item"). Header is an inner join
            // on header No_ = line Document No_, so a line without a matching header drops out of
            // the result. The Item, G/L Account, Resource and Fixed Asset tables are each wrapped
            // in a Script that adds a constant Join Type column (2, 1, 3 and 4). They join on No_
            // plus Join Type = the line's Type, so only the table matching the line's type can
            // match. For example, a line with No_ "1000" and Type 2 picks up the item "1000" and
            // never a G/L account also numbered "1000". Lines of Type 0 or 5 match none of the
            // four, so those lookup columns come back null. The vendor hangs off Item through a
            // left join, so it is null for every line that is not an item.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Sales Invoice Line")
                {
                    // "Lines" is the alias that the joins above, the dimension tables and most
                    // fields in GetFields refer to.
                    Alias = "Lines",
                },
                new TableMetadata("{Company}$Sales Invoice Header", "Lines", JoinMethod.InnerJoin)
                {
                    Alias = "Header",
                    JoinFields = new Dictionary<string, string>
                    {
                        { "No_", "Document No_" }
                    }
                },
                // Item: linked from Lines via No_ and Type
                new TableMetadata("{Company}$Item", "Lines", JoinMethod.LeftOuterJoin, "No_", "No_", "Join Type", "Type")
                {
                    Alias = "Item",
                    Script = "select *, 2 as [Join Type] from [{Company}$Item]"
                },
                // Item vendor: linked from Item via Vendor No_
                new TableMetadata("{Company}$Vendor", "Item", JoinMethod.LeftOuterJoin, "No_", "Vendor No_")
                {
                    Alias = "ItemVendor"
                },
                // G/L Account: linked from Lines via No_ and Type
                new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.LeftOuterJoin, "No_", "No_", "Join Type", "Type")
                {
                    Alias = "GLAccount",
                    Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]"
                },
                // Fixed Asset: linked from Lines via No_ and Type
                new TableMetadata("{Company}$Fixed Asset", "Lines", JoinMethod.LeftOuterJoin, "No_", "No_", "Join Type", "Type")
                {
                    Alias = "FixedAsset",
                    Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]"
                },
                // Resource: linked from Lines via No_ and Type
                new TableMetadata("{Company}$Resource", "Lines", JoinMethod.LeftOuterJoin, "No_", "No_", "Join Type", "Type")
                {
                    Alias = "Resource",
                    Script = "select *, 3 as [Join Type] from [{Company}$Resource]"
                },
                // Currency: linked from Header via Currency Code
                new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftOuterJoin, "Code", "Currency Code")
                {
                    Alias = "Currency"
                },
                // Salesperson: linked from Header via Salesperson Code
                new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftOuterJoin, "Code", "Salesperson Code")
                {
                    Alias = "Salesperson"
                },
                // Location: linked from Lines via Location Code
                new TableMetadata("{Company}$Location", "Lines", JoinMethod.LeftOuterJoin, "Code", "Location Code")
                {
                    Alias = "Location"
                }
            };

            // Dimension tables are attached to the "Lines" alias. They get the un-prefixed table
            // name "Sales Invoice Line" and receive the list built above.
            AddDimensionTables(tables, "Lines", company, service, credentials, "Sales Invoice Line");

            return tables;
        }

        /// <summary>
        /// Field metadata is built from a fixed list plus optional columns, each tied to a table
        /// alias from GetTables. The result is wrapped in a completed task.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // Holds the column names GetColumnSet finds for this company's Sales Invoice Line
            // table. These decide which optional line fields appear and are also handed to
            // AddDimensionFields.
            var availableColumns = GetColumnSet(company, "Sales Invoice Line", service, credentials);
            // Used only to decide whether the currency Symbol field is offered.
            var availableCurrencyColumns = GetColumnSet(company, "Currency", service, credentials);
            // Used only to decide whether the salesperson Commission field is offered.
            var availableSalespersonColumns = GetColumnSet(company, "Salesperson_Purchaser", service, credentials);

            // The first argument is the source alias, so "Currency Code" is read from the header
            // rather than the line, and the Item, GLAccount, Resource and other lookup fields are
            // null whenever their left join found no row. The numeric values in the Type list (1
            // G/L account, 2 Item, 3 Resource, 4 Fixed asset) are the same constants the Join Type
            // scripts in GetTables compare against. If either side is renumbered, the lookup joins
            // stop matching. Line numbers, weights, units per parcel and Attached to Line No_ are
            // set to SummaryMethod.None. Quantity, amounts and the other decimal or money fields
            // keep whatever default FieldMetadata assigns.
            var fields = new List<FieldMetadata>
            {
                // Invoice header
                new FieldMetadata("Lines", "Document No_", "Invoice number", FieldType.String, true),

                // Line identification
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Long, true)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },

                // Customer
                new FieldMetadata("Lines", "Sell-to Customer No_", "Sell to customer number", FieldType.String, false),

                // Type
                new FieldMetadata("Lines", "Type", "Line type", FieldType.Enumerable, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "blank"),
                        new FieldListItemMetadata(1, "G/L account"),
                        new FieldListItemMetadata(2, "Item"),
                        new FieldListItemMetadata(3, "Resource"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "Charge (Item)")
                    }
                },

                // Item / Account
                new FieldMetadata("Lines", "No_", "Number", FieldType.String, true),

                // Location
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.String, false),

                // Posting & dates
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Shipment Date", "Shipment date", FieldType.Date, false),

                // Description & quantity
                new FieldMetadata("Lines", "Description", "Description", FieldType.String, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.String, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, true),

                // Pricing
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Money, false),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Money, false),
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Money, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Money, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Money, true),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),

                // Weight & packaging
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),

                // Shortcut dimensions
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false),

                // Customer info
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.String, false),

                // VAT / tax posting groups
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Enumerable, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Normal"),
                        new FieldListItemMetadata(1, "Reverse charge"),
                        new FieldListItemMetadata(2, "Full"),
                        new FieldListItemMetadata(3, "Sales tax")
                    }
                },

                // Transaction
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.String, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.String, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Long, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.String, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.String, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.String, false),

                // Tax area
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),

                // Currency
                new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Money, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost (foreign currency)", FieldType.Money, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),

                // Amounts
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Money, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Money, false),

                // VAT
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.String, false),

                // Project/responsibility
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.String, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.String, false),

                // Quantity (base)
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),

                // Unit of measure
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.String, false),

                // Item table
                new FieldMetadata("Item", "Description", "Item description", FieldType.String, false),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.String, false),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Money, false),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, false),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.String, false),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.String, false),

                // Item vendor
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.PhoneNumber, false),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.EMail, false),
                new FieldMetadata("ItemVendor", "Home Page", "Item vendor home page", FieldType.URL, false),

                // G/L Account
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.String, false),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, false),

                // Fixed Asset
                new FieldMetadata("FixedAsset", "Description", "Fixed asset description", FieldType.String, false),
                new FieldMetadata("FixedAsset", "Description 2", "Fixed asset description 2", FieldType.String, false),

                // Resource
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.String, false),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.String, false),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, false),

                // Currency
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false),

                // Salesperson
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.EMail, false),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.PhoneNumber, false),

                // Location
                new FieldMetadata("Location", "Name", "Location name", FieldType.String, false),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.String, false),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.String, false),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.PhoneNumber, false),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.EMail, false)
            };

            // Conditional fields
            if (availableColumns.Contains("Line Discount _"))
                fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                });

            // Like the line discount field above, this is checked against the Sales Invoice Line
            // columns. Optional fields are appended after the fixed list, so their order and
            // presence vary from company to company.
            if (availableColumns.Contains("Job Task No_"))
                fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.String, false));

            // This test uses the Salesperson_Purchaser column set, not the line's, because the
            // field is read through the "Salesperson" alias.
            if (availableSalespersonColumns.Contains("Commission _"))
                fields.Add(new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percentage, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                });

            // The tax percentage is offered only when the line table has a "VAT _" column. Like
            // the other percentages, it is set to SummaryMethod.None.
            if (availableColumns.Contains("VAT _"))
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                });

            // Dimension Set ID is added only when the line table has that column. The same
            // availableColumns set is passed on to AddDimensionFields below.
            if (availableColumns.Contains("Dimension Set ID"))
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Long, false)
                {
                    SummaryMethod = nameof(SummaryMethod.None)
                });

            // Checked against the Currency table's columns, because the field is read through the
            // "Currency" alias joined from the header.
            if (availableCurrencyColumns.Contains("Symbol"))
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));

            // Dimension fields come last, after the fixed and optional fields. They are decided by
            // the same line column set used above.
            AddDimensionFields(fields, company, service, credentials, availableColumns);

            return Task.FromResult(fields);
        }
    }
}
