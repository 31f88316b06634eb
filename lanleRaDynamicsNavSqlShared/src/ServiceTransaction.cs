/*
 * Describes service documents from a company's Service Header table to the connector framework:
 * the entity's metadata, the tables to query and the fields a user can pick. GetTables builds the
 * query plan. It aliases the header as Transactions and left-joins the Service Line rows, summed
 * per document by GetLineScript, as Lines. GetFields lists columns under those same two aliases,
 * so the table aliases, the column aliases in the line query and the field list must stay in step.
 * Both methods pass the service and credential dictionaries unchanged to base-class helpers that
 * look up the company's tables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The key "service-transaction" here is the same string GetEntityMetadata returns, so a rename has
/// to be made in both places.
/// </summary>
[Entity("service-transaction", false, false)]
public class ServiceTransaction : BaseEntity
{
    /// <summary>
    /// The result does not depend on the request, so it is wrapped in a completed task rather than
    /// awaited from any I/O.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // The display name "Service transactions" is the label paired with the entity key; the two
        // booleans are passed through to EntityMetadata as they stand.
        return Task.FromResult(new EntityMetadata("service-transaction", "Service transactions", true, false));
    }

    /// <summary>
    /// Returns the ordered list of table definitions: the header first, then the summed lines
    /// joined to it, then whatever AddDimensionTables appends. The joined table names its parent by
    /// the alias "Transactions", so the header must be added before it.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // Only the Service Line table is checked. If that table is missing for the company, no
        // tables are offered at all, even though the header might exist, because the Lines join
        // could not be built.
        if (!CompanyTableExists(company, "Service Line", service, credentials))
        {
            // An empty list rather than null, so callers can iterate without a null check.
            return [];
        }

        // The order of Add calls matters: the alias "Transactions" has to be in the list before
        // the Lines entry that joins to it and before the dimension tables that reference it.
        var tables = new List<TableMetadata>();
        // The doubled braces in this interpolated verbatim string escape to a literal "{Company}",
        // so the table name is "{Company}$Service Header". That is the same token form
        // GetLineScript writes as plain text, and here it is not filled in from the company
        // argument.
        tables.Add(new TableMetadata(@$"{{Company}}$Service Header")
        {
            Alias = "Transactions"
        });
        // The line query is used as a derived table aliased "Lines" and joined to "Transactions"
        // with a left join, so headers with no lines still appear, with empty line totals. The key
        // array lists each line alias next to a header column, DocumentType beside Document Type
        // and DocumentNumber beside No_, matching the group-by columns of the query.
        tables.Add(new TableMetadata(GetLineScript(), "Lines", "Transactions", JoinMethod.Left,
            new[] { "DocumentType", "Document Type", "DocumentNumber", "No_" }));
        // Receives the same list, the Transactions alias and the physical header name "Service
        // Header", so any dimension tables end up after the header and Lines entries.
        AddDimensionTables(tables, "Transactions", company, service, credentials, "Service Header");
        // For a company with Service Line present, the list holds at least the header and Lines
        // entries before any dimension tables.
        return tables;
    }

    #region "Lines"

    /// <summary>
    /// Builds a SQL query that collapses Service Line rows to one row per document, which is why
    /// Lines can be joined to the header without repeating header rows.
    /// </summary>
    private static string GetLineScript()
    {
        // Rows are grouped by document type and number, and eleven numeric columns are summed
        // under camel-case aliases. For example, two lines of Order 1001 with Quantity 2 and 3
        // give one row with DocumentType, DocumentNumber 1001 and Quantity 5. GetFields refers to
        // these aliases by name under the "Lines" table, so renaming one here without renaming it
        // there breaks that field. The join keys in GetTables use the DocumentType and
        // DocumentNumber aliases.
        return @"select " +
               @"[Document Type] as DocumentType, " +
               @"[Document No_] as DocumentNumber, " +
               @"sum([Quantity]) as Quantity, " +
               @"sum([Outstanding Quantity]) as OutstandingQuantity, " +
               @"sum([Qty_ to Invoice]) as QuantityToInvoice, " +
               @"sum([Qty_ to Ship]) as QuantityToShip, " +
               @"sum([Qty_ Shipped Not Invoiced]) as QuantityShippedNotInvoiced, " +
               @"sum([Quantity Shipped]) as QuantityShipped, " +
               @"sum([Quantity Invoiced]) as QuantityInvoiced, " +
               @"sum([Amount]) as Amount, " +
               @"sum([Amount Including VAT]) as AmountIncludingVat, " +
               @"sum([Outstanding Amount]) as OutstandingAmount, " +
               @"sum([Line Discount Amount]) as LineDiscountAmount " +
               @"from [{Company}$Service Line] group by [Document Type], [Document No_]";
    }

    #endregion

    /// <summary>
    /// Returns the selectable fields: a fixed list of header columns under "Transactions", then the
    /// summed line columns under "Lines", then four header columns that are added only when the
    /// company's Service Header has them, and finally dimension fields. Unlike GetTables it does
    /// not check whether Service Line exists, so the Lines fields are listed either way.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // The three request values are read once into locals because GetColumnSet and
        // AddDimensionFields both need them.
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // The column set of the company's Service Header is fetched once here and reused by the
        // four Contains checks below and by AddDimensionFields, which avoids repeated lookups.
        var schema = GetColumnSet(company, "Service Header", service, credentials);
        // Each entry names its table alias, the column or query alias as it is spelled in SQL
        // (underscores and all, such as "No_" or "Pmt_ Discount Date"), a display label, a type
        // and a boolean flag. Option fields map stored integers to labels through ListItems, and
        // fields given a SummaryMethod use nameof, which yields the string "Sum".
        var fields = new List<FieldMetadata>
        {
            new("Transactions", "Document Type", "Document type", FieldType.Option, true)
            {
                // The integers are the stored option values. Here 0 to 3 map to Quote, Order,
                // Invoice and Credit memo, so a header row holding 1 is shown as Order.
                ListItems =
                [
                    new FieldListItemMetadata(0, "Quote"),
                    new FieldListItemMetadata(1, "Order"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo")
                ]
            },
            new FieldMetadata("Transactions", "No_", "Document number", FieldType.Text, true),
            new FieldMetadata("Transactions", "Customer No_", "Customer number", FieldType.Text, true),
            new FieldMetadata("Transactions", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Name", "Bill to name", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Name 2", "Bill to name 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Address", "Bill to address line 1", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Address 2", "Bill to address line 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to City", "Bill to city", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Contact", "Bill to contact", FieldType.Text, false),
            new FieldMetadata("Transactions", "Your Reference", "Your reference", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Code", "Ship to code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Name", "Ship to name", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Name 2", "Ship to name 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Address", "Ship to address line 1", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to City", "Ship to city", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Contact", "Ship to contact", FieldType.Text, false),
            new FieldMetadata("Transactions", "Order Date", "Order date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Posting Description", "Posting description", FieldType.Text, false),
            new FieldMetadata("Transactions", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Due Date", "Due date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Shipment Method Code", "Shipment method code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Location Code", "Location code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Customer Posting Group", "Customer posting group", FieldType.Text, false),
            new FieldMetadata("Transactions", "Currency Code", "Currency code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Currency Factor", "Exchange rate", FieldType.Decimal, false)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("Transactions", "Customer Price Group", "Customer price group", FieldType.Text, false),
            new FieldMetadata("Transactions", "Prices Including VAT", "Prices include tax", FieldType.Boolean, false),
            new FieldMetadata("Transactions", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
            new FieldMetadata("Transactions", "Language Code", "Language code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Salesperson Code", "Salesperson code", FieldType.Text, false),
            new FieldMetadata("Transactions", "No_ Printed", "Number of times printed", FieldType.Integer, false)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("Transactions", "Applies-to Doc_ Type", "Applies to document type", FieldType.Option,
                false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(1, "Payment"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"),
                    new FieldListItemMetadata(4, "Finance charge memo"),
                    new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund")
                ]
            },
            new FieldMetadata("Transactions", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Bal_ Account No_", "Balance account number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Shipping No_", "Shipping number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Posting No_", "Posting number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Last Shipping No_", "Last shipping number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Last Posting No_", "Last posting number", FieldType.Text, false),
            new FieldMetadata("Transactions", "VAT Registration No_", "Tax registration number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Reason Code", "Reason code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Gen_ Bus_ Posting Group", "General business posting group",
                FieldType.Text, false),
            new FieldMetadata("Transactions", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean, false),
            new FieldMetadata("Transactions", "Transaction Type", "Transaction type", FieldType.Text, false),
            new FieldMetadata("Transactions", "Transport Method", "Transport method", FieldType.Text, false),
            new FieldMetadata("Transactions", "VAT Country_Region Code", "Tax country/region code", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Name", "Name", FieldType.Text, true),
            new FieldMetadata("Transactions", "Name 2", "Name 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "Address", "Address line 1", FieldType.Text, false),
            new FieldMetadata("Transactions", "Address 2", "Address line 2", FieldType.Text, false),
            new FieldMetadata("Transactions", "City", "City", FieldType.Text, false),
            new FieldMetadata("Transactions", "Contact Name", "Contact name", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Post Code", "Bill to postal code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to County", "Bill to state", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Country_Region Code", "Bill to country/region code",
                FieldType.Text, false),
            new FieldMetadata("Transactions", "Post Code", "Postal code", FieldType.Text, false),
            new FieldMetadata("Transactions", "County", "State", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Post Code", "Ship to postal code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to County", "Ship to state", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Country_Region Code", "Ship to country/region code",
                FieldType.Text, false),
            new FieldMetadata("Transactions", "Bal_ Account Type", "Balance account type", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "G/L account"),
                    new FieldListItemMetadata(1, "Customer"),
                    new FieldListItemMetadata(2, "Vendor"),
                    new FieldListItemMetadata(3, "Bank account"),
                    new FieldListItemMetadata(4, "Fixed asset"),
                    new FieldListItemMetadata(5, "IC partner"),
                    new FieldListItemMetadata(6, "Employee")
                ]
            },
            new FieldMetadata("Transactions", "Exit Point", "Exit point", FieldType.Text, false),
            new FieldMetadata("Transactions", "Correction", "Correction", FieldType.Boolean, false),
            new FieldMetadata("Transactions", "Document Date", "Document date", FieldType.Date, true),
            new FieldMetadata("Transactions", "Area", "Area", FieldType.Text, false),
            new FieldMetadata("Transactions", "Transaction Specification", "Transaction specification", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Shipping Agent Code", "Shipping agent code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Tax Area Code", "Tax area code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Tax Liable", "Tax liable", FieldType.Boolean, false),
            new FieldMetadata("Transactions", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Reserve", "Reserve", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Never"),
                    new FieldListItemMetadata(1, "Optional"),
                    new FieldListItemMetadata(2, "Always")
                ]
            },
            new FieldMetadata("Transactions", "Applies-to ID", "Applies to ID", FieldType.Text, false),
            new FieldMetadata("Transactions", "VAT Base Discount _", "Tax base discount %", FieldType.Percentage, false)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("Transactions", "Status", "Status", FieldType.Option, true)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Pending"),
                    new FieldListItemMetadata(1, "In process"),
                    new FieldListItemMetadata(2, "Finished"),
                    new FieldListItemMetadata(3, "On Hold")
                ]
            },
            new FieldMetadata("Transactions", "Invoice Discount Calculation", "Invoice discount calculation",
                FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "None"),
                    new FieldListItemMetadata(1, "Percent"),
                    new FieldListItemMetadata(2, "Amount")
                ]
            },
            new FieldMetadata("Transactions", "Invoice Discount Value", "Invoice discount amount", FieldType.Money,
                false),
            new FieldMetadata("Transactions", "Release Status", "Release status", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Released to ship")
                ]
            },
            new FieldMetadata("Transactions", "Contact No_", "Contact number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Responsibility Center", "Responsibility center", FieldType.Text, false),
            new FieldMetadata("Transactions", "Shipping Advice", "Shipping advice", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Partial"),
                    new FieldListItemMetadata(1, "Complete")
                ]
            },
            new FieldMetadata("Transactions", "Shipping Time", "Shipping time", FieldType.Text, false),
            new FieldMetadata("Transactions", "Shipping Agent Service Code", "Shipping agent service code",
                FieldType.Text, false),
            new FieldMetadata("Transactions", "Description", "Description", FieldType.Text, true),
            new FieldMetadata("Transactions", "Service Order Type", "Service order type", FieldType.Text, false),
            new FieldMetadata("Transactions", "Link Service to Service Item", "Link service to service item",
                FieldType.Boolean, false),
            new FieldMetadata("Transactions", "Priority", "Priority", FieldType.Integer, true)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("Transactions", "Phone No_", "Phone number", FieldType.Phone, false),
            new FieldMetadata("Transactions", "E-Mail", "Email", FieldType.Email, false),
            new FieldMetadata("Transactions", "Phone No_ 2", "Phone number 2", FieldType.Phone, false),
            new FieldMetadata("Transactions", "Fax No_", "Fax number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Order Time", "Order time", FieldType.Time, false),
            new FieldMetadata("Transactions", "Default Response Time (Hours)", "Default response time (hours)",
                FieldType.Decimal, false),
            new FieldMetadata("Transactions", "Actual Response Time (Hours)", "Actual response time (hours)",
                FieldType.Decimal, false),
            new FieldMetadata("Transactions", "Service Time (Hours)", "Service time (hours)", FieldType.Decimal, false),
            new FieldMetadata("Transactions", "Response Date", "Response date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Response Time", "Response time", FieldType.Time, false),
            new FieldMetadata("Transactions", "Starting Date", "Starting date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Starting Time", "Starting time", FieldType.Time, false),
            new FieldMetadata("Transactions", "Finishing Date", "Finishing date", FieldType.Date, false),
            new FieldMetadata("Transactions", "Finishing Time", "Finishing time", FieldType.Time, false),
            new FieldMetadata("Transactions", "Notify Customer", "Notify customer", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "No"),
                    new FieldListItemMetadata(1, "By phone 1"),
                    new FieldListItemMetadata(2, "By phone 2"),
                    new FieldListItemMetadata(3, "By fax"),
                    new FieldListItemMetadata(4, "By email")
                ]
            },
            new FieldMetadata("Transactions", "Max_ Labor Unit Price", "Maximum labor unit price", FieldType.Text,
                false),
            new FieldMetadata("Transactions", "Warning Status", "Warning status", FieldType.Option, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(1, "First Warning"),
                    new FieldListItemMetadata(2, "Second Warning"),
                    new FieldListItemMetadata(3, "Third Warning")
                ]
            },
            new FieldMetadata("Transactions", "Contract No_", "Contract number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to Fax No_", "Ship to fax number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Ship-to E-Mail", "Ship to email", FieldType.Email, false),
            new FieldMetadata("Transactions", "Ship-to Phone", "Ship to phone", FieldType.Phone, false),
            new FieldMetadata("Transactions", "Ship-to Phone 2", "Ship to phone 2", FieldType.Phone, false),
            new FieldMetadata("Transactions", "Service Zone Code", "Service zone code", FieldType.Text, false),
            new FieldMetadata("Transactions", "Expected Finishing Date", "Expected finishing date", FieldType.Date,
                false),
            new FieldMetadata("Transactions", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
            new FieldMetadata("Transactions", "Assigned User ID", "Assigned user ID", FieldType.Text, false),
            new FieldMetadata("Transactions", "Quote No_", "Quote number", FieldType.Text, false),
            new FieldMetadata("Transactions", "Tax Exemption No_", "Tax exemption number", FieldType.Text, false),
            new FieldMetadata("Transactions", "STE Transaction ID", "STE transaction ID", FieldType.Text, false),
            new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, false),
            new FieldMetadata("Lines", "OutstandingQuantity", "Outstanding quantity", FieldType.Decimal, false),
            new FieldMetadata("Lines", "QuantityToInvoice", "Quantity to invoice", FieldType.Decimal, false),
            new FieldMetadata("Lines", "QuantityToShip", "Quantity to ship", FieldType.Decimal, false),
            new FieldMetadata("Lines", "QuantityShippedNotInvoiced", "Quantity shipped not invoiced", FieldType.Decimal,
                false),
            new FieldMetadata("Lines", "QuantityShipped", "Quantity shipped", FieldType.Decimal, false),
            new FieldMetadata("Lines", "QuantityInvoiced", "Quantity invoiced", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Money, false),
            new FieldMetadata("Lines", "AmountIncludingVat", "Amount including tax", FieldType.Money, false),
            new FieldMetadata("Lines", "OutstandingAmount", "Outstanding amount", FieldType.Money, false),
            new FieldMetadata("Lines", "LineDiscountAmount", "Discount amount", FieldType.Money, false)
        };
        // Columns that may be absent from a given company's Service Header are added only after
        // checking the fetched column set. Listing a field whose column does not exist would make
        // queries that select it fail. These fields are appended after the Lines fields, so they
        // come last in the list apart from dimension fields.
        if (schema.Contains("Payment Discount _"))
        {
            // Like the Currency Factor and Priority fields above, this percentage is given the Sum
            // summary method.
            fields.Add(new FieldMetadata("Transactions", "Payment Discount _", "Payment discount %", FieldType.Percentage,
                false)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            });
        }

        // Separate from the fixed Bill-to and Ship-to country/region fields, this plain
        // "Country_Region Code" column is offered only when the header has it.
        if (schema.Contains("Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Transactions", "Country_Region Code", "Country/region code",
                FieldType.Text, false));
        }

        // "Payment Method Code" is checked the same way and added as a text field when present.
        if (schema.Contains("Payment Method Code"))
        {
            fields.Add(new FieldMetadata("Transactions", "Payment Method Code", "Payment method code",
                FieldType.Text, false));
        }

        // "Dimension Set ID" is an integer column. When present it is added with the Sum summary
        // method, like the other numeric header fields given one above.
        if (schema.Contains("Dimension Set ID"))
        {
            fields.Add(new FieldMetadata("Transactions", "Dimension Set ID", "Dimension set ID",
                FieldType.Integer, false)
            {
                SummaryMethod = nameof(SummaryMethod.Sum)
            });
        }
        // Runs after every other field is in place, so any dimension fields it adds come at the
        // end. It receives the already-fetched schema rather than querying the column set again.
        AddDimensionFields(fields, company, service, credentials, schema);
        // The list is built in memory, so it is returned as a completed task, matching the
        // asynchronous signature of the base method.
        return Task.FromResult(fields);
    }
}
