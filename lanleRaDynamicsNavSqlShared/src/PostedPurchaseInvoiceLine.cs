/*
 * Describes posted purchase invoice lines to a connector framework as a queryable record type over
 * per-company SQL tables. GetTables builds a join tree rooted at the line table under the alias
 * Lines. The invoice header is joined strictly, while item, general ledger account, fixed asset
 * and resource tables are each left joined through a script that adds a constant Join Type, so
 * only the table matching the line's Type value contributes a row. GetFields lists selectable
 * columns by alias: a fixed set first, then columns that appear only when the connected company's
 * tables have them, then dimension fields. Every alias used in GetFields is declared in GetTables,
 * and both methods pass the same line table name to the dimension helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Registers the record type under the same key that the metadata method reports; the two
    /// strings must stay identical.
    /// </summary>
    [Entity("posted-purchase-invoice-line", false, false)]
    public class PostedPurchaseInvoiceLine : BaseEntity
    {
        /// <summary>
        /// Describes the record type as a whole; the two flags are passed as given and their
        /// meaning is defined by the metadata type.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // The result is an already completed task, so nothing is awaited and no database is
            // contacted to describe the record type; the request argument is not read.
            return Task.FromResult(new EntityMetadata("posted-purchase-invoice-line", "Posted purchase invoice lines", true, false));
        }

        /// <summary>
        /// Builds the join list for one company; the company prefix placeholder in each table name
        /// is filled in elsewhere, and aliases here are the names the field list refers to.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each table after the first names the alias it joins to, and each such alias is
            // declared earlier in this list: most lookups hang off Lines, ItemVendor hangs off
            // Item, and Currency and Purchaser hang off Header. Each key array is laid out as
            // column pairs, the joined table's column first and the parent's second. For example,
            // the Header entry matches Header.No_ to Lines.Document No_.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Purch_ Inv_ Line")
                {
                    // The root table has no parent or join keys; every other entry reaches it
                    // directly or through Header or Item, and the dimension joins added below also
                    // attach here.
                    Alias = "Lines"
                },
                new TableMetadata("{Company}$Purch_ Inv_ Header", "Lines", JoinMethod.Inner, new[] { "No_", "Document No_" })
                {
                    // An inner join, so a line whose Document No_ has no matching header row is
                    // left out of results rather than returned with empty header fields; Currency
                    // and Purchaser join through this alias.
                    Alias = "Header"
                },
                new TableMetadata("{Company}$Item", "Lines", JoinMethod.Left, new[] { "No_", "No_", "Join Type", "Type" })
                {
                    // The script selects the whole item table plus a constant Join Type of 2, and
                    // the key pairs match No_ to No_ and Join Type to the line's Type. Type option
                    // 2 is listed as Item in GetFields, so a line with Type 2 and No_ X picks up
                    // item X, while a G/L account line with the same No_ gets nulls here. Changing
                    // the constant without changing the option list breaks the match without any
                    // error.
                    Alias = "Item",
                    Script = "select *, 2 as [Join Type] from [{Company}$Item]"
                },
                new TableMetadata("{Company}$Vendor", "Item", JoinMethod.Left, new[] { "No_", "Vendor No_" })
                {
                    // Chained through Item rather than Lines: the vendor is found from Item.Vendor
                    // No_, so it is filled only when the item join matched; for lines of any other
                    // type, both Item and ItemVendor columns come back empty.
                    Alias = "ItemVendor"
                },
                new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.Left, new[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Same pattern with constant 1, matching Type option 1 (G/L account); an
                    // account and an item sharing a No_ value cannot both join to one line,
                    // because only one constant can equal its Type.
                    Alias = "GLAccount",
                    Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]"
                },
                new TableMetadata("{Company}$Fixed Asset", "Lines", JoinMethod.Left, new[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Constant 4 matches Type option 4 (Fixed asset). Type 5 (Charge (Item)) has
                    // no lookup table here, so such lines get nulls from all four typed joins, as
                    // does any line whose Type is outside 1 to 4.
                    Alias = "FixedAsset",
                    Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]"
                },
                new TableMetadata("{Company}$Resource", "Lines", JoinMethod.Left, new[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Constant 3 matches Type option 3 (Resource); the four typed joins use the
                    // distinct constants 1 to 4, so at most one of them can match any single line.
                    Alias = "Resource",
                    Script = "select *, 3 as [Join Type] from [{Company}$Resource]"
                },
                new TableMetadata("{Company}$Currency", "Header", JoinMethod.Left, new[] { "Code", "Currency Code" })
                {
                    // Joined from Header.Currency Code, which GetFields also exposes under the
                    // Header alias; a header whose code matches no currency row keeps the line but
                    // leaves every Currency field empty.
                    Alias = "Currency"
                },
                new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.Left, new[] { "Code", "Purchaser Code" })
                {
                    // Also hangs off Header, matching the header's Purchaser Code to the Code
                    // column; being a left join, lines whose header has no purchaser are kept.
                    Alias = "Purchaser"
                },
                new TableMetadata("{Company}$Location", "Lines", JoinMethod.Left, new[] { "Code", "Location Code" })
                {
                    // Joined on the line's own Location Code rather than a header value, so lines
                    // of one invoice can show different locations.
                    Alias = "Location"
                }
            };

            // Dimension tables are appended after the fixed joins and hang off the "Lines" alias,
            // so that alias must stay unchanged for their joins to resolve; the name passed here
            // must match the line table named above without its company prefix.
            AddDimensionTables(tables, "Lines", company, service, credentials, "Purch_ Inv_ Line");

            // Returned synchronously with fixed joins first and dimension tables last; in this
            // method the company argument is only forwarded to the dimension helper, because the
            // fixed names keep the {Company} placeholder.
            return tables;
        }

        /// <summary>
        /// Builds the selectable field list: a fixed set present in every supported database, then
        /// optional columns added only when present, then dimension fields.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The three request values are read once and passed unchanged to every column probe
            // and to the dimension helper, so all lookups in one call target the same company and
            // connection.
            string company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // The line table's column set is read once per call and reused by every optional-field
            // check below and by the dimension fields, so each optional field appears only when
            // the connected company's line table actually has that column.
            var columns = GetColumnSet(company, "Purch_ Inv_ Line", service, credentials);
            // The currency table is probed separately because the optional currency field lives on
            // the joined Currency table, not on the line table.
            var currencyColumns = GetColumnSet(company, "Currency", service, credentials);

            // Fields are emitted in this order, before any optional field. Names such as
            // Description or Name recur under several aliases; the alias keeps them apart, and
            // each gets its own label. The Type option list has no entry for 0, and FA Posting
            // Type lists only 1, 2 and 4, so a stored value outside a list has no label. Line No_
            // and the unit costs turn summaries off, because summing line numbers or per-unit
            // prices gives no meaningful total.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Document No_", "Invoice number", FieldType.String, true),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Number, true)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Buy-from Vendor No_", "Buy from vendor number", FieldType.String, false),
                new FieldMetadata("Lines", "Type", "Line type", FieldType.Option, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "G/L account"),
                        new FieldListItemMetadata(2, "Item"),
                        new FieldListItemMetadata(3, "Resource"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "Charge (Item)")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.String, true),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.String, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Expected Receipt Date", "Expected receipt date", FieldType.Date, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.String, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.String, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Quantity, true),
                new FieldMetadata("Lines", "Direct Unit Cost", "Direct unit cost", FieldType.Amount, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Amount, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Amount, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Amount, true),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.String, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "Vendor Item No_", "Vendor item number", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Option, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Normal"),
                        new FieldListItemMetadata(1, "Reverse charge"),
                        new FieldListItemMetadata(2, "Full"),
                        new FieldListItemMetadata(3, "Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.String, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.String, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.String, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
                new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost (foreign currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Amount, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.String, false),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "FA Posting Type", "FA posting type", FieldType.Option, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Acquisition cost"),
                        new FieldListItemMetadata(2, "Maintenance"),
                        new FieldListItemMetadata(4, "Appreciation")
                    }
                },
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.String, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.String, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.String, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.String, false),
                new FieldMetadata("Item", "Description", "Item description", FieldType.String, false),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.String, false),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Amount, false),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, false),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.String, false),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.Phone, false),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, false),
                new FieldMetadata("ItemVendor", "Home Page", "Item vendor home page", FieldType.URL, false),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.String, false),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, false),
                new FieldMetadata("FixedAsset", "Description", "Fixed asset description", FieldType.String, false),
                new FieldMetadata("FixedAsset", "Description 2", "Fixed asset description 2", FieldType.String, false),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.String, false),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.String, false),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false),
                new FieldMetadata("Purchaser", "Name", "Purchaser name", FieldType.String, false),
                new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", FieldType.Email, false),
                new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", FieldType.Phone, false),
                new FieldMetadata("Location", "Name", "Location name", FieldType.String, false),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.String, false),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.String, false),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.Phone, false),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.Email, false)
            };

            // When the probe finds none of these columns, each check below is false, and the
            // result is the fixed list followed only by the dimension fields.
            if (columns.Contains("Line Discount _"))
            {
                // Percentage columns are typed as decimals with no summary, since adding
                // percentages across lines gives no useful total.
                fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // Each optional column is tested on its own, so any subset of them can appear, while
            // their relative order in the output stays fixed by the order of these blocks.
            if (columns.Contains("Indirect Cost _"))
            {
                fields.Add(new FieldMetadata("Lines", "Indirect Cost _", "Indirect cost %", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // Each block below checks for the exact database column name, including its trailing
            // underscore form, because a single mismatched character makes the field silently
            // disappear instead of failing.
            if (columns.Contains("Receipt No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Receipt No_", "Receipt number", FieldType.String, false));
            }

            // Probed separately from Receipt No_, so a database with only one of the two receipt
            // columns exposes only that one.
            if (columns.Contains("Receipt Line No_"))
            {
                // A reference to a receipt line, so summing it across rows is meaningless; summary
                // is turned off for the same reason as Line No_.
                fields.Add(new FieldMetadata("Lines", "Receipt Line No_", "Receipt line number", FieldType.Number, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // Separate from the fixed Buy-from Vendor No_ field, which is listed whether or not
            // this column exists.
            if (columns.Contains("Pay-to Vendor No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Pay-to Vendor No_", "Pay to vendor number", FieldType.String, false));
            }

            // Job No_ is in the fixed list, so on databases without this column a job can still be
            // selected but not its task.
            if (columns.Contains("Job Task No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.String, false));
            }

            // Quantity and amount fields below keep the default summary method, unlike the
            // percentage and identifier fields, since their totals across lines add up
            // meaningfully.
            if (columns.Contains("Outstanding Quantity"))
            {
                fields.Add(new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Quantity, false));
            }

            if (columns.Contains("Qty_ to Invoice"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Quantity, false));
            }

            if (columns.Contains("Qty_ to Receive"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ to Receive", "Quantity to receive", FieldType.Quantity, false));
            }

            if (columns.Contains("Outstanding Amount"))
            {
                fields.Add(new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Amount, false));
            }

            // The received-not-invoiced quantity and amount are probed independently, so one can
            // appear without the other.
            if (columns.Contains("Qty_ Rcd_ Not Invoiced"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ Rcd_ Not Invoiced", "Quantity received not invoiced", FieldType.Quantity, false));
            }

            if (columns.Contains("Amt_ Rcd_ Not Invoiced"))
            {
                fields.Add(new FieldMetadata("Lines", "Amt_ Rcd_ Not Invoiced", "Amount received not invoiced", FieldType.Amount, false));
            }

            if (columns.Contains("Quantity Received"))
            {
                fields.Add(new FieldMetadata("Lines", "Quantity Received", "Quantity received", FieldType.Quantity, false));
            }

            if (columns.Contains("Quantity Invoiced"))
            {
                fields.Add(new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Quantity, false));
            }

            if (columns.Contains("Exit Point"))
            {
                fields.Add(new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.String, false));
            }

            // The display label shows this column as a percentage, and it takes the same
            // no-summary setting as the other percentage columns.
            if (columns.Contains("VAT _"))
            {
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Decimal, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // When present, it is exposed as a plain number ahead of the dimension fields added
            // below, and it is also part of the column set those fields receive.
            if (columns.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Number, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // Checked against the currency table's columns, not the line table's, since the field
            // is selected through the Currency alias.
            if (currencyColumns.Contains("Symbol"))
            {
                // Selected through the Currency alias, so it is empty for lines whose header has
                // no matching currency row, even when the column exists.
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));
            }

            // Dimension fields are added last, after all fixed and optional fields, and receive
            // the same line-table column set so they follow the same presence rule.
            AddDimensionFields(fields, company, service, credentials, columns);

            // Because the method is not async, an exception from either column probe is thrown at
            // the call itself rather than stored in the returned task.
            return Task.FromResult(fields);
        }
    }
}
