/*
 * Describes posted service invoice lines to the connector as a reportable entity: a fixed
 * identifier, a join graph of company-prefixed tables rooted at the invoice line table, and the
 * fields a user can pick from those tables. GetTables and GetFields are tied by one contract, the
 * alias strings: every field names its table by an alias that GetTables declares, such as Lines,
 * Header, Item or ItemVendor. Both methods read the company's schema through inherited helpers, so
 * their output depends on which tables and columns that company has. GetFields adds optional
 * fields only for columns it finds, then appends dimension fields.
 */
namespace lanleRa.DynamicsNavSql.Shared.Entities;

using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

/// <summary>
/// Registers this entity under the same identifier that GetEntityMetadata reports.
/// </summary>
[Entity("service-posted-invoice-line", false, false)]
public class ServicePostedInvoiceLine : BaseEntity
{
    /// <summary>
    /// Returns fixed metadata and does no database work, so it completes synchronously.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // The request parameter is never read, so every company gets the same name, label and
        // flags from this method. That holds even for a company without a Service Invoice Header
        // table, for which GetTables returns an empty list; the entity is still described here, it
        // just has no tables to query. Code that lists entities per company therefore cannot use
        // this result alone to tell whether the entity is usable for that company.
        return Task.FromResult(new EntityMetadata("service-posted-invoice-line", "Service posted invoice lines", true, false));
    }

    /// <summary>
    /// Builds the join graph for posted service invoice lines. "{Company}" is left in each table
    /// name as a placeholder to be filled in per company.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // If the company has no "Service Invoice Header" table, no tables are returned at all. The
        // line table and the joins below are never offered for that company.
        if (!CompanyTableExists(company, "Service Invoice Header", service, credentials))
            return [];

        // Every entry except the first names a parent alias, and that parent is always declared
        // above it. The aliases here are the table names that GetFields uses for its fields.
        List<TableMetadata> tables =
        [
            new TableMetadata("{Company}$Service Invoice Line") { Alias = "Lines" },
            new TableMetadata("{Company}$Service Invoice Header", "Lines", JoinMethod.InnerJoin, new[] { "No_", "Document No_" }) { Alias = "Header" },
            new TableMetadata("{Company}$Item", "Lines", JoinMethod.LeftOuterJoin, new[] { "No_", "No_", "Join Type", "Type" }) { Alias = "Item", Script = "select *, 1 as [Join Type] from [{Company}$Item]" },
            new TableMetadata("{Company}$Vendor", "Item", JoinMethod.LeftOuterJoin, new[] { "No_", "Vendor No_" }) { Alias = "ItemVendor" },
            new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.LeftOuterJoin, new[] { "No_", "No_", "Join Type", "Type" }) { Alias = "GLAccount", Script = "select *, 4 as [Join Type] from [{Company}$G_L Account]" },
            new TableMetadata("{Company}$Resource", "Lines", JoinMethod.LeftOuterJoin, new[] { "No_", "No_", "Join Type", "Type" }) { Alias = "Resource", Script = "select *, 2 as [Join Type] from [{Company}$Resource]" },
            new TableMetadata("{Company}$Vendor", "Resource", JoinMethod.LeftOuterJoin, new[] { "No_", "Vendor No_" }) { Alias = "ResourceVendor" },
            new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftOuterJoin, new[] { "Code", "Currency Code" }) { Alias = "Currency" },
            new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftOuterJoin, new[] { "Code", "Salesperson Code" }) { Alias = "Salesperson" },
            new TableMetadata("{Company}$Responsibility Center", "Lines", JoinMethod.LeftOuterJoin, new[] { "Code", "Responsibility Center" }) { Alias = "ResponsibilityCenter" }
        ];
        // Dimension tables hang off the "Lines" alias, so they attach to each invoice line rather
        // than to the header. They are appended after the fixed joins, so every alias they refer
        // to is already in the list.
        AddDimensionTables(tables, "Lines", company, service, credentials, "Service Invoice Line");

        // Before dimensions the list holds ten entries, and Vendor appears twice, under ItemVendor
        // and ResourceVendor, so the two vendor joins stay apart. Each key array pairs a
        // joined-table column with a parent column. The type-keyed joins rely on the constant Join
        // Type column that each Script adds: Item rows carry 1, Resource 2, G/L Account 4,
        // matching the Type codes in GetFields. So a line with Type 2 and No_ R10 matches only
        // Resource R10, even if an item R10 exists. A Cost line, Type 3, matches none of the
        // three, so their fields come back empty.
        return tables;
    }

    /// <summary>
    /// Builds the list of fields a user can pick. Optional columns and dimension fields are added
    /// only when the company's tables have them, so two companies can get different lists.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Unlike GetTables, this method does not check that the Service Invoice Header table
        // exists, so for a company without it the full fixed field list is still built even though
        // GetTables offers no tables. Only the company, service and credentials of the request are
        // read; the same three values go to every GetColumnSet call and to AddDimensionFields, so
        // all column checks and dimension fields below describe one company.
        string company = request.Company;
        // The service dictionary is passed along unchanged; this method never reads its entries
        // itself and only hands it to the inherited schema helpers, together with the credentials
        // below.
        Dictionary<string, string> service = request.Service;
        // The three column sets below are each fetched once, before the fixed list is built, and
        // are afterwards only tested with Contains. Each call of this method reads the schema
        // afresh, so a column added to a company's table shows up as a field on the next call
        // without any change here.
        Dictionary<string, string> credentials = request.Credentials;
        // This set holds the columns of the "Service Invoice Line" table. The
        // optional line fields below are checked against it.
        HashSet<string> lineColumns = GetColumnSet(company, "Service Invoice Line", service, credentials);
        // These are the columns of the "Service Invoice Header" table. This set only decides
        // whether the optional header country/region field is offered.
        HashSet<string> headerColumns = GetColumnSet(company, "Service Invoice Header", service, credentials);
        // The Currency columns are read only to decide whether the Symbol field is offered.
        HashSet<string> currencyColumns = GetColumnSet(company, "Currency", service, credentials);

        // The table name in each field must be one of the aliases from GetTables. The fixed fields
        // are assumed to exist in every company that has these tables; only the fields added after
        // the list are checked.
        List<FieldMetadata> fields =
        [
            new FieldMetadata("Lines", "Document No_", "Document number", FieldType.String),
            new FieldMetadata("Lines", "Customer No_", "Customer number", FieldType.String),
            new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Type", "Line type", FieldType.Enum, true) { ListItems =
            [
                new FieldListItemMetadata(1, "Item"),
                new FieldListItemMetadata(2, "Resource"),
                new FieldListItemMetadata(3, "Cost"),
                new FieldListItemMetadata(4, "G/L Account")
            ] },
            new FieldMetadata("Lines", "No_", "Number", FieldType.String),
            new FieldMetadata("Lines", "Location Code", "Location code", FieldType.String, false),
            new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.String, false),
            new FieldMetadata("Lines", "Description", "Description", FieldType.String),
            new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.String, false),
            new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.String, false),
            new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal),
            new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Currency, false),
            new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency, false),
            new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency, false),
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency),
            new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency),
            new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Appl_-to Item Entry", "Apply to item entry", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false),
            new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false),
            new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.String, false),
            new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.String, false),
            new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.String, false),
            new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.String, false),
            new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency, false),
            new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
            new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
            new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Normal"),
                new FieldListItemMetadata(1, "Reverse charge"),
                new FieldListItemMetadata(2, "Full"),
                new FieldListItemMetadata(3, "Sales tax")
            ] },
            new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.String, false),
            new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.String, false),
            new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.String, false),
            new FieldMetadata("Lines", "Area", "Area", FieldType.String, false),
            new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.String, false),
            new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.String, false),
            new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.String, false),
            new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.String, false),
            new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
            new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
            new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency, false),
            new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency, false),
            new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency, false),
            new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.String, false),
            new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.String, false),
            new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.String, false),
            new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
            new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.String, false),
            new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Service Item No_", "Service item number", FieldType.String, false),
            new FieldMetadata("Lines", "Appl_-to Service Entry", "Apply to service entry", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Service Item Line No_", "Service item line number", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Service Item Serial No_", "Service item serial number", FieldType.String, false),
            new FieldMetadata("Lines", "Service Item Line Description", "Service item line description", FieldType.String, false),
            new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("Lines", "Needed by Date", "Needed by date", FieldType.Date, false),
            new FieldMetadata("Lines", "Ship-to Code", "Ship to code", FieldType.String, false),
            new FieldMetadata("Lines", "Quantity Consumed", "Quantity consumed", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Qty_ Consumed (Base)", "Quantity consumed (base)", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Service Price Group Code", "Service price group code", FieldType.String, false),
            new FieldMetadata("Lines", "Fault Area Code", "Fault area code", FieldType.String, false),
            new FieldMetadata("Lines", "Symptom Code", "Symptom code", FieldType.String, false),
            new FieldMetadata("Lines", "Resolution Code", "Resolution code", FieldType.String, false),
            new FieldMetadata("Lines", "Exclude Warranty", "Exclude warranty", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Warranty", "Warranty", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Contract No_", "Contract number", FieldType.String, false),
            new FieldMetadata("Lines", "Contract Disc_ _", "Contract discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Warranty Disc_ _", "Warranty discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Component Line No_", "Component line number", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Lines", "Spare Part Action", "Spare part action", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Permanent"),
                new FieldListItemMetadata(1, "Temporary"),
                new FieldListItemMetadata(2, "Component Replaced"),
                new FieldListItemMetadata(3, "Component Installed")
            ] },
            new FieldMetadata("Lines", "Fault Reason Code", "Fault reason code", FieldType.String, false),
            new FieldMetadata("Lines", "Replaced Item No_", "Replaced item number", FieldType.String, false),
            new FieldMetadata("Lines", "Exclude Contract Discount", "Exclude contract discount", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Replaced Item Type", "Replaced item type", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Service Item"),
                new FieldListItemMetadata(1, "Item")
            ] },
            new FieldMetadata("Lines", "Price Adjmt_ Status", "Price adjustment status", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Adjusted"),
                new FieldListItemMetadata(1, "Modified")
            ] },
            new FieldMetadata("Lines", "Line Discount Type", "Line discount type", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Warranty Disc."),
                new FieldListItemMetadata(1, "Contract Disc."),
                new FieldListItemMetadata(2, "Line Disc."),
                new FieldListItemMetadata(3, "Manual")
            ] },
            new FieldMetadata("Lines", "Copy Components From", "Copy components from", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "None"),
                new FieldListItemMetadata(1, "Item BOM"),
                new FieldListItemMetadata(2, "Old Service Item"),
                new FieldListItemMetadata(3, "Old Serv.Item w/o Serial No.")
            ] },
            new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.String, false),
            new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
            new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.String, false),

            new FieldMetadata("Header", "Bill-to Name", "Header bill to name", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Address", "Header bill to address line 1", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Address 2", "Header bill to address line 2", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to City", "Header bill to city", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Contact", "Header bill to contact", FieldType.String, false),
            new FieldMetadata("Header", "Your Reference", "Header your reference", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Name", "Header ship to name", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Name 2", "Header ship to name 2", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Address", "Header ship to address line 1", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Address 2", "Header ship to address line 2", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to City", "Header ship to city", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Contact", "Header ship to contact", FieldType.String, false),
            new FieldMetadata("Header", "Due Date", "Header due date", FieldType.Date, false),
            new FieldMetadata("Header", "Currency Code", "Header currency code", FieldType.String, false),
            new FieldMetadata("Header", "Currency Factor", "Header exchange rate", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) },
            new FieldMetadata("Header", "Salesperson Code", "Header salesperson code", FieldType.String, false),
            new FieldMetadata("Header", "Name", "Header name", FieldType.String, false),
            new FieldMetadata("Header", "Name 2", "Header name 2", FieldType.String, false),
            new FieldMetadata("Header", "Address", "Header address line 1", FieldType.String, false),
            new FieldMetadata("Header", "Address 2", "Header address line 2", FieldType.String, false),
            new FieldMetadata("Header", "City", "Header city", FieldType.String, false),
            new FieldMetadata("Header", "Contact Name", "Header contact name", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Post Code", "Header bill to postal code", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to County", "Header bill to state", FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Country_Region Code", "Header bill to country/region code", FieldType.String, false),
            new FieldMetadata("Header", "Post Code", "Header postal code", FieldType.String, false),
            new FieldMetadata("Header", "County", "Header state", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Post Code", "Header ship to postal code", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to County", "Header ship to state", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Country_Region Code", "Header ship to country/region code", FieldType.String, false),
            new FieldMetadata("Header", "Correction", "Header correction", FieldType.Boolean, false),
            new FieldMetadata("Header", "Document Date", "Header document date", FieldType.Date, false),
            new FieldMetadata("Header", "Description", "Header description", FieldType.String, false),
            new FieldMetadata("Header", "Priority", "Header priority", FieldType.Enum, false) { ListItems =
            [
                new FieldListItemMetadata(0, "Low"),
                new FieldListItemMetadata(1, "Medium"),
                new FieldListItemMetadata(2, "High")
            ] },
            new FieldMetadata("Header", "Phone No_", "Header phone number", FieldType.Phone, false),
            new FieldMetadata("Header", "E-Mail", "Header email", FieldType.Email, false),
            new FieldMetadata("Header", "Phone No_ 2", "Header phone number 2", FieldType.Phone, false),
            new FieldMetadata("Header", "Fax No_", "Header fax number", FieldType.String, false),
            new FieldMetadata("Header", "Response Date", "Header response date", FieldType.Date, false),
            new FieldMetadata("Header", "Response Time", "Header response time", FieldType.Time, false),
            new FieldMetadata("Header", "Starting Date", "Header starting date", FieldType.Date, false),
            new FieldMetadata("Header", "Starting Time", "Header starting time", FieldType.Time, false),
            new FieldMetadata("Header", "Finishing Date", "Header finishing date", FieldType.Date, false),
            new FieldMetadata("Header", "Finishing Time", "Header finishing time", FieldType.Time, false),
            new FieldMetadata("Header", "Contract No_", "Header contract number", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Fax No_", "Header ship to fax number", FieldType.String, false),
            new FieldMetadata("Header", "Ship-to E-Mail", "Header ship to email", FieldType.Email, false),
            new FieldMetadata("Header", "Ship-to Phone", "Header ship to phone", FieldType.Phone, false),
            new FieldMetadata("Header", "Ship-to Phone 2", "Header ship to phone 2", FieldType.Phone, false),

            new FieldMetadata("Item", "Description", "Item description", FieldType.String, false),
            new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.String, false),
            new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Currency, false),
            new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, false),
            new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.String, false),
            new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.String, false),

            new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.String, false),
            new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.String, false),
            new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.Phone, false),
            new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, false),

            new FieldMetadata("Resource", "Name", "Resource name", FieldType.String, false),
            new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.String, false),
            new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, false),
            new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.String, false),

            new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.String, false),
            new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.String, false),
            new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.Phone, false),
            new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.Email, false),

            new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.String, false),
            new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, false),

            new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false),

            new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false),
            new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false),
            new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.Phone, false),
            new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },

            new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.Phone, false),
            new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Email, false),
        ];

        // Each optional column is offered only when the company's table actually has it. Otherwise
        // a selected field would name a column the query cannot find. These fields are appended
        // after the fixed list, so they always appear at the end.
        if (lineColumns.Contains("Pmt_ Discount Amount"))
            fields.Add(new FieldMetadata("Lines", "Pmt_ Discount Amount", "Payment discount amount", FieldType.Currency, false));
        // The join to ResponsibilityCenter in GetTables uses the line column Responsibility
        // Center, not this one, so whether this check passes has no effect on that join or on the
        // ResponsibilityCenter fields in the fixed list. Because the optional fields are appended
        // in the order they are tested, a company with all six optional columns gets them after
        // the last ResponsibilityCenter field, with Pmt_ Discount Amount first and the currency
        // Symbol last, followed by any dimension fields.
        if (lineColumns.Contains("Responsibility Center Code"))
            fields.Add(new FieldMetadata("Lines", "Responsibility Center Code", "Responsibility center code", FieldType.String, false));
        // The tax rate is a percentage, so its summary is set to None, as for the other percentage
        // fields in the fixed list; adding rates across lines gives no usable figure, since two
        // lines at 25 would show 50. When the column is missing, no tax-rate field is offered,
        // while the tax base amount, tax difference and other tax fields in the fixed list are
        // still offered, because they are not checked.
        if (lineColumns.Contains("VAT _"))
            fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) });
        // Dimension Set ID is an identifier, so it gets no summary here, while VendorLedgerEntry
        // gives the same column a Sum summary. It is added before AddDimensionFields runs, so it
        // precedes any dimension fields in the returned list. The check reads lineColumns, the
        // same set that is later passed to AddDimensionFields, so both decisions rest on the line
        // table's columns.
        if (lineColumns.Contains("Dimension Set ID"))
            fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.None) });
        // headerColumns is used only by this check. The bill-to and ship-to country/region codes
        // are in the fixed list with no test, while the plain header country/region code is
        // offered only when the header table has that column. The field's table is Header, the
        // alias of the inner-joined header table, so every line that is returned has a header row
        // this value can come from.
        if (headerColumns.Contains("Country_Region Code"))
            fields.Add(new FieldMetadata("Header", "Country_Region Code", "Header country/region code", FieldType.String, false));
        // currencyColumns is used only by this check. The Currency table is left-joined on the
        // header's Currency Code, so for an invoice with no matching currency row the Symbol and
        // Description fields come back empty while the line itself is still returned. If the
        // Currency table lacks a Symbol column, only the currency Description from the fixed list
        // is offered for that table.
        if (currencyColumns.Contains("Symbol"))
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));

        // This receives the line table's column set, so any dimension fields it adds are judged
        // against the line table, not the header.
        AddDimensionFields(fields, company, service, credentials, lineColumns);

        // The work above is synchronous, so the result is returned as an already completed task.
        return Task.FromResult(fields);
    }
}
