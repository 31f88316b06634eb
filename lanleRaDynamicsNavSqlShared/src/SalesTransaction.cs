/*
 * Describes sales documents held in a Dynamics NAV SQL database. The Entity attribute registers
 * the class under a route key, and its three overrides report the entity's id and label, the
 * tables to join, and the fields that can be read. GetTables roots the query at the company's
 * Sales Header table under the alias "Header" and left-joins twelve lookup tables, then the
 * dimension tables added by AddDimensionTables. GetFields binds each field to one of those
 * aliases, or to no table when a SQL subquery computes the field, so the two methods share a set
 * of alias names that must change together. GetFields also reads the NAV version and the column
 * sets of four tables through helper calls, and offers an optional field only when those reads
 * show that it is supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The route key "sales-transaction" matches the id returned by GetEntityMetadata. The two should
/// change together.
/// </summary>
[Entity("sales-transaction", false, false)]
public class SalesTransaction : BaseEntity
{
    /// <summary>
    /// The entity is described by a fixed id and label. The two flags passed to the metadata are
    /// constants, so this method never touches the database.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // The result is an already-completed task, so awaiting it never waits on any I/O. The
        // first argument repeats the route key from the Entity attribute. The other arguments are
        // literals, and the request is never read, so every call returns the same values whatever
        // the request holds.
        return Task.FromResult(new EntityMetadata("sales-transaction", "Sales transactions", true, false));
    }

    /// <summary>
    /// This method builds the FROM clause as one root table and its joins. Every join is a LEFT
    /// JOIN, so a header whose code points to no lookup row is still returned, with null lookup
    /// fields.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // A new list is built on every call, so a caller can add to or reorder the result without
        // affecting later calls. Entries are appended with the root first, then the twelve fixed
        // lookups, then the dimension tables.
        var tables = new List<TableMetadata>();

        // The header is the root table. Every join below names "Header" as its parent, so its
        // alias must stay "Header", and all field definitions refer to it by that name.
        tables.Add(new TableMetadata("{Company}$Sales Header"){ Alias = "Header" });

        // Salesperson
        tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftJoin, "Code", "Salesperson Code") { Alias = "Salesperson" });

        // Currency
        tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftJoin, "Code", "Currency Code") { Alias = "Currency" });

        // Campaign
        tables.Add(new TableMetadata("{Company}$Campaign", "Header", JoinMethod.LeftJoin, "No_", "Campaign No_") { Alias = "Campaign" });

        // Payment Terms
        tables.Add(new TableMetadata("{Company}$Payment Terms", "Header", JoinMethod.LeftJoin, "Code", "Payment Terms Code") { Alias = "PaymentTerms" });

        // Location
        tables.Add(new TableMetadata("{Company}$Location", "Header", JoinMethod.LeftJoin, "Code", "Location Code") { Alias = "Location" });

        // Transaction Type
        tables.Add(new TableMetadata("{Company}$Transaction Type", "Header", JoinMethod.LeftJoin, "Code", "Transaction Type") { Alias = "TransactionType" });

        // Shipment Method
        tables.Add(new TableMetadata("{Company}$Shipment Method", "Header", JoinMethod.LeftJoin, "Code", "Shipment Method Code") { Alias = "ShipmentMethod" });

        // Shipping Agent
        tables.Add(new TableMetadata("{Company}$Shipping Agent", "Header", JoinMethod.LeftJoin, "Code", "Shipping Agent Code") { Alias = "ShippingAgent" });

        // Shipping Agent Services
        tables.Add(new TableMetadata("{Company}$Shipping Agent Services", "Header", JoinMethod.LeftJoin) { Alias = "ShippingAgentServices", JoinFields = new Dictionary<string, string>
        {
            ["Shipping Agent Code"] = "Shipping Agent Code",
            ["Code"] = "Shipping Agent Service Code"
        } });

        // Payment Method
        tables.Add(new TableMetadata("{Company}$Payment Method", "Header", JoinMethod.LeftJoin, "Code", "Payment Method Code") { Alias = "PaymentMethod" });

        // Transport Method
        tables.Add(new TableMetadata("{Company}$Transport Method", "Header", JoinMethod.LeftJoin, "Code", "Transport Method") { Alias = "TransportMethod" });

        // Responsibility Center
        tables.Add(new TableMetadata("{Company}$Responsibility Center", "Header", JoinMethod.LeftJoin, "Code", "Responsibility Center") { Alias = "ResponsibilityCenter" });

        // The dimension joins also hang off "Header". They are added last, after the fixed
        // lookups, so those aliases are already defined.
        AddDimensionTables(tables, "Header", company, service, credentials, "Sales Header");

        // Every lookup except Shipping Agent Services matches one column of the lookup table to
        // one header column, as in Currency.Code against Header.Currency Code. Shipping Agent
        // Services matches two pairs. A header with agent "A" and service "EXP" joins only the
        // service row whose agent is A and whose code is EXP. Matching on Code alone would join
        // the "EXP" service of every agent and repeat the header row once per match.
        return tables;
    }

    /// <summary>
    /// This method lists the fixed header and lookup fields first, then the per-document line
    /// totals, then fields added only when the database version or the table's columns support
    /// them. GetTables must define every alias used here, or the field refers to a table that is
    /// not in the query.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // The company name goes to the column and dimension reads below. The subquery scripts in
        // the list never use it: they carry the <<COMPANY_NAME>> token in their table names, while
        // GetTables writes {Company}. These are two different tokens, so a new script must use the
        // form its neighbours use.
        var company = request.Company;
        var service = request.Service;
        // The service and credentials are passed as a pair to every database read in this method:
        // the version read, each GetColumnSet call and AddDimensionFields.
        var credentials = request.Credentials;
        // The version is read before any field is built, because the block near the end of the
        // method depends on it.
        var navVersion = DatabaseHelper.GetNavVersion(service, credentials);
        // The column sets are read once, here, and reused by the checks below. The Salesperson and
        // Payment Terms tables are read later, only where they are needed.
        var headerColumns = GetColumnSet(company, "Sales Header", service, credentials);
        // Each column set is only ever asked Contains, so a column that is missing simply leaves
        // its field out and raises no error. Only the Symbol check below uses currencyColumns,
        // while headerColumns is also handed to AddDimensionFields.
        var currencyColumns = GetColumnSet(company, "Currency", service, credentials);

        // Fields with an empty table name are computed by SQL subqueries, not read from a table.
        // Each subquery links to the header through the "[Header]" alias, so they depend on that
        // alias as well.
        var fields = new List<FieldMetadata>
        {
            new("Header", "Document Type", "Document type", FieldType.List, true)
            {
                // Option values are stored as integers in the Sales Header, so each list item
                // pairs that integer with its label. The numbers must follow the order of the
                // table's option field, and a value with no entry here gets no label.
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit_Memo"), new FieldListItemMetadata(4, "Blanket_Order"), new FieldListItemMetadata(5, "Return_Order") }
            },
            new("Header", "No_", "Document number", FieldType.String, true),
            new("Header", "Sell-to Customer No_", "Sell to customer number", FieldType.String, true),
            new("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.String, true),
            new("Header", "Bill-to Name", "Bill to name", FieldType.String, true),
            new("Header", "Bill-to Name 2", "Bill to name 2", FieldType.String),
            new("Header", "Bill-to Address", "Bill to address line 1", FieldType.String),
            new("Header", "Bill-to Address 2", "Bill to address line 2", FieldType.String),
            new("Header", "Bill-to City", "Bill to city", FieldType.String),
            new("Header", "Bill-to Contact", "Bill to contact", FieldType.String),
            new("Header", "Your Reference", "Your reference", FieldType.String),
            new("Header", "Ship-to Code", "Ship to code", FieldType.String),
            new("Header", "Ship-to Name", "Ship to name", FieldType.String),
            new("Header", "Ship-to Name 2", "Ship to name 2", FieldType.String),
            new("Header", "Ship-to Address", "Ship to address line 1", FieldType.String),
            new("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.String),
            new("Header", "Ship-to City", "Ship to city", FieldType.String),
            new("Header", "Ship-to Contact", "Ship to contact", FieldType.String),
            new("Header", "Order Date", "Order date", FieldType.Date),
            new("Header", "Posting Date", "Posting date", FieldType.Date),
            new("Header", "Shipment Date", "Shipment date", FieldType.Date),
            new("Header", "Posting Description", "Posting description", FieldType.String),
            new("Header", "Payment Terms Code", "Payment terms code", FieldType.String),
            new("Header", "Due Date", "Due date", FieldType.Date),
            new("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.Date),
            new("Header", "Shipment Method Code", "Shipment method code", FieldType.String),
            new("Header", "Location Code", "Location code", FieldType.String),
            new("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String),
            new("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String),
            new("Header", "Customer Posting Group", "Customer posting group", FieldType.String),
            new("Header", "Currency Code", "Currency code", FieldType.String),
            new("Header", "Currency Factor", "Exchange rate", FieldType.Decimal) { SummaryMethod = nameof(SummaryMethod.Average) },
            new("Header", "Customer Price Group", "Customer price group", FieldType.String),
            new("Header", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
            new("Header", "Invoice Disc_ Code", "Invoice discount code", FieldType.String),
            new("Header", "Customer Disc_ Group", "Customer discount group", FieldType.String),
            new("Header", "Language Code", "Language code", FieldType.String),
            new("Header", "Salesperson Code", "Salesperson code", FieldType.String),
            new("Header", "Order Class", "Order class", FieldType.String),
            new("Header", "No_ Printed", "Number of times printed", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Average) },
            new("Header", "On Hold", "On hold", FieldType.Boolean),
            new("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"), new FieldListItemMetadata(6, "Refund") }
            },
            new("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.String),
            new("Header", "Bal_ Account No_", "Balance account number", FieldType.String),
            new("Header", "Ship", "Ship", FieldType.Boolean),
            new("Header", "Invoice", "Invoice", FieldType.Boolean),
            new("Header", "Shipping No_", "Shipping number", FieldType.String),
            new("Header", "Posting No_", "Posting number", FieldType.String),
            new("Header", "Last Shipping No_", "Last shipping number", FieldType.String),
            new("Header", "Last Posting No_", "Last posting number", FieldType.String),
            new("Header", "VAT Registration No_", "Tax registration number", FieldType.String),
            new("Header", "Combine Shipments", "Combine shipments", FieldType.Boolean),
            new("Header", "Reason Code", "Reason code", FieldType.String),
            new("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String),
            new("Header", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean),
            new("Header", "Transaction Type", "Transaction type", FieldType.String),
            new("Header", "Transport Method", "Transport method", FieldType.String),
            new("Header", "Sell-to Customer Name", "Sell to customer name", FieldType.String),
            new("Header", "Sell-to Customer Name 2", "Sell to customer name 2", FieldType.String),
            new("Header", "Sell-to Address", "Sell to address line 1", FieldType.String),
            new("Header", "Sell-to Address 2", "Sell to address line 2", FieldType.String),
            new("Header", "Sell-to City", "Sell to city", FieldType.String),
            new("Header", "Sell-to Contact", "Sell to contact", FieldType.String),
            new("Header", "Bill-to Post Code", "Bill to postal code", FieldType.String),
            new("Header", "Bill-to County", "Bill to state", FieldType.String),
            new("Header", "Sell-to Post Code", "Sell to postal code", FieldType.String),
            new("Header", "Sell-to County", "Sell to state", FieldType.String),
            new("Header", "Ship-to Post Code", "Ship to postal code", FieldType.String),
            new("Header", "Ship-to County", "Ship to state", FieldType.String),
            new("Header", "Bal_ Account Type", "Balance account type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Bank account") }
            },
            new("Header", "Exit Point", "Exit point", FieldType.String),
            new("Header", "Correction", "Correction", FieldType.Boolean),
            new("Header", "Document Date", "Document date", FieldType.Date, true),
            new("Header", "External Document No_", "External document number", FieldType.String),
            new("Header", "Area", "Area", FieldType.String),
            new("Header", "Transaction Specification", "Transaction specification", FieldType.String),
            new("Header", "Shipping Agent Code", "Shipping agent code", FieldType.String),
            new("Header", "Package Tracking No_", "Package tracking number", FieldType.String),
            new("Header", "Tax Area Code", "Tax area code", FieldType.String),
            new("Header", "Tax Liable", "Tax liable", FieldType.Boolean),
            new("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String),
            new("Header", "Reserve", "Reserve", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Never"), new FieldListItemMetadata(1, "Optional"), new FieldListItemMetadata(2, "Always") }
            },
            new("Header", "Applies-to ID", "Applies to ID", FieldType.String),
            new("Header", "Status", "Status", FieldType.List, true)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Open"), new FieldListItemMetadata(1, "Released"), new FieldListItemMetadata(2, "Pending Approval"), new FieldListItemMetadata(3, "Pending Prepayment") }
            },
            new("Header", "Invoice Discount Calculation", "Invoice discount calculation", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "None"), new FieldListItemMetadata(1, "Percent"), new FieldListItemMetadata(2, "Amount") }
            },
            new("Header", "Invoice Discount Value", "Invoice discount amount", FieldType.Money),
            new("Header", "Send IC Document", "Send IC document", FieldType.Boolean),
            new("Header", "IC Status", "IC status", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "New"), new FieldListItemMetadata(1, "Pending"), new FieldListItemMetadata(2, "Sent") }
            },
            new("Header", "Sell-to IC Partner Code", "Sell to IC partner code", FieldType.String),
            new("Header", "Bill-to IC Partner Code", "Bill to IC partner code", FieldType.String),
            new("Header", "IC Direction", "IC direction", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Outgoing"), new FieldListItemMetadata(1, "Incoming") }
            },
            new("Header", "Doc_ No_ Occurrence", "Document number occurrence", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Average) },
            new("Header", "Campaign No_", "Campaign number", FieldType.String),
            new("Header", "Sell-to Customer Template Code", "Sell to customer template code", FieldType.String),
            new("Header", "Sell-to Contact No_", "Sell to contact number", FieldType.String),
            new("Header", "Bill-to Contact No_", "Bill to contact number", FieldType.String),
            new("Header", "Bill-to Customer Template Code", "Bill to customer template code", FieldType.String),
            new("Header", "Opportunity No_", "Opportunity number", FieldType.String),
            new("Header", "Responsibility Center", "Responsibility center", FieldType.String),
            new("Header", "Shipping Advice", "Shipping advice", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Partial"), new FieldListItemMetadata(1, "Complete") }
            },
            new("Header", "Posting from Whse_ Ref_", "Posting from warehouse reference", FieldType.String),
            new("Header", "Requested Delivery Date", "Requested delivery date", FieldType.Date),
            new("Header", "Promised Delivery Date", "Promised delivery date", FieldType.Date),
            new("Header", "Shipping Time", "Shipping time", FieldType.Duration),
            new("Header", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.String),
            new("Header", "Shipping Agent Service Code", "Shipping agent service code", FieldType.String),
            new("Header", "Receive", "Receive", FieldType.Boolean),
            new("Header", "Return Receipt No_", "Return receipt number", FieldType.String),
            new("Header", "Last Return Receipt No_", "Last receipt return number", FieldType.String),
            new("Header", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
            new("Header", "Get Shipment Used", "Get shipment used", FieldType.Boolean),
            new("Header", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.String),
            new("Header", "Tax Exemption No_", "Tax exemption number", FieldType.String),
            new("Salesperson", "Name", "Salesperson name", FieldType.String),
            new("Salesperson", "E-Mail", "Salesperson email", FieldType.EmailAddress),
            new("Salesperson", "Phone No_", "Salesperson phone", FieldType.PhoneNumber),
            new("Currency", "Description", "Currency description", FieldType.String),
            new("Campaign", "Description", "Campaign description", FieldType.String),
            new("Campaign", "Starting Date", "Campaign starting date", FieldType.Date),
            new("Campaign", "Ending Date", "Campaign ending date", FieldType.Date),
            new("Campaign", "Status Code", "Campaign status code", FieldType.String),
            new("PaymentTerms", "Description", "Payment terms description", FieldType.String),
            new("Location", "Name", "Location name", FieldType.String),
            new("Location", "Name 2", "Location name 2", FieldType.String),
            new("Location", "Contact", "Location contact", FieldType.String),
            new("Location", "Phone No_", "Location phone", FieldType.PhoneNumber),
            new("Location", "E-Mail", "Location email", FieldType.EmailAddress),
            new("TransactionType", "Description", "Transaction type description", FieldType.String),
            new("ShipmentMethod", "Description", "Shipment method description", FieldType.String),
            new("ShippingAgent", "Name", "Shipping agent name", FieldType.String),
            new("ShippingAgent", "Account No_", "Shipping agent account number", FieldType.String),
            new("ShippingAgent", "Internet Address", "Shipping agent internet address", FieldType.Url),
            new("ShippingAgentServices", "Description", "Shipping agent service description", FieldType.String),
            new("PaymentMethod", "Description", "Payment method description", FieldType.String),
            new("TransportMethod", "Description", "Transport method description", FieldType.String),
            new("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.String),
            new("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.String),
            new("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.String),
            new("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.PhoneNumber),
            new("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.EmailAddress),
            new("", "Sales Line Count", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI),
                SummaryMethod = nameof(SummaryMethod.Average)
            },
            new("", "Sales Line Quantity", FieldType.Decimal)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Amount", FieldType.Money, true)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Amount Including VAT", FieldType.Money, true)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Discount Amount", FieldType.Money)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Outstanding Quantity", FieldType.Decimal)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Outstanding Quantity]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Outstanding Amount", FieldType.Money)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Outstanding Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Gross Weight", FieldType.Decimal)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Gross Weight]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Sales Line Net Weight", FieldType.Decimal)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Net Weight]), 0) FROM [<<COMPANY_NAME>>$Sales Line] sl WHERE sl.[Document No_] = [Header].[No_] AND sl.[Document Type] = [Header].[Document Type])",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            },
            new("", "Related record ID", FieldType.String)
            {
                Script = "'36, ' + CAST([Header].[Document Type] AS VARCHAR) + ', ' + CAST([Header].[No_] AS VARCHAR)",
                ScriptLanguage = nameof(ScriptLanguage.ANSI)
            }
        };

        // Dimension fields are added before any version- or column-dependent field, so they follow
        // the fixed header fields in the list whatever the database supports.
        AddDimensionFields(fields, company, service, credentials, headerColumns);

        // Each optional field below is offered only when its column exists in this company's Sales
        // Header. Adding a column that is missing from the table would produce SQL that references
        // an unknown column.
        if (headerColumns.Contains("Payment Discount _"))
        {
            // Percentages such as this one are averaged when rows are summarised, because adding
            // them together would not give a meaningful figure.
            fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        // This check decides only whether the header's code field appears. The PaymentMethod
        // Description field in the fixed list does not depend on it.
        if (headerColumns.Contains("Payment Method Code"))
        {
            // The Payment Method join is always present in GetTables, but its code field on the
            // header is listed only when the column exists.
            fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.String));
        }

        // Dimension Set ID is an integer field and uses Average. Every integer field in this
        // method does the same, including No_ Printed and Sales Line Count. Among the decimal
        // fields only Currency Factor sets Average, and the Sales Line quantity and weight totals
        // leave SummaryMethod unset.
        if (headerColumns.Contains("Dimension Set ID"))
        {
            fields.Add(new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        // Each column has its own Contains check, so one missing column drops only its own field
        // and never its neighbours. The order of these blocks sets the order in which the optional
        // fields appear after the dimension fields.
        if (headerColumns.Contains("Direct Debit Mandate ID"))
        {
            fields.Add(new FieldMetadata("Header", "Direct Debit Mandate ID", "Direct debit mandate ID", FieldType.String));
        }

        // The symbol column is checked on the Currency table, since the field belongs to the
        // "Currency" join rather than the header.
        if (currencyColumns.Contains("Symbol"))
        {
            // The Currency join is listed in GetTables whatever this check finds, so only the
            // Symbol field itself depends on the column being present.
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String));
        }

        // No Boolean field in this method sets a summary method, and this one follows suit.
        if (headerColumns.Contains("Print Posted Documents"))
        {
            fields.Add(new FieldMetadata("Header", "Print Posted Documents", "Print posted documents", FieldType.Boolean));
        }

        // The four prepayment number fields share one check on "Prepayment No_". All four are
        // assumed to be present whenever that column exists.
        if (headerColumns.Contains("Prepayment No_"))
        {
            // The prepayment document numbers come in pairs, current then last, in the same way as
            // Shipping No_ and Last Shipping No_ and Posting No_ and Last Posting No_ in the fixed
            // list.
            fields.Add(new FieldMetadata("Header", "Prepayment No_", "Prepayment number", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Last Prepayment No_", "Last prepayment number", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Prepmt_ Cr_ Memo No_", "Prepayment credit memo number", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Last Prepmt_ Cr_ Memo No_", "Last prepayment credit memo number", FieldType.String));
        }

        // The tax country field is checked apart from the three address country fields that
        // follow, so it can appear without them, and they without it.
        if (headerColumns.Contains("VAT Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.String));
        }

        // The three address country fields are checked one by one, so a table that holds only the
        // bill-to column gets only that field. When all three exist, they are added in the order
        // bill-to, sell-to, ship-to.
        if (headerColumns.Contains("Bill-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.String));
        }

        if (headerColumns.Contains("Sell-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Sell-to Country_Region Code", "Sell to country/region code", FieldType.String));
        }

        if (headerColumns.Contains("Ship-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.String));
        }

        if (headerColumns.Contains("VAT Base Discount _"))
        {
            fields.Add(new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        // The prepayment terms fields share one check on "Prepayment _". All seven are assumed to
        // be present whenever that column exists.
        if (headerColumns.Contains("Prepayment _"))
        {
            // Of these seven fields, only the two percentages set Average. The Boolean, the two
            // dates, the description and the terms code set no summary method.
            fields.Add(new FieldMetadata("Header", "Prepayment _", "Prepayment %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
            fields.Add(new FieldMetadata("Header", "Compress Prepayment", "Compress prepayment", FieldType.Boolean));
            fields.Add(new FieldMetadata("Header", "Prepayment Due Date", "Prepayment due date", FieldType.Date));
            fields.Add(new FieldMetadata("Header", "Prepmt_ Posting Description", "Prepayment posting description", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Prepmt_ Pmt_ Discount Date", "Prepayment payment discount date", FieldType.Date));
            fields.Add(new FieldMetadata("Header", "Prepmt_ Payment Terms Code", "Prepayment payment terms code", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Prepmt_ Payment Discount _", "Prepayment payment discount %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        if (headerColumns.Contains("Quote No_"))
        {
            fields.Add(new FieldMetadata("Header", "Quote No_", "Quote number", FieldType.String));
        }

        if (headerColumns.Contains("Job Queue Status"))
        {
            // The option list starts at 1, so a stored 0 matches none of the three items.
            // Applies-to Doc_ Type in the fixed list also starts at 1, while the other option
            // lists in this method start at 0.
            fields.Add(new FieldMetadata("Header", "Job Queue Status", "Job queue status", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Scheduled for posting"), new FieldListItemMetadata(2, "Error"), new FieldListItemMetadata(3, "Posting") }
            });
        }

        // The entry ID is checked apart from Job Queue Status, so either field can appear without
        // the other.
        if (headerColumns.Contains("Job Queue Entry ID"))
        {
            fields.Add(new FieldMetadata("Header", "Job Queue Entry ID", "Job queue entry ID", FieldType.String));
        }

        // This is an integer, so like the other integer fields it averages when rows are
        // summarised.
        if (headerColumns.Contains("Incoming Document Entry No_"))
        {
            fields.Add(new FieldMetadata("Header", "Incoming Document Entry No_", "Incoming document entry number", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        if (headerColumns.Contains("Assigned User ID"))
        {
            fields.Add(new FieldMetadata("Header", "Assigned User ID", "Assigned user ID", FieldType.String));
        }

        if (headerColumns.Contains("STE Transaction ID"))
        {
            fields.Add(new FieldMetadata("Header", "STE Transaction ID", "STE transaction ID", FieldType.String));
        }

        if (headerColumns.Contains("Prepmt_ Include Tax"))
        {
            fields.Add(new FieldMetadata("Header", "Prepmt_ Include Tax", "Prepayment includes tax", FieldType.Boolean));
        }

        // This column set is read from the joined Salesperson_Purchaser table, not from the
        // header. The field is bound to the "Salesperson" alias, so that join must remain in
        // GetTables.
        if (GetColumnSet(company, "Salesperson_Purchaser", service, credentials).Contains("Commission _"))
        {
            // The Salesperson_Purchaser column set is read here on demand and not kept, since
            // nothing else in the method uses it. Whether or not the column exists, the
            // Salesperson join still supplies the name, email and phone fields from the fixed
            // list.
            fields.Add(new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        // This check reads the Payment Terms table and depends on the "PaymentTerms" join alias
        // defined in GetTables.
        if (GetColumnSet(company, "Payment Terms", service, credentials).Contains("Discount _"))
        {
            // Payment Terms is searched for "Discount _", not for the header's "Payment Discount
            // _" checked earlier. The two checks read different tables and can differ, so a
            // database may expose both percentages, one, or neither.
            fields.Add(new FieldMetadata("PaymentTerms", "Discount _", "Payment terms discount %", FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.Average) });
        }

        // These fields depend on the number that DatabaseHelper.GetNavVersion returns, not on a
        // column check. They are listed only when that number is 91481 or higher, and any lower
        // value leaves them out.
        if (navVersion >= 91481)
        {
            // For example, a version of 91481 adds all seven fields and 91480 adds none. There is
            // no column check in this block, so each of these names must exist in Sales Header at
            // or above that version, or the generated SQL would name an unknown column.
            fields.Add(new FieldMetadata("Header", "Work Description", "Work description", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Payment Service Set ID", "Payment service set ID", FieldType.String));
            fields.Add(new FieldMetadata("Header", "Quote Valid Until Date", "Quote valid until date", FieldType.Date));
            fields.Add(new FieldMetadata("Header", "Quote Sent to Customer", "Quote sent to customer", FieldType.Boolean));
            fields.Add(new FieldMetadata("Header", "Quote Accepted", "Quote accepted", FieldType.Boolean));
            fields.Add(new FieldMetadata("Header", "Quote Accepted Date", "Quote accepted date", FieldType.Date));
            // Id is the only field in this entity typed as Guid. Payment Service Set ID, in the
            // same block, is kept as a string.
            fields.Add(new FieldMetadata("Header", "Id", "ID", FieldType.Guid));
        }

        // Each Sales Line subquery in the list matches lines on both Document No_ and Document
        // Type, so an order and a quote that share a number are totalled apart. For order 1001
        // with lines of quantity 3 and 5, Sales Line Quantity is 8 and Sales Line Count is 2. With
        // no lines, SUM gives NULL, COALESCE turns it into 0, and COUNT(*) gives 0. Related record
        // ID for that header, Document Type 1, reads "36, 1, 1001".
        return Task.FromResult(fields);
    }
}
