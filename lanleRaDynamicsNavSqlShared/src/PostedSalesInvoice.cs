/*
 * Describes the posted sales invoice entity to the connector: its key, the SQL tables that feed it
 * and the fields a caller can pick from. GetTables starts from the sales invoice header under the
 * alias Header and hangs left joins to lookup tables off it. GetFields lists header, joined-table
 * and subquery fields that refer to those same aliases, so the two methods must agree on every
 * alias. Both methods read the installed tables' columns through GetColumnSet and include some
 * joins and fields only when the matching column exists. Dimension tables and fields are handed to
 * base-class helpers as the last step of each method.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;
using Enums = lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// GetEntityMetadata reports the same key string as this attribute, so a rename has to be made in
/// both places.
/// </summary>
[Entity("posted-sales-invoice", false, false)]
public class PostedSalesInvoice : BaseEntity
{
    /// <summary>
    /// The request argument is not read, so the result is the same for every company, and it is
    /// returned as an already completed task.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("posted-sales-invoice", "Posted sales invoices", true, false));
    }

    /// <summary>
    /// Returns the table graph for one company: the header table first, then each lookup table
    /// joined to it by alias. Each join key array pairs a column of the joined table with a header
    /// column, for example Currency.Code against Header.Currency Code. The Campaign case bears this
    /// out, since its condition checks the second name against the header's columns.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var tables = new List<TableMetadata>();
        // Read once, before any table is added, and consulted for both optional joins below.
        var headerColumns = GetColumnSet(company, "Sales Invoice Header", service, credentials);

        // The base table has no parent or join. Every later entry names Header as its parent, so
        // this alias anchors the whole list and is also what the [Header].[No_] references in
        // GetFields' scripts point at. The {Company} token stands in the table name in place of a
        // fixed company.
        tables.Add(new TableMetadata("{Company}$Sales Invoice Header") { Alias = "Header" });
        // A left join keeps each invoice row even when its salesperson code has no matching row;
        // the Salesperson fields then come back empty instead of the invoice being dropped.
        tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.Left,
            new string[] { "Code", "Salesperson Code" }) { Alias = "Salesperson" });
        // Joined on the header's Currency Code; an invoice whose code matches no Currency row
        // keeps its row but gets empty Currency Description and Symbol values.
        tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.Left,
            new string[] { "Code", "Currency Code" }) { Alias = "Currency" });
        // This join is added only when the header has the "Campaign No_" column, like the header's
        // "Campaign No_" field.
        if (headerColumns.Contains("Campaign No_"))
        {
            tables.Add(new TableMetadata("{Company}$Campaign", "Header", JoinMethod.Left,
                new string[] { "No_", "Campaign No_" }) { Alias = "Campaign" });
        }
        // The remaining joins follow the same pattern: the lookup table's Code against one header
        // column, left joined, under an alias of its own.
        tables.Add(new TableMetadata("{Company}$Payment Terms", "Header", JoinMethod.Left,
            new string[] { "Code", "Payment Terms Code" }) { Alias = "PaymentTerms" });
        tables.Add(new TableMetadata("{Company}$Location", "Header", JoinMethod.Left,
            new string[] { "Code", "Location Code" }) { Alias = "Location" });
        // Unlike the other joins here, the header side of this key and of the Transport Method
        // join has no Code suffix; the header columns are named just Transaction Type and
        // Transport Method.
        tables.Add(new TableMetadata("{Company}$Transaction Type", "Header", JoinMethod.Left,
            new string[] { "Code", "Transaction Type" }) { Alias = "TransactionType" });
        tables.Add(new TableMetadata("{Company}$Shipment Method", "Header", JoinMethod.Left,
            new string[] { "Code", "Shipment Method Code" }) { Alias = "ShipmentMethod" });
        tables.Add(new TableMetadata("{Company}$Shipping Agent", "Header", JoinMethod.Left,
            new string[] { "Code", "Shipping Agent Code" }) { Alias = "ShippingAgent" });
        // This join is added only when the header has the "Payment Method Code" column, like the
        // header's "Payment Method Code" field.
        if (headerColumns.Contains("Payment Method Code"))
        {
            tables.Add(new TableMetadata("{Company}$Payment Method", "Header", JoinMethod.Left,
                new string[] { "Code", "Payment Method Code" }) { Alias = "PaymentMethod" });
        }
        tables.Add(new TableMetadata("{Company}$Transport Method", "Header", JoinMethod.Left,
            new string[] { "Code", "Transport Method" }) { Alias = "TransportMethod" });
        tables.Add(new TableMetadata("{Company}$Responsibility Center", "Header", JoinMethod.Left,
            new string[] { "Code", "Responsibility Center" }) { Alias = "ResponsibilityCenter" });

        // Runs after all fixed joins and receives the list, the Header alias as parent and the
        // header's table name, so the helper can add its tables to this same list.
        AddDimensionTables(tables, "Header", company, service, credentials, "Sales Invoice Header");

        return tables;
    }

    /// <summary>
    /// Lists the selectable fields for the request's company. Fixed header, joined and scripted
    /// fields come first in one initializer, then conditional fields in the order of the if blocks,
    /// and dimension fields last. Each joined field names an alias from GetTables, so an alias
    /// renamed there must be renamed here too.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Unpacked once so the four column lookups and the dimension helper all use the same
        // company, service and credentials.
        string company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;

        // The header set is read up front and checked by most of the if blocks below, so each of
        // those header fields is listed only when the installed header table has that column.
        var headerColumns = GetColumnSet(company, "Sales Invoice Header", service, credentials);
        // Each of these three lookup-table sets feeds exactly one check: currency for Symbol,
        // salesperson for Commission _ and payment terms for Discount _.
        var currencyColumns = GetColumnSet(company, "Currency", service, credentials);
        var salespersonColumns = GetColumnSet(company, "Salesperson_Purchaser", service, credentials);
        var paymentTermsColumns = GetColumnSet(company, "Payment Terms", service, credentials);

        // Header fields use the header's own column names, and joined fields use the aliases from
        // GetTables. The five scripted fields have an empty alias and supply a T-SQL subquery
        // instead, each tied to the row by [Header].[No_] against the line table's Document No_,
        // with <<COMPANY_NAME>> rather than {Company} as the company token. COALESCE turns the
        // NULL that SUM gives over zero rows into 0: two lines of 100 and 50 yield 150, no lines
        // yield 0, and COUNT(*) already yields 0.
        var fields = new List<FieldMetadata>
        {
            // Main fields
            new FieldMetadata("Header", "No_", "Invoice number", Enums.FieldType.String, true),
            new FieldMetadata("Header", "Sell-to Customer No_", "Sell to customer number", Enums.FieldType.String, true),
            new FieldMetadata("Header", "Bill-to Customer No_", "Bill to customer number", Enums.FieldType.String, true),
            new FieldMetadata("Header", "Bill-to Name", "Bill to name", Enums.FieldType.String, true),
            new FieldMetadata("Header", "Bill-to Name 2", "Bill to name 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Address", "Bill to address line 1", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Address 2", "Bill to address line 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to City", "Bill to city", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Contact", "Bill to contact", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Your Reference", "Your reference", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Code", "Ship to code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Name", "Ship to name", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Address", "Ship to address line 1", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Address 2", "Ship to address line 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to City", "Ship to city", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Order Date", "Order date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Header", "Posting Date", "Posting date", Enums.FieldType.DateTime, true),
            new FieldMetadata("Header", "Shipment Date", "Shipment date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Header", "Posting Description", "Posting description", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Due Date", "Due date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Header", "Shipment Method Code", "Shipment method code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Location Code", "Location code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Customer Posting Group", "Customer posting group", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Currency Code", "Currency code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Currency Factor", "Exchange rate", Enums.FieldType.Decimal, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            },
            new FieldMetadata("Header", "Customer Price Group", "Customer price group", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", Enums.FieldType.Boolean, false),
            new FieldMetadata("Header", "Invoice Disc_ Code", "Invoice discount code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Customer Disc_ Group", "Customer discount group", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Language Code", "Language code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Salesperson Code", "Salesperson code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Order No_", "Order number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "No_ Printed", "Number of times printed", Enums.FieldType.Integer, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            },
            new FieldMetadata("Header", "On Hold", "On hold", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", Enums.FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Payment"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"),
                    new FieldListItemMetadata(4, "Finance charge memo"),
                    new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund")
                }
            },
            new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Reason Code", "Reason code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", Enums.FieldType.String, false),
            new FieldMetadata("Header", "EU 3-Party Trade", "EU 3-party trade", Enums.FieldType.Boolean, false),
            new FieldMetadata("Header", "Transaction Type", "Transaction type", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Transport Method", "Transport method", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Customer Name", "Sell to customer name", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Customer Name 2", "Sell to customer name 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Address", "Sell to address line 1", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Address 2", "Sell to address line 2", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to City", "Sell to city", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Contact", "Sell to contact", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to Post Code", "Bill to postal code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bill-to County", "Bill to state", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to Post Code", "Sell to postal code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Sell-to County", "Sell to state", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to Post Code", "Ship to postal code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Ship-to County", "Ship to state", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", Enums.FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "G/L account"),
                    new FieldListItemMetadata(1, "Bank account")
                }
            },
            new FieldMetadata("Header", "Exit Point", "Exit point", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Correction", "Correction", Enums.FieldType.Boolean, false),
            new FieldMetadata("Header", "Document Date", "Document date", Enums.FieldType.DateTime, true),
            new FieldMetadata("Header", "External Document No_", "External document number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Area", "Area", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Transaction Specification", "Transaction specification", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Shipping Agent Code", "Shipping agent code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Package Tracking No_", "Package tracking number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Pre-Assigned No_", "Pre-assigned number", Enums.FieldType.String, false),
            new FieldMetadata("Header", "User ID", "User ID", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Source Code", "Source code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Tax Area Code", "Tax area code", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Tax Liable", "Tax liable", Enums.FieldType.Boolean, false),
            new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Responsibility Center", "Responsibility center", Enums.FieldType.String, false),
            new FieldMetadata("Header", "Allow Line Disc_", "Allow line discounts", Enums.FieldType.Boolean, false),
            new FieldMetadata("Header", "Get Shipment Used", "Get shipment used", Enums.FieldType.Boolean, false),

            // Joined table fields
            new FieldMetadata("Salesperson", "Name", "Salesperson name", Enums.FieldType.String, false),
            new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", Enums.FieldType.Email, false),
            new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", Enums.FieldType.Phone, false),
            new FieldMetadata("Currency", "Description", "Currency description", Enums.FieldType.String, false),
            new FieldMetadata("Campaign", "Description", "Campaign description", Enums.FieldType.String, false),
            new FieldMetadata("Campaign", "Starting Date", "Campaign starting date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Campaign", "Ending Date", "Campaign ending date", Enums.FieldType.DateTime, false),
            new FieldMetadata("Campaign", "Status Code", "Campaign status code", Enums.FieldType.String, false),
            new FieldMetadata("PaymentTerms", "Description", "Payment terms description", Enums.FieldType.String, false),
            new FieldMetadata("Location", "Name", "Location name", Enums.FieldType.String, false),
            new FieldMetadata("Location", "Name 2", "Location name 2", Enums.FieldType.String, false),
            new FieldMetadata("Location", "Contact", "Location contact", Enums.FieldType.String, false),
            new FieldMetadata("Location", "Phone No_", "Location phone", Enums.FieldType.Phone, false),
            new FieldMetadata("Location", "E-Mail", "Location email", Enums.FieldType.Email, false),
            new FieldMetadata("TransactionType", "Description", "Transaction type description", Enums.FieldType.String, false),
            new FieldMetadata("ShipmentMethod", "Description", "Shipment method description", Enums.FieldType.String, false),
            new FieldMetadata("ShippingAgent", "Name", "Shipping agent name", Enums.FieldType.String, false),
            new FieldMetadata("ShippingAgent", "Account No_", "Shipping agent account number", Enums.FieldType.String, false),
            new FieldMetadata("ShippingAgent", "Internet Address", "Shipping agent internet address", Enums.FieldType.Url, false),
            new FieldMetadata("PaymentMethod", "Description", "Payment method description", Enums.FieldType.String, false),
            new FieldMetadata("TransportMethod", "Description", "Transport method description", Enums.FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", Enums.FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", Enums.FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", Enums.FieldType.String, false),
            new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", Enums.FieldType.Phone, false),
            new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", Enums.FieldType.Email, false),

            // Script-driven computed fields (sales invoice line)
            new FieldMetadata("", "Invoice Line Count", Enums.FieldType.Integer, false)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                ScriptLanguage = System.Enum.GetName(typeof(Enums.ScriptLanguage), Enums.ScriptLanguage.TSql),
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            },
            new FieldMetadata("", "Invoice Line Quantity", Enums.FieldType.Decimal, false)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Sales Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                ScriptLanguage = System.Enum.GetName(typeof(Enums.ScriptLanguage), Enums.ScriptLanguage.TSql)
            },
            new FieldMetadata("", "Invoice Line Amount", Enums.FieldType.Money, true)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                ScriptLanguage = System.Enum.GetName(typeof(Enums.ScriptLanguage), Enums.ScriptLanguage.TSql)
            },
            new FieldMetadata("", "Invoice Line Amount Including VAT", Enums.FieldType.Money, true)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Sales Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                ScriptLanguage = System.Enum.GetName(typeof(Enums.ScriptLanguage), Enums.ScriptLanguage.TSql)
            },
            new FieldMetadata("", "Invoice Line Discount Amount", Enums.FieldType.Money, false)
            {
                Script = "(SELECT COALESCE(SUM(sl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                ScriptLanguage = System.Enum.GetName(typeof(Enums.ScriptLanguage), Enums.ScriptLanguage.TSql)
            }
        };

        // From here on each field is appended only when its column exists in the relevant
        // installed table, so the field list never names a column that table lacks; a missing
        // column just leaves the field out.
        if (headerColumns.Contains("VAT Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", Enums.FieldType.String, false));
        }

        // The country/region codes for tax, bill-to, sell-to and ship-to are checked separately,
        // so one can be listed while another is absent.
        if (headerColumns.Contains("Bill-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Bill-to Country_Region Code", "Bill to country/region code", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Sell-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Sell-to Country_Region Code", "Sell to country/region code", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Ship-to Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("VAT Base Discount _"))
        {
            // Like Currency Factor, No_ Printed, Invoice Line Count and the other counts, IDs and
            // percentages in this method, this field carries the None summary method, stored as
            // the member name string that Enum.GetName returns. Fields without that setter, such
            // as the scripted quantity and amount fields, keep whatever default FieldMetadata
            // gives them.
            fields.Add(new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", Enums.FieldType.Percent, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        if (headerColumns.Contains("Prepayment Invoice"))
        {
            fields.Add(new FieldMetadata("Header", "Prepayment Invoice", "Prepayment invoice", Enums.FieldType.Boolean, false));
        }

        if (headerColumns.Contains("Prepayment Order No_"))
        {
            fields.Add(new FieldMetadata("Header", "Prepayment Order No_", "Prepayment order number", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Quote No_"))
        {
            fields.Add(new FieldMetadata("Header", "Quote No_", "Quote number", Enums.FieldType.String, false));
        }

        // This is the same header check that GetTables uses to decide on the Campaign join.
        if (headerColumns.Contains("Campaign No_"))
        {
            fields.Add(new FieldMetadata("Header", "Campaign No_", "Campaign number", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Sell-to Contact No_"))
        {
            fields.Add(new FieldMetadata("Header", "Sell-to Contact No_", "Sell to contact number", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Bill-to Contact No_"))
        {
            fields.Add(new FieldMetadata("Header", "Bill-to Contact No_", "Bill to contact number", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Cust_ Ledger Entry No_"))
        {
            // An integer that identifies a ledger entry; like Dimension Set ID below, it is marked
            // with the None summary method.
            fields.Add(new FieldMetadata("Header", "Cust_ Ledger Entry No_", "Customer ledger entry number", Enums.FieldType.Integer, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        // This check reads the salesperson column set, not the header's, because the column
        // belongs to the Salesperson join and the field is keyed by that alias.
        if (salespersonColumns.Contains("Commission _"))
        {
            fields.Add(new FieldMetadata("Salesperson", "Commission _", "Commission %", Enums.FieldType.Percent, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        // Checked against the payment terms column set for the same reason: the field is read from
        // the PaymentTerms join, not from the header.
        if (paymentTermsColumns.Contains("Discount _"))
        {
            fields.Add(new FieldMetadata("PaymentTerms", "Discount _", "Payment terms discount %", Enums.FieldType.Percent, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        if (headerColumns.Contains("Invoice Discount Calculation"))
        {
            // The stored option value maps to a label by its number: 0 None, 1 Percent, 2 Amount.
            // Bal_ Account Type in the fixed list uses 0 and 1, while Applies-to Doc_ Type starts
            // at 1 and runs to 6, so a stored 0 in that column matches none of its items.
            fields.Add(new FieldMetadata("Header", "Invoice Discount Calculation", "Invoice discount calculation", Enums.FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "None"),
                    new FieldListItemMetadata(1, "Percent"),
                    new FieldListItemMetadata(2, "Amount")
                }
            });
        }

        if (headerColumns.Contains("Invoice Discount Value"))
        {
            fields.Add(new FieldMetadata("Header", "Invoice Discount Value", "Invoice discount amount", Enums.FieldType.Money, false));
        }

        if (headerColumns.Contains("Opportunity No_"))
        {
            fields.Add(new FieldMetadata("Header", "Opportunity No_", "Opportunity number", Enums.FieldType.String, false));
        }

        // Remaining Amount is read from the header column as stored, unlike the line totals above,
        // which the subqueries sum from the line table.
        if (headerColumns.Contains("Remaining Amount"))
        {
            fields.Add(new FieldMetadata("Header", "Remaining Amount", "Remaining amount", Enums.FieldType.Money, false));
        }

        // Invoice Discount Amount and Invoice Discount Value are separate columns, each with its
        // own check, and both are listed when both exist.
        if (headerColumns.Contains("Invoice Discount Amount"))
        {
            fields.Add(new FieldMetadata("Header", "Invoice Discount Amount", "Invoice discount amount", Enums.FieldType.Money, false));
        }

        if (headerColumns.Contains("Payment Reference"))
        {
            fields.Add(new FieldMetadata("Header", "Payment Reference", "Payment reference", Enums.FieldType.String, false));
        }

        // Sell-to phone and email are typed Phone and Email rather than String, as are the
        // Salesperson, Location and Responsibility Center contact columns in the fixed list.
        if (headerColumns.Contains("Sell-to Phone No_"))
        {
            fields.Add(new FieldMetadata("Header", "Sell-to Phone No_", "Sell to phone", Enums.FieldType.Phone, false));
        }

        if (headerColumns.Contains("Sell-to E-Mail"))
        {
            fields.Add(new FieldMetadata("Header", "Sell-to E-Mail", "Sell to email", Enums.FieldType.Email, false));
        }

        if (headerColumns.Contains("Payment Discount _"))
        {
            fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", Enums.FieldType.Percent, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        // Uses the same header check as the Payment Method join in GetTables, so this code field
        // and that join follow the same rule.
        if (headerColumns.Contains("Payment Method Code"))
        {
            fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", Enums.FieldType.String, false));
        }

        if (headerColumns.Contains("Dimension Set ID"))
        {
            fields.Add(new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", Enums.FieldType.Integer, false)
            {
                SummaryMethod = System.Enum.GetName(typeof(Enums.SummaryMethod), Enums.SummaryMethod.None)
            });
        }

        if (headerColumns.Contains("Direct Debit Mandate ID"))
        {
            fields.Add(new FieldMetadata("Header", "Direct Debit Mandate ID", "Direct debit mandate ID", Enums.FieldType.String, false));
        }

        // Checked against the currency column set; the value comes from the left-joined Currency
        // row, so invoices whose code matches no currency get an empty symbol.
        if (currencyColumns.Contains("Symbol"))
        {
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", Enums.FieldType.String, false));
        }

        // Runs last, after every conditional field, and receives the list to extend along with the
        // header column set already read above.
        AddDimensionFields(fields, company, service, credentials, headerColumns);

        // The list is built synchronously and returned as a completed task; all column lookups
        // have finished by this point.
        return Task.FromResult(fields);
    }
}
