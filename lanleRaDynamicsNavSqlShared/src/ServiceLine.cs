/*
 * Describes service-line data in the connected Dynamics NAV SQL database: which tables to read and
 * which of their columns to offer as typed, labelled fields. GetTables returns nothing unless the
 * company's Service Line table exists. When it does, GetTables lists that table under the alias
 * Lines, left-joins the service header to it under the alias Transactions, and then passes the
 * list to AddDimensionTables. GetFields builds a mostly fixed field list against those same two
 * aliases. It then probes the line and header column sets for three optional columns, and hands
 * the result and the line columns to AddDimensionFields. The aliases are the link between the two
 * methods: each field listed here names one of them, so renaming an alias in one method means
 * renaming it in the other.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Enum = System.Enum;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Registers the class under the key service-line, the same string GetEntityMetadata passes as its
/// first argument.
/// </summary>
[Entity("service-line", false, false)]
public class ServiceLine : BaseEntity
{

    /// <summary>
    /// Builds the metadata without touching the database and wraps it in an already-completed task.
    /// The request is never read, so every company and connection gets the same result.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        => Task.FromResult(new EntityMetadata("service-line", "Service lines", true, false));

    /// <summary>
    /// Produces the table list for one company. The service and credentials dictionaries are not
    /// inspected here; they are only passed on to each base helper along with the company.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // The existence check runs before anything is built. A company without a Service Line
        // table gets an empty list, so neither the header join nor any dimension table is added
        // for it.
        if (!CompanyTableExists(company, "Service Line", service, credentials))
            return [];

        // Order matters: Lines comes first because the header entry names "Lines" as the table it
        // joins to. The join list holds two column pairs: Document Type to Document Type, and No_
        // to Document No_, where Document No_ is the line column of that name listed in GetFields.
        // Because the join is a left join, a line row is kept even when no header matches it, and
        // its Transactions columns then have no values.
        List<TableMetadata> tables =
        [
            new("{Company}$Service Line")
            {
                // This alias is referenced by the header join just below, by the
                // AddDimensionTables call, and as the first argument of every Lines field in
                // GetFields.
                Alias = "Lines"
            },
            new("{Company}$Service Header", "Lines", JoinMethod.Left, ["Document Type", "Document Type", "No_", "Document No_"])
            {
                Alias = "Transactions"
            }
        ];

        // Runs only after both core tables are in the list. It receives the list itself, "Lines"
        // as the alias to hang dimension tables from, and "Service Line" as the source table name.
        // Whatever it adds therefore ends up in the returned list.
        AddDimensionTables(tables, "Lines", company, service, credentials, "Service Line");

        // When the Service Line table exists, the list holds at least the two core entries,
        // followed by whatever the dimension helper added.
        return tables;
    }

    /// <summary>
    /// Builds the field catalogue for the entity. Only three fields depend on the columns the
    /// database actually has; every other field listed here is returned whatever the schema holds.
    /// Unlike GetTables, this method does not first check that the Service Line table exists.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Unpacks the request once, so the same company, service and credentials reach both column
        // probes and AddDimensionFields.
        string company = request.Company;
        Dictionary<string, string> service = request.Service;
        Dictionary<string, string> credentials = request.Credentials;
        // Column names of the company's Service Line table. They gate the VAT _ and Dimension Set
        // ID fields and are also handed to AddDimensionFields at the end.
        HashSet<string> columns = GetColumnSet(company, "Service Line", service, credentials);
        // The header column set is consulted for one thing only: whether Country_Region Code is
        // offered under Transactions.
        HashSet<string> headerColumns = GetColumnSet(company, "Service Header", service, credentials);

        // Each entry gives the table alias from GetTables, then the database column name, then the
        // label. List fields map stored integer codes to text. For example, a line whose Document
        // Type is stored as 2 is shown as Invoice, and a Type of 4 is shown as GL account.
        List<FieldMetadata> result =
        [
            new("Lines", "Document Type", "Document type", FieldType.List, true)
            {
                // These codes run from 0 to 3, while the Type list just below starts at 1. A
                // stored Type of 0 therefore matches none of its listed items.
                ListItems = [new(0L, "Quote"), new(1L, "Order"), new(2L, "Invoice"), new(3L, "Credit memo")]
            },
            new("Lines", "Document No_", "Document number", FieldType.Text, true),
            new("Lines", "Line No_", "Line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new("Lines", "Customer No_", "Customer number", FieldType.Text, true),
            new("Lines", "Type", "Type", FieldType.List, true)
            {
                ListItems = [new(1L, "Item"), new(2L, "Resource"), new(3L, "Cost"), new(4L, "GL account")]
            },

            new FieldMetadata("Lines", "No_", "Number", FieldType.Text, true),
            new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text),
            new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text),
            new FieldMetadata("Lines", "Description", "Description", FieldType.Text, true),
            new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text),
            new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text),

            new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal),
            new FieldMetadata("Lines", "Outstanding Quantity", "Outstanting quantity", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.Decimal),

            new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Currency),
            new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency),

            new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency),
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency, true),
            new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency, true)
        ];

        // Second batch of Lines fields. Fields holding line numbers, entry numbers, percentages or
        // per-unit values carry SummaryMethod None, written as the enum member's name string, so
        // Enum.GetName yields "None". Quantity and amount fields set no SummaryMethod at all.
        // Among the list fields, Job Line Type uses codes 1 to 3, while Copy Components From
        // starts at 0 with an explicit None item.
        result.AddRange([
            new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.YesNo),

            new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal),
            new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal),
            new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },

            new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },

            new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
            new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),

            new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.Text),
            new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text),
            new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text),
            new FieldMetadata("Lines", "Job Line Type", "Job line type", FieldType.List)
            {
                ListItems = [new(1L, "Budget"), new(2L, "Billable"), new(3L, "Both budget and billable")]
            },

            new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text),
            new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Currency),
            new FieldMetadata("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.Decimal),
            new FieldMetadata("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.Decimal),
            new FieldMetadata("Lines", "Quantity Shipped", "Quantity shipped", FieldType.Decimal),
            new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal),

            new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.Text),
            new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
            new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency),
            new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
            new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text),
            new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.List)
            {
                ListItems = [new(0L, "Normal"), new(1L, "Reverse charge"), new(2L, "Full"), new(3L, "Sales tax")]
            },
            new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text),
            new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text),
            new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.Text),
            new FieldMetadata("Lines", "Area", "Area", FieldType.Text),
            new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text),
            new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text),
            new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.YesNo),
            new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text),
            new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text),
            new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
            new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text),
            new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.Text),

            new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount", FieldType.Currency),
            new FieldMetadata("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced", FieldType.Currency),
            new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.Text),
            new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency),
            new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Currency),
            new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.YesNo),
            new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency),
            new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency),
            new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Currency),
            new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text),

            new FieldMetadata("Lines", "Time Sheet No_", "Time sheet number", FieldType.Text),
            new FieldMetadata("Lines", "Time Sheet Line No_", "Time sheet line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Time Sheet Date", "Time sheet date", FieldType.Date),

            new FieldMetadata("Lines", "Job Planning Line No_", "Job planning line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Job Remaining Qty_", "Job remaining quantity", FieldType.Decimal),
            new FieldMetadata("Lines", "Job Remaining Qty_ (Base)", "Job remaining quantity (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Job Remaining Total Cost", "Job remaining total code", FieldType.Currency),
            new FieldMetadata("Lines", "Job Remaining Total Cost (LCY)", "Job remaining total code (local currency)", FieldType.Currency),
            new FieldMetadata("Lines", "Job Remaining Line Amount", "Job remaining line amount", FieldType.Currency),

            new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text),
            new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.Text),
            new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Planned", "Planned", FieldType.Text),
            new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text),
            new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Outstanding Qty_ (Base)", "Outstanding quantity (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ to Ship (Base)", "Quantity to ship (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ Shipped Not Invd_ (Base)", "Quantity shipped not invoiced (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ Shipped (Base)", "Quantity shipped (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.Decimal),

            new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text),
            new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text),

            new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.YesNo),
            new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.Text),

            new FieldMetadata("Lines", "Completely Shipped", "Completely shipped", FieldType.YesNo),

            new FieldMetadata("Lines", "Requested Delivery Date", "Requested delivery date", FieldType.Date),
            new FieldMetadata("Lines", "Promised Delivery Date", "Promised delivery date", FieldType.Date),
            new FieldMetadata("Lines", "Shipping Time", "Shipping time", FieldType.DateFormula),
            new FieldMetadata("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.Date),
            new FieldMetadata("Lines", "Shipping Agent Code", "Shipping agent code", FieldType.Text),
            new FieldMetadata("Lines", "Shipping Agent Service Code", "Shipping agent service code", FieldType.Text),

            new FieldMetadata("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Service Item No_", "Service item number", FieldType.Text),
            new FieldMetadata("Lines", "Appl_-to Service Entry", "Applied to service entry", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Service Item Line No_", "Serivce item line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Service Item Serial No_", "Service item serial number", FieldType.Text),
            new FieldMetadata("Lines", "Serv_ Price Adjmt_ Gr_ Code", "Service price adjustment group code", FieldType.Text),

            new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date),
            new FieldMetadata("Lines", "Order Date", "Order date", FieldType.Date),
            new FieldMetadata("Lines", "Needed by Date", "Needed by date", FieldType.Date),

            new FieldMetadata("Lines", "Ship-to Code", "Ship to code", FieldType.Text),

            new FieldMetadata("Lines", "Qty_ to Consume", "Quantity to consume", FieldType.Decimal),
            new FieldMetadata("Lines", "Quantity Consumed", "Quantity consumed", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ to Consume (Base)", "Quantity to consume (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ Consumed (Base)", "Quantity consumed (base)", FieldType.Decimal),

            new FieldMetadata("Lines", "Service Price Group Code", "Service price group code", FieldType.Text),

            new FieldMetadata("Lines", "Fault Area Code", "Fault area code", FieldType.Text),
            new FieldMetadata("Lines", "Symptom Code", "Symptom code", FieldType.Text),
            new FieldMetadata("Lines", "Fault Code", "Fault code", FieldType.Text),
            new FieldMetadata("Lines", "Resolution Code", "Resolution code", FieldType.Text),

            new FieldMetadata("Lines", "Exclude Warranty", "Exclude warranty", FieldType.YesNo),
            new FieldMetadata("Lines", "Warranty", "Warranty", FieldType.Text),
            new FieldMetadata("Lines", "Contract No_", "Contract number", FieldType.Text),
            new FieldMetadata("Lines", "Contract Disc_ _", "Contract discount %", FieldType.Percent)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Warranty Disc_ _", "Warranty discount %", FieldType.Percent)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },

            new FieldMetadata("Lines", "Component Line No_", "Component line number", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Spare Part Action", "Spare part action", FieldType.List)
            {
                ListItems = [new(1L, "Permanent"), new(2L, "Temporary"), new(3L, "Component replaced"), new(4L, "Component installed")]
            },
            new FieldMetadata("Lines", "Fault Reason Code", "Fault reason code", FieldType.Text),
            new FieldMetadata("Lines", "Replaced Item No_", "Replaced item number", FieldType.Text),
            new FieldMetadata("Lines", "Exclude Contract Discount", "Exclude contract discount", FieldType.YesNo),
            new FieldMetadata("Lines", "Replaced Item Type", "Replaced item type", FieldType.List)
            {
                ListItems = [new(1L, "Service item"), new(2L, "Item")]
            },

            new FieldMetadata("Lines", "Price Adjmt_ Status", "Price adjustment status", FieldType.List)
            {
                ListItems = [new(1L, "Adjusted"), new(2L, "Modified")]
            },
            new FieldMetadata("Lines", "Line Discount Type", "Line discount type", FieldType.List)
            {
                ListItems = [new(1L, "Warranty discount"), new(2L, "Contract discount"), new(3L, "Line discount"), new(4L, "Manual")]
            },
            new FieldMetadata("Lines", "Copy Components From", "Copy components from", FieldType.List)
            {
                ListItems = [new(0L, "None"), new(1L, "Item BOM"), new(2L, "Old service item"), new(3L, "Old service item w/o serial number")]
            },

            new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text),

            new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.YesNo),
            new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.Text),

            new FieldMetadata("Lines", "Qty_ Picked", "Quantity picked", FieldType.Decimal),
            new FieldMetadata("Lines", "Qty_ Picked (Base)", "Quantity picked (base)", FieldType.Decimal),
            new FieldMetadata("Lines", "Completely Picked", "Completely picked", FieldType.YesNo),
            new FieldMetadata("Lines", "Pick Qty_ (Base)", "Pick quantity (base)", FieldType.Decimal)
        ]);

        // Transactions
        result.AddRange([
            new FieldMetadata("Transactions", "Customer No_", "Customer number", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Name", "Bill to name", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Name 2", "Bill to name 2", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Address", "Bill to address line 1", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Address 2", "Bill to address line 2", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to City", "Bill to city", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Contact", "Bill to contact", FieldType.Text),
            new FieldMetadata("Transactions", "Your Reference", "Your reference", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Code", "Ship to code", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Name", "Ship to name", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Name 2", "Ship to name 2", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Address", "Ship to address line 1", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Address 2", "Ship to address line 2", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to City", "Ship to city", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Contact", "Ship to contact", FieldType.Text),
            new FieldMetadata("Transactions", "Payment Terms Code", "Payment terms code", FieldType.Text),
            new FieldMetadata("Transactions", "Due Date", "Due date", FieldType.Date),
            new FieldMetadata("Transactions", "Salesperson Code", "Salesperson code", FieldType.Text),
            new FieldMetadata("Transactions", "Name", "Name", FieldType.Text),
            new FieldMetadata("Transactions", "Name 2", "Name 2", FieldType.Text),
            new FieldMetadata("Transactions", "Address", "Address line 1", FieldType.Text),
            new FieldMetadata("Transactions", "Address 2", "Address line 2", FieldType.Text),
            new FieldMetadata("Transactions", "City", "City", FieldType.Text),
            new FieldMetadata("Transactions", "Contact Name", "Contact name", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Post Code", "Bill to postal code", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to County", "Bill to state", FieldType.Text),
            new FieldMetadata("Transactions", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text)
        ]);

        // Remaining header address fields. They come from the left-joined header, so a line
        // without a matching header has no values in them. The header's own Country_Region Code is
        // not listed here; it is added further down, and only if the header table has that column.
        result.AddRange([
            new FieldMetadata("Transactions", "Post Code", "Postal code", FieldType.Text),
            new FieldMetadata("Transactions", "County", "State", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Post Code", "Ship to postal code", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to County", "Ship to state", FieldType.Text),
            new FieldMetadata("Transactions", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text)
        ]);

        // VAT _ is offered only when the Service Line table has that column. For example, a
        // database whose line table lacks it gets a field list without Tax %.
        if (columns.Contains("VAT _"))
        {
            // Added with SummaryMethod None, in the same way as the line and discount percentage
            // fields above.
            result.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percent)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            });
        }

        // Dimension Set ID is gated the same way, on the line table's column set.
        if (columns.Contains("Dimension Set ID"))
        {
            // It is an integer key, so it gets SummaryMethod None like the other identifier
            // fields.
            result.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
            });
        }

        // This is the only check against the header's columns. GetTables joins the header table
        // itself without any such test.
        if (headerColumns.Contains("Country_Region Code"))
        {
            // The field sits under the Transactions alias because the column belongs to the joined
            // header, not to the line.
            result.Add(new FieldMetadata("Transactions", "Country_Region Code", "Country/region code", FieldType.Text));
        }

        // Called last, after every fixed and optional field, and given the same line column set as
        // the two checks above. Anything it adds therefore follows all fields built here.
        AddDimensionFields(result, company, service, credentials, columns);

        // Everything above runs synchronously, and the finished list is wrapped in a completed
        // task to fit the asynchronous signature.
        return Task.FromResult(result);
    }

}
