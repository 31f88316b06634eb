/*
 * Describes the purchase-line entity to the connector: its metadata, the tables a query joins, and
 * the fields it exposes. GetTables roots the joins at the company's Purchase Line table under the
 * alias Lines and hangs the header, currency, purchaser and location tables off it. GetFields
 * names those same alias strings as the first argument of each field it builds, so the two methods
 * must agree on them. GetFields first fetches the database version and three column sets. It then
 * returns a fixed field list plus optional fields, each added only when its column exists or the
 * version reaches a threshold. Dimension tables and fields come from inherited helpers, tied to
 * the Lines alias and the Purchase Line column set.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Registers the class under the key purchase-line, the same id GetEntityMetadata returns. The two
/// false flags are passed through as they stand. GetColumnSet, AddDimensionTables and
/// AddDimensionFields are called unqualified here, so they come from the base class chain.
/// </summary>
[Entity("purchase-line", false, false)]
public class PurchaseLine : BaseEntity
{
    /// <summary>
    /// Returns metadata that is already complete. Nothing is looked up, so the request is not read,
    /// and Task.FromResult wraps the value instead of running any asynchronous work. The id must
    /// stay equal to the attribute key on the class.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("purchase-line", "Purchase lines", true, false));
    }

    /// <summary>
    /// Builds the join tree a query runs over. The first entry is created without a parent alias;
    /// each later entry names a parent alias and a join method. The table names keep the literal
    /// {Company} token, and company, service and credentials are used only by AddDimensionTables.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var ret = new List<TableMetadata>();
        // Lines is the alias that every line field in GetFields names. It is also the parent of
        // Header, Currency and the dimension tables, so renaming it means changing all of those
        // strings too.
        ret.Add(new TableMetadata("{Company}$Purchase Line")
        {
            Alias = "Lines",
        });
        // The header joins to Lines through JoinFields, with the pair array left empty, because it
        // needs two column pairs: the header's No_ against the line's Document No_, and Document
        // Type against Document Type. Matching on the number alone could pair a line with a header
        // of another document type that has the same number. With INNER, a line whose header row
        // is absent drops out of the results.
        ret.Add(new TableMetadata("{Company}$Purchase Header", "Lines", JoinMethod.INNER, Array.Empty<string>())
        {
            Alias = "Header",
            JoinFields = new()
            {
                { "No_", "Document No_" },
                { "Document Type", "Document Type" }
            }
        });
        // The pair reads joined-table column first, parent column second: the currency table's
        // Code against the line's Currency Code. LEFT keeps lines that have no matching currency
        // row, and their Currency fields come back empty.
        ret.Add(new TableMetadata("{Company}$Currency", "Lines", JoinMethod.LEFT, new[] { "Code", "Currency Code" })
        {
            // GetFields reads Description, and Symbol when the column exists, under this alias.
            Alias = "Currency",
        });
        // Purchaser joins from Header, not Lines, matching the salesperson/purchaser table's Code
        // to the header's Purchaser Code. It therefore depends on the Header join above and
        // inherits its inner-join filtering.
        ret.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LEFT, new[] { "Code", "Purchaser Code" })
        {
            // Alias used by the Name, Phone No_ and E-Mail fields in GetFields.
            Alias = "Purchaser",
        });
        // Location is joined through the header's Location Code, even though Lines has its own
        // Location Code field. A line whose location differs from its header's still shows the
        // header's location name.
        ret.Add(new TableMetadata("{Company}$Location", "Header", JoinMethod.LEFT, new[] { "Code", "Location Code" })
        {
            // Location shares the Name, Phone No_ and E-Mail column names with Purchaser, so the
            // alias is what keeps those fields apart in GetFields.
            Alias = "Location",
        });

        // Added last, with the dimension tables attached to Lines. The Purchase Line table name
        // and the connection arguments go to the inherited helper.
        AddDimensionTables(ret, "Lines", company, service, credentials, "Purchase Line");
        // The list keeps insertion order: the root first, then Header before the two tables that
        // name Header as their parent.
        return ret;
    }

    /// <summary>
    /// Builds the field list for one request. The version number and three column sets are fetched
    /// once per call and then consulted by the checks below. The fixed list is always returned, and
    /// optional fields are appended after it. Because the lookups are called directly and the
    /// result goes through Task.FromResult, the database work runs synchronously on the calling
    /// thread.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Taken from the request once and reused for every lookup below and for
        // AddDimensionFields.
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Compared only against the three version thresholds at the end of the method.
        var NavVersion = DatabaseHelper.GetNavVersion(service, credentials);
        // Holds the Purchase Line column names as the database reports them. Contains on this set
        // decides most optional fields, and the same set is handed to AddDimensionFields.
        var PurchaseLineColumns = GetColumnSet(company, "Purchase Line", service, credentials);
        // Consulted only for the Currency Symbol column.
        var CurrencyColumns = GetColumnSet(company, "Currency", service, credentials);
        // Consulted only for the three Country_Region Code columns on the header.
        var PurchaseHeaderColumns = GetColumnSet(company, "Purchase Header", service, credentials);

        // These fields are not checked against any column set, unlike the optional fields added
        // after the list. Each entry gives the table alias from GetTables, the stored column name,
        // a display label, a field type and a flag passed through unchanged. Where SummaryMethod
        // is set it holds the string SUM, because Enum.GetName returns the member's name. Labels
        // can repeat across columns, such as Unit cost on both Unit Cost (LCY) and Unit Cost.
        var ret = new List<FieldMetadata>()
        {
            new ("Lines", "Document Type", "Document type", FieldType.ACTION, true)
            {
                // ListItems maps each stored integer to a label, so an ACTION field holding 1
                // shows Order. A value missing from a list has no label: the Type list, for
                // instance, starts at 1, so a stored 0 has no entry.
                ListItems = new ()
                {
                    new (0, "Quote"),
                    new (1, "Order"),
                    new (2, "Invoice"),
                    new (3, "Credit memo"),
                    new (4, "Blanket order"),
                    new (5, "Return order")
                }
            },
            new ("Lines", "Document No_", "Document number", FieldType.TEXT, true),
            new ("Lines", "Line No_", "Line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Buy-from Vendor No_", "Buy from vendor number", FieldType.TEXT, false),
            new ("Lines", "Type", "Type", FieldType.ACTION, true)
            {
                ListItems = new ()
                {
                    new (1, "G/L account"),
                    new (2, "Item"),
                    new (3, "Resource"),
                    new (4, "Fixed asset"),
                    new (5, "Charge (Item)")
                }
            },
            new ("Lines", "No_", "Number", FieldType.TEXT, true),
            new ("Lines", "Location Code", "Location code", FieldType.TEXT, false),
            new ("Lines", "Posting Group", "Posting group", FieldType.TEXT, false),
            new ("Lines", "Expected Receipt Date", "Expected receipt date", FieldType.DATE, false),
            new ("Lines", "Description", "Description", FieldType.TEXT, true),
            new ("Lines", "Description 2", "Description 2", FieldType.TEXT, false),
            new ("Lines", "Unit of Measure", "Unit of measure", FieldType.TEXT, true),
            new ("Lines", "Quantity", "Quantity", FieldType.DECIMAL, true),
            new ("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ to Receive", "Quantity to receive", FieldType.DECIMAL, false),
            new ("Lines", "Direct Unit Cost", "Direct unit cost", FieldType.MONEY, true)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.MONEY, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Line Discount Amount", "Line discount amount", FieldType.MONEY, false),
            new ("Lines", "Amount", "Amount", FieldType.MONEY, true),
            new ("Lines", "Amount Including VAT", "Amount including tax", FieldType.MONEY, true),
            new ("Lines", "Unit Price (LCY)", "Unit price", FieldType.MONEY, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.BOOLEAN, false),
            new ("Lines", "Gross Weight", "Gross weight", FieldType.DECIMAL, false),
            new ("Lines", "Net Weight", "Net weight", FieldType.DECIMAL, false),
            new ("Lines", "Units per Parcel", "Units per parcel", FieldType.DECIMAL, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Unit Volume", "Unit volume", FieldType.DECIMAL, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.TEXT, false),
            new ("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.TEXT, false),
            new ("Lines", "Job No_", "Job number", FieldType.TEXT, false),
            new ("Lines", "Outstanding Amount", "Outstanding amount", FieldType.MONEY, false),
            new ("Lines", "Qty_ Rcd_ Not Invoiced", "Quantity received not invoiced", FieldType.DECIMAL, false),
            new ("Lines", "Amt_ Rcd_ Not Invoiced", "Amount received not invoiced", FieldType.MONEY, false),
            new ("Lines", "Quantity Received", "Quantity received", FieldType.DECIMAL, false),
            new ("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.DECIMAL, false),
            new ("Lines", "Receipt No_", "Receipt number", FieldType.TEXT, false),
            new ("Lines", "Receipt Line No_", "Receipt line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Pay-to Vendor No_", "Pay to vendor number", FieldType.TEXT, false),
            new ("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.MONEY, false),
            new ("Lines", "Vendor Item No_", "Vendor item number", FieldType.TEXT, false),
            new ("Lines", "Sales Order No_", "Sales order number", FieldType.TEXT, false),
            new ("Lines", "Sales Order Line No_", "Sales order line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Drop Shipment", "Drop shipment", FieldType.BOOLEAN, false),
            new ("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.TEXT, false),
            new ("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.TEXT, false),
            new ("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (0, "Normal"),
                    new (1, "Reverse charge"),
                    new (2, "Full"),
                    new (3, "Sales tax"),
                }
            },
            new ("Lines", "Transaction Type", "Transaction type", FieldType.TEXT, false),
            new ("Lines", "Transport Method", "Transport method", FieldType.TEXT, false),
            new ("Lines", "Attached to Line No_", "Attached to line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Entry Point", "Entry point", FieldType.TEXT, false),
            new ("Lines", "Area", "Area", FieldType.TEXT, false),
            new ("Lines", "Transaction Specification", "Transaction specification", FieldType.TEXT, false),
            new ("Lines", "Tax Area Code", "Tax area code", FieldType.TEXT, false),
            new ("Lines", "Tax Liable", "Tax liable", FieldType.BOOLEAN, false),
            new ("Lines", "Tax Group Code", "Tax group code", FieldType.TEXT, false),
            new ("Lines", "Use Tax", "Use tax", FieldType.BOOLEAN, false),
            new ("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.TEXT, false),
            new ("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.TEXT, false),
            new ("Lines", "Currency Code", "Currency code", FieldType.TEXT, false),
            new ("Lines", "Outstanding Amount (LCY)", "Outstanding amount", FieldType.MONEY, false),
            new ("Lines", "Amt_ Rcd_ Not Invoiced (LCY)", "Amount received not invoiced", FieldType.MONEY, false),
            new ("Lines", "Blanket Order No_", "Blanket order number", FieldType.TEXT, false),
            new ("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "VAT Base Amount", "Tax base amount", FieldType.MONEY, false),
            new ("Lines", "Unit Cost", "Unit cost", FieldType.MONEY, false),
            new ("Lines", "System-Created Entry", "System created entry", FieldType.BOOLEAN, false),
            new ("Lines", "Line Amount", "Line amount", FieldType.MONEY, false),
            new ("Lines", "VAT Difference", "Tax difference", FieldType.MONEY, false),
            new ("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.MONEY, false),
            new ("Lines", "VAT Identifier", "Tax identifier", FieldType.TEXT, false),
            new ("Lines", "Prod_ Order No_", "Production order number", FieldType.TEXT, false),
            new ("Lines", "Variant Code", "Variant code", FieldType.TEXT, false),
            new ("Lines", "Bin Code", "Bin code", FieldType.TEXT, false),
            new ("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.DECIMAL, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.TEXT, false),
            new ("Lines", "Quantity (Base)", "Quantity (base)", FieldType.DECIMAL, false),
            new ("Lines", "Outstanding Qty_ (Base)", "Outstaning quantity (base)", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ to Receive (Base)", "Quantity to receive (base)", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ Rcd_ Not Invoiced (Base)", "Quantity received not invoiced (base)", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ Received (Base)", "Quantity received (base)", FieldType.DECIMAL, false),
            new ("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.DECIMAL, false),
            new ("Lines", "FA Posting Date", "FA posting date", FieldType.DATE, false),
            new ("Lines", "FA Posting Type", "PA posting type", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (1, "Acquisition cost"),
                    new (2, "Maintenance"),
                    new (3, "Appreciation"),
                }
            },
            new ("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.TEXT, false),
            new ("Lines", "Salvage Value", "Salvage value", FieldType.MONEY, false),
            new ("Lines", "Depr_ until FA Posting Date", "Depreciate until FA posting date", FieldType.BOOLEAN, false),
            new ("Lines", "Depr_ Acquisition Cost", "Depreciate acquisition cost", FieldType.BOOLEAN, false),
            new ("Lines", "Maintenance Code", "Maintenance code", FieldType.TEXT, false),
            new ("Lines", "Insurance No_", "Insurance number", FieldType.TEXT, false),
            new ("Lines", "Budgeted FA No_", "Budgeted fixed asset number", FieldType.TEXT, false),
            new ("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.TEXT, false),
            new ("Lines", "Use Duplication List", "Use duplication list", FieldType.BOOLEAN, false),
            new ("Lines", "Responsibility Center", "Responsibility center", FieldType.TEXT, false),
            new ("Lines", "Cross-Reference No_", "Cross reference number", FieldType.TEXT, false),
            new ("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.TEXT, false),
            new ("Lines", "Cross-Reference Type", "Cross reference type", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (1, "Customer"),
                    new (2, "Vendor"),
                    new (3, "Barcode"),
                }
            },
            new ("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.TEXT, false),
            new ("Lines", "Item Category Code", "Item category code", FieldType.TEXT, false),
            new ("Lines", "Nonstock", "Nonstock", FieldType.BOOLEAN, false),
            new ("Lines", "Purchasing Code", "Purchasing code", FieldType.TEXT, false),
            new ("Lines", "Product Group Code", "Product group code", FieldType.TEXT, false),
            new ("Lines", "Special Order", "Special order", FieldType.BOOLEAN, false),
            new ("Lines", "Special Order Sales No_", "Special order sales number", FieldType.TEXT, false),
            new ("Lines", "Special Order Sales Line No_", "Special order sales line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Completely Received", "Completely received", FieldType.BOOLEAN, false),
            new ("Lines", "Requested Receipt Date", "Requested receipt date", FieldType.DATE, false),
            new ("Lines", "Promised Receipt Date", "Promised receipt date", FieldType.DATE, false),
            new ("Lines", "Inbound Whse_ Handling Time", "Inbound warehouse handling time", FieldType.TEXT, false),
            new ("Lines", "Planned Receipt Date", "Planned receipt date", FieldType.DATE, false),
            new ("Lines", "Order Date", "Order date", FieldType.DATE, false),
            new ("Lines", "Allow Item Charge Assignment", "Allow item charge assignment", FieldType.BOOLEAN, false),
            new ("Lines", "Return Qty_ to Ship", "Return quantity to ship", FieldType.DECIMAL, false),
            new ("Lines", "Return Qty_ to Ship (Base)", "Return quantity to ship (base)", FieldType.DECIMAL, false),
            new ("Lines", "Return Qty_ Shipped Not Invd_", "Return quantity shipped not invoiced", FieldType.DECIMAL, false),
            new ("Lines", "Ret_ Qty_ Shpd Not Invd_(Base)", "Return quantity shipped not invoiced (base)", FieldType.DECIMAL, false),
            new ("Lines", "Return Shpd_ Not Invd_", "Return shipped not invoiced", FieldType.MONEY, false),
            new ("Lines", "Return Shpd_ Not Invd_ (LCY)", "Return shipped not invoiced (local currency)", FieldType.MONEY, false),
            new ("Lines", "Return Qty_ Shipped", "Return quantity shipped", FieldType.DECIMAL, false),
            new ("Lines", "Return Qty_ Shipped (Base)", "Return quantity shipped (base)", FieldType.DECIMAL, false),
            new ("Lines", "Return Shipment No_", "Return shipment number", FieldType.TEXT, false),
            new ("Lines", "Return Shipment Line No_", "Return shipment line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Return Reason Code", "Return reason code", FieldType.TEXT, false),
            new ("Lines", "Tax To Be Expensed", "Tax to be expensed", FieldType.MONEY, false),
            new ("Lines", "Routing No_", "Routing number", FieldType.TEXT, false),
            new ("Lines", "Operation No_", "Operation number", FieldType.TEXT, false),
            new ("Lines", "Work Center No_", "Work center number", FieldType.TEXT, false),
            new ("Lines", "Finished", "Finished", FieldType.BOOLEAN, false),
            new ("Lines", "Prod_ Order Line No_", "Production order line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "Overhead Rate", "Overhead rate", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Lines", "MPS Order", "MPS order", FieldType.BOOLEAN, false),
            new ("Lines", "Planning Flexibility", "Planning flexibility", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (0, "Unlimited"),
                    new (1, "None")
                }
            },
            new ("Lines", "Safety Lead Time", "Safety lead time", FieldType.TEXT, false),
            new ("Lines", "Routing Reference No_", "Routing reference number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            },
            new ("Header", "Buy-from Vendor No_", "Buy from vendor number", FieldType.TEXT, false),
            new ("Header", "Pay-to Vendor No_", "Pay to vendor number", FieldType.TEXT, false),
            new ("Header", "Pay-to Name", "Pay to name", FieldType.TEXT, false),
            new ("Header", "Pay-to Name 2", "Pay to name 2", FieldType.TEXT, false),
            new ("Header", "Pay-to Address", "Pay to address line 1", FieldType.TEXT, false),
            new ("Header", "Pay-to Address 2", "Pay to address line 2", FieldType.TEXT, false),
            new ("Header", "Pay-to City", "Pay to city", FieldType.TEXT, false),
            new ("Header", "Pay-to Contact", "Pay to contact", FieldType.TEXT, false),
            new ("Header", "Your Reference", "Your reference", FieldType.TEXT, false),
            new ("Header", "Ship-to Code", "Ship to code", FieldType.TEXT, false),
            new ("Header", "Ship-to Name", "Ship to name", FieldType.TEXT, false),
            new ("Header", "Ship-to Name 2", "Ship to name 2", FieldType.TEXT, false),
            new ("Header", "Ship-to Address", "Ship to address line 1", FieldType.TEXT, false),
            new ("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.TEXT, false),
            new ("Header", "Ship-to City", "Ship to city", FieldType.TEXT, false),
            new ("Header", "Ship-to Contact", "Ship to contact", FieldType.TEXT, false),
            new ("Header", "Payment Terms Code", "Payment terms code", FieldType.TEXT, false),
            new ("Header", "Due Date", "Due date", FieldType.DATE, false),
            new ("Header", "Buy-from Vendor Name", "Buy from vendor name", FieldType.TEXT, false),
            new ("Header", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.TEXT, false),
            new ("Header", "Buy-from Address", "Buy from address line 1", FieldType.TEXT, false),
            new ("Header", "Buy-from Address 2", "Buy from address line 2", FieldType.TEXT, false),
            new ("Header", "Buy-from City", "Buy from city", FieldType.TEXT, false),
            new ("Header", "Buy-from Contact", "Buy from contact", FieldType.TEXT, false),
            new ("Header", "Pay-to Post Code", "Pay to postal code", FieldType.TEXT, false),
            new ("Header", "Pay-to County", "Pay to state", FieldType.TEXT, false),
            new ("Header", "Buy-from Post Code", "Buy from postal code", FieldType.TEXT, false),
            new ("Header", "Buy-from County", "Buy from state", FieldType.TEXT, false),
            new ("Header", "Ship-to Post Code", "Ship to postal code", FieldType.TEXT, false),
            new ("Header", "Ship-to County", "Ship to state", FieldType.TEXT, false),
            new ("Currency", "Description", "Currency description", FieldType.TEXT, false),
            new ("Purchaser", "Name", "Purchaser name", FieldType.TEXT, false),
            new ("Purchaser", "Phone No_", "Purchaser phone", FieldType.PHONE, false),
            new ("Purchaser", "E-Mail", "Purchaser email", FieldType.EMAIL, false),
            new ("Location", "Name", "Location name", FieldType.TEXT, false),
            new ("Location", "Contact", "Location contact", FieldType.TEXT, false),
            new ("Location", "Phone No_", "Location phone", FieldType.PHONE, false),
            new ("Location", "E-Mail", "Location email", FieldType.EMAIL, false),
        };
        // Column names ending in an underscore get labels ending in %. Each such field is added
        // only when the Purchase Line table has the column, and it is marked with the SUM summary
        // method.
        if (PurchaseLineColumns.Contains("Line Discount _"))
            ret.Add(new ("Lines", "Line Discount _", "Line discount %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // Same presence check and SUM marking, for the indirect cost percentage.
        if (PurchaseLineColumns.Contains("Indirect Cost _"))
            ret.Add(new ("Lines", "Indirect Cost _", "Indirect cost %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // Profit percentage, also optional and marked SUM.
        if (PurchaseLineColumns.Contains("Profit _"))
            ret.Add(new ("Lines", "Profit _", "Profit %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // This option list skips 3 and 4, so a row holding either value has no label.
        if (PurchaseLineColumns.Contains("IC Partner Ref_ Type"))
            ret.Add(new ("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.ACTION, false)
            {
                ListItems = new () {
                    new (1, "G/L account"),
                    new (2, "Item"),
                    new (5, "Charge (Item)"),
                    new (6, "Cross reference"),
                    new (7, "Common item number"),
                    new (8, "Vendor item number"),
                }
            });
        // Checked separately from the reference type above, so a schema can expose one of the two
        // without the other.
        if (PurchaseLineColumns.Contains("IC Partner Reference"))
            ret.Add(new ("Lines", "IC Partner Reference", "IC partner reference", FieldType.TEXT, false));
        // Adds only the percentage itself. The block below repeats the same check for the rest of
        // the prepayment fields.
        if (PurchaseLineColumns.Contains("Prepayment _"))
            ret.Add(new ("Lines", "Prepayment _", "Prepayment %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // Every field in this block, including IC Partner Code and the two Ex_ VAT (LCY) amounts,
        // depends on the single Prepayment _ check. None is tested on its own, so a schema that
        // has Prepayment _ is taken to have all of them.
        if (PurchaseLineColumns.Contains("Prepayment _"))
        {
            ret.Add(new ("Lines", "Prepmt_ Line Amount", "Prepayment line amount", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt_ Amt_ Inv_", "Prepayment amount invoiced", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt_ Amt_ Incl_ VAT", "Prepayment amount including tax", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepayment Amount", "Prepayment amount", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt_ VAT Base Amt_", "Prepayment tax base amount", FieldType.MONEY, false));
            // A percentage, so it is marked SUM like the other % fields.
            ret.Add(new ("Lines", "Prepayment VAT _", "Prepayment tax %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            // Uses the same four options as VAT Calculation Type in the fixed list; keep the two
            // lists in step when either changes.
            ret.Add(new ("Lines", "Prepmt_ VAT Calc_ Type", "Prepayment tax calculation type", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (0, "Normal"),
                    new (1, "Reverse charge"),
                    new (2, "Full"),
                    new (3, "Sales tax"),
                }
            });
            // The prepayment tax area, liable and group fields mirror the fixed Tax Area Code, Tax
            // Liable and Tax Group Code fields.
            ret.Add(new ("Lines", "Prepayment VAT Identifier", "Prepayment tax identifier", FieldType.TEXT, false));
            ret.Add(new ("Lines", "Prepayment Tax Area Code", "Prepayment tax area code", FieldType.TEXT, false));
            ret.Add(new ("Lines", "Prepayment Tax Liable", "Prepayment tax liable", FieldType.BOOLEAN, false));
            ret.Add(new ("Lines", "Prepayment Tax Group Code", "Prepayment tax group code", FieldType.TEXT, false));
            // The to-deduct and deducted amounts are plain MONEY fields with no summary method.
            ret.Add(new ("Lines", "Prepmt Amt to Deduct", "Prepayment amount to deduct", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt Amt Deducted", "Prepayment amount deducted", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepayment Line", "Prepayment line", FieldType.BOOLEAN, false));
            ret.Add(new ("Lines", "Prepmt_ Amount Inv_ Incl_ VAT", "Prepayment amount invoiced including tax", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt_ Amount Inv_ (LCY)", "Prepayment amount invoiced (local currency)", FieldType.MONEY, false));
            // IC Partner Code is not a prepayment column, but because it is added here it appears
            // only when Prepayment _ exists.
            ret.Add(new ("Lines", "IC Partner Code", "IC partner code", FieldType.TEXT, false));
            ret.Add(new ("Lines", "Prepmt_ VAT Amount Inv_ (LCY)", "Prepayment tax amount invoiced (local currency)", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepayment VAT Difference", "Prepayment tax difference", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt VAT Diff_ to Deduct", "Prepayment tax difference to deduct", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Prepmt VAT Diff_ Deducted", "Prepayment tax difference deducted", FieldType.MONEY, false));
            // These two local-currency amounts excluding tax also appear only when Prepayment _
            // exists.
            ret.Add(new ("Lines", "Outstanding Amt_ Ex_ VAT (LCY)", "Outstanding amount excluding tax", FieldType.MONEY, false));
            ret.Add(new ("Lines", "A_ Rcd_ Not Inv_ Ex_ VAT (LCY)", "Amount received not invoiced excluding tax", FieldType.MONEY, false));
        }
        // The Job Task No_ column gates the whole job block. The other job columns are not checked
        // one by one.
        if (PurchaseLineColumns.Contains("Job Task No_"))
        {
            ret.Add(new ("Lines", "Job Task No_", "Job task number", FieldType.TEXT, false));
            // The option list runs from 1 to 3, so a stored 0 has no label.
            ret.Add(new ("Lines", "Job Line Type", "Job line type", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (1, "Budget"),
                    new (2, "Billable"),
                    new (3, "Both budget and billable"),
                }
            });
            // Unit prices are marked SUM. The total, line and discount amounts that follow carry
            // no summary method.
            ret.Add(new ("Lines", "Job Unit Price", "Job unit price", FieldType.MONEY, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            ret.Add(new ("Lines", "Job Total Price", "Job title price", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Job Line Amount", "Job line amount", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Job Line Discount Amount", "Job line discount amount", FieldType.MONEY, false));
            // A percentage, so it is marked SUM like the other % fields.
            ret.Add(new ("Lines", "Job Line Discount _", "Job line discount %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            // The local-currency unit price gets SUM like the one above. The local-currency totals
            // below do not.
            ret.Add(new ("Lines", "Job Unit Price (LCY)", "Job unit price (local currency)", FieldType.MONEY, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            ret.Add(new ("Lines", "Job Total Price (LCY)", "Job total price (local currency)", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Job Line Amount (LCY)", "Job line amount (local currency)", FieldType.MONEY, false));
            ret.Add(new ("Lines", "Job Line Disc_ Amount (LCY)", "Job line discount amount (local currency)", FieldType.MONEY, false));
            // Labelled as an exchange rate and typed DECIMAL, with SUM like the job unit prices.
            ret.Add(new ("Lines", "Job Currency Factor", "Job exchange rate", FieldType.DECIMAL, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            ret.Add(new ("Lines", "Job Currency Code", "Job currency code", FieldType.TEXT, false));
            // Typed INTEGER and marked SUM, the same pattern as the other line-number fields in
            // the fixed list.
            ret.Add(new ("Lines", "Job Planning Line No_", "Job planning line number", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
            // Remaining quantities close the job block and carry no summary method.
            ret.Add(new ("Lines", "Job Remaining Qty_", "Job remaining quantity", FieldType.DECIMAL, false));
            ret.Add(new ("Lines", "Job Remaining Qty_ (Base)", "Job remaining quantity (base)", FieldType.DECIMAL, false));
        }
        // Each of these three tax columns is checked and added on its own.
        if (PurchaseLineColumns.Contains("Provincial Tax Area Code"))
            ret.Add(new ("Lines", "Provincial Tax Area Code", "Provincial tax area code", FieldType.TEXT, false));
        if (PurchaseLineColumns.Contains("IRS 1099 Liable"))
            ret.Add(new ("Lines", "IRS 1099 Liable", "1099 liable", FieldType.BOOLEAN, false));
        // Shown with the label GST/HST and typed TEXT.
        if (PurchaseLineColumns.Contains("GST_HST"))
            ret.Add(new ("Lines", "GST_HST", "GST/HST", FieldType.TEXT, false));
        // These three header columns are checked against PurchaseHeaderColumns rather than the
        // line set, because they are read under the Header alias.
        if (PurchaseHeaderColumns.Contains("Pay-to Country_Region Code"))
            ret.Add(new ("Header", "Pay-to Country_Region Code", "Pay to country/region code", FieldType.TEXT, false));
        if (PurchaseHeaderColumns.Contains("Buy-from Country_Region Code"))
            ret.Add(new ("Header", "Buy-from Country_Region Code", "Buy from country/region code", FieldType.TEXT, false));
        if (PurchaseHeaderColumns.Contains("Ship-to Country_Region Code"))
            ret.Add(new ("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.TEXT, false));
        // Tax percentage, optional and marked SUM. It belongs to Lines but is added after the
        // header fields, so it sits late in the list.
        if (PurchaseLineColumns.Contains("VAT _"))
            ret.Add(new ("Lines", "VAT _", "Tax %", FieldType.PERCENTAGE, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // Offered only when the line table has the column, as an INTEGER marked SUM.
        if (PurchaseLineColumns.Contains("Dimension Set ID"))
            ret.Add(new ("Lines", "Dimension Set ID", "Dimension set ID", FieldType.INTEGER, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM),
            });
        // The only check against CurrencyColumns; the currency Description field is already in the
        // fixed list.
        if (CurrencyColumns.Contains("Symbol"))
            ret.Add(new ("Currency", "Symbol", "Currency symbol", FieldType.TEXT, false));
        // Runs after all column checks and before the version checks, so the dimension fields land
        // between them in the list. It receives the line column set, not the header one.
        AddDimensionFields(ret, company, service, credentials, PurchaseLineColumns);

        // Each version gate compares the number from DatabaseHelper with a fixed threshold,
        // independently of the others and without looking at the column set. For example, 75000
        // adds only Recalculate Invoice Disc_. 85000 adds that field plus Deferral Code and
        // Returns Deferral Start Date. 91481 or above adds all four fields.
        if (NavVersion >= 71040)
            ret.Add(new ("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.BOOLEAN, false));
        // Both deferral fields share one threshold and are added together.
        if (NavVersion >= 80190)
        {
            ret.Add(new ("Lines", "Deferral Code", "Deferral code", FieldType.TEXT, false));
            ret.Add(new ("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.DATE, false));
        }
        // Highest threshold. The Subtype options run from 1 to 3, so a stored 0 has no label.
        if (NavVersion >= 91481)
            ret.Add(new ("Lines", "Subtype", "Subtype", FieldType.ACTION, false)
            {
                ListItems = new ()
                {
                    new (1, "Item - Inventory"),
                    new (2, "Item - Service"),
                    new (3, "Comment")
                }
            });
        // The caller receives the list object built above, wrapped in an already-completed task.
        return Task.FromResult(ret);
    }
}
