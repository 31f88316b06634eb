/*
 * Describes posted purchase invoice headers for a connector that reads a per-company SQL schema,
 * through three overrides of BaseEntity. GetEntityMetadata returns fixed identity values.
 * GetTables builds the query shape: a root Header table plus left-joined lookup tables, each tied
 * to a code column on the header. GetFields lists the columns under the same aliases, adds T-SQL
 * subqueries that total the invoice's lines, and adds version-dependent columns only when the
 * column sets report them. The Payment Method join and its code field are both gated on the same
 * header column, and both methods finish with the dimension helpers, so each time the table list
 * or the field list changes, the other needs a matching change.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Entity definition for Microsoft Navision posted purchase invoice headers.
/// </summary>
[Entity("posted-purchase-invoice", false, false)]
public class PostedPurchaseInvoice : BaseEntity
{
    /// <summary>
    /// Returns an already-completed task built from constants, so the request is not read. The id
    /// string is the same one given in the Entity attribute above.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("posted-purchase-invoice", "Posted purchase invoices", true, false));
    }

    /// <summary>
    /// Every table name carries the {Company} prefix, so each company's data is read from its own
    /// set of tables.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Every lookup table is a left join on a code held in the header, so an invoice still
        // appears when that code is blank or points to no row, and the joined fields are then
        // empty.
        var tables = new List<TableMetadata>();
        // Header is the root alias that the other tables join to; the joined tables and the field
        // definitions refer to it by this name.
        tables.Add(new TableMetadata("{Company}$Purch_ Inv_ Header") { Alias = "Header" });
        // Each join pairs a column in the joined table with a column in the Header row; here
        // Purchaser.Code is matched to Header.[Purchaser Code]. The Alias set on each join is the
        // name that GetFields uses as the first argument of its fields.
        tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftJoin, "Code", "Purchaser Code") { Alias = "Purchaser" });
        // The Currency alias is joined on the header's Currency Code, which GetFields also exposes
        // as a plain header field.
        tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftJoin, "Code", "Currency Code") { Alias = "Currency" });
        // The vendor is joined on the buy-from vendor number, not the pay-to vendor number. All
        // Vendor alias fields therefore describe the buy-from vendor, even when an invoice names a
        // different pay-to vendor.
        tables.Add(new TableMetadata("{Company}$Vendor", "Header", JoinMethod.LeftJoin, "No_", "Buy-from Vendor No_") { Alias = "Vendor" });
        // Joined on Payment Terms Code. GetFields reads Description from this alias, and reads
        // Discount _ only when that table has the column.
        tables.Add(new TableMetadata("{Company}$Payment Terms", "Header", JoinMethod.LeftJoin, "Code", "Payment Terms Code") { Alias = "PaymentTerms" });
        // The header's Location Code is matched to Location.Code, and that row supplies the
        // Location name, contact, phone and email fields.
        tables.Add(new TableMetadata("{Company}$Location", "Header", JoinMethod.LeftJoin, "Code", "Location Code") { Alias = "Location" });
        // The header column used here is named Transaction Type, with no Code suffix, but it holds
        // the code that is matched to the lookup table's Code column.
        tables.Add(new TableMetadata("{Company}$Transaction Type", "Header", JoinMethod.LeftJoin, "Code", "Transaction Type") { Alias = "TransactionType" });
        // Shipment Method Code on the header is matched to the Shipment Method table's Code
        // column, and that row supplies the ShipmentMethod Description field.
        tables.Add(new TableMetadata("{Company}$Shipment Method", "Header", JoinMethod.LeftJoin, "Code", "Shipment Method Code") { Alias = "ShipmentMethod" });
        // This join is added only when the header has a Payment Method Code column; without the
        // check, the join would name a column the header table does not have.
        if (GetColumnSet(company, "Purch_ Inv_ Header", service, credentials).Contains("Payment Method Code"))
            tables.Add(new TableMetadata("{Company}$Payment Method", "Header", JoinMethod.LeftJoin, "Code", "Payment Method Code") { Alias = "PaymentMethod" });
        // Joined on the header's Responsibility Center column, which GetFields also lists as a
        // header field.
        tables.Add(new TableMetadata("{Company}$Responsibility Center", "Header", JoinMethod.LeftJoin, "Code", "Responsibility Center") { Alias = "ResponsibilityCenter" });
        // The dimension tables are added after the fixed joins and are built off the Header alias
        // from the Purch_ Inv_ Header columns.
        AddDimensionTables(tables, "Header", company, service, credentials, "Purch_ Inv_ Header");
        // The list order is root first, then the fixed joins, the conditional payment method join
        // and the dimension tables.
        return tables;
    }

    /// <summary>
    /// Builds the field list in this order: header columns, lookup-table columns, calculated line
    /// totals, version-dependent columns, then dimension fields. The first argument of each field
    /// must be an alias set in GetTables, such as Header or Vendor. The exception is the calculated
    /// fields, which pass an empty alias and carry their own SQL.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;

        // The column sets are read once here and then used by the version checks further down,
        // rather than being queried again for each field.
        var headerCols = GetColumnSet(company, "Purch_ Inv_ Header", service, credentials);
        // Each of these three sets is used by just one check further down: Currency for Symbol,
        // Salesperson_Purchaser for Commission _, and Payment Terms for Discount _.
        var currencyCols = GetColumnSet(company, "Currency", service, credentials);
        var purchaserCols = GetColumnSet(company, "Salesperson_Purchaser", service, credentials);
        var paymentTermsCols = GetColumnSet(company, "Payment Terms", service, credentials);

        // The same list is filled step by step and returned at the end, so fields appear in the
        // order they are added.
        var fields = new List<FieldMetadata>();

        // Header fields
        fields.Add(new FieldMetadata("Header", "No_", "Invoice number", FieldType.String, true));
        // The last argument is true on the main identifying fields, such as number, vendor,
        // reference, posting and document dates, and false on the rest.
        fields.Add(new FieldMetadata("Header", "Buy-from Vendor No_", "Buy from vendor number", FieldType.String, true));
        // This name is read from the header row itself. The Vendor alias's Name, further down,
        // comes from the joined vendor row, so the two can differ.
        fields.Add(new FieldMetadata("Header", "Buy-from Vendor Name", "Buy from vendor name", FieldType.String, true));
        fields.Add(new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.String, true));
        fields.Add(new FieldMetadata("Header", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Buy-from Address", "Buy from address line 1", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Buy-from Address 2", "Buy from address line 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Buy-from City", "Buy from city", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Buy-from Contact", "Buy from contact", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Buy-from Post Code", "Buy from postal code", FieldType.String, false));
        // The County columns are labelled as state, and the Pay-to County field uses the same
        // label.
        fields.Add(new FieldMetadata("Header", "Buy-from County", "Buy from state", FieldType.String, false));
        // Pay-to vendor number is a plain header field; no table is joined on it, so no pay-to
        // vendor details are offered.
        fields.Add(new FieldMetadata("Header", "Pay-to Vendor No_", "Pay to vendor number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Name", "Pay to name", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Name 2", "Pay to name 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Address", "Pay to address line 1", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Address 2", "Pay to address line 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to City", "Pay to city", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Contact", "Pay to contact", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to Post Code", "Pay to postal code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Pay-to County", "Pay to state", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Order No_", "Order number", FieldType.String, false));
        // Order, posting, expected receipt, due, document and payment discount dates are all
        // exposed as DateTime.
        fields.Add(new FieldMetadata("Header", "Order Date", "Order date", FieldType.DateTime, false));
        fields.Add(new FieldMetadata("Header", "Posting Date", "Posting date", FieldType.DateTime, true));
        fields.Add(new FieldMetadata("Header", "Expected Receipt Date", "Expected receipt date", FieldType.DateTime, false));
        fields.Add(new FieldMetadata("Header", "Posting Description", "Posting description", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Due Date", "Due date", FieldType.DateTime, false));
        fields.Add(new FieldMetadata("Header", "Document Date", "Document date", FieldType.DateTime, true));
        fields.Add(new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.DateTime, false));
        fields.Add(new FieldMetadata("Header", "Shipment Method Code", "Shipment method code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Location Code", "Location code", FieldType.String, false));
        // These two shortcut dimension codes are plain header columns. They are separate from the
        // dimension fields that AddDimensionFields appends at the end.
        fields.Add(new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Vendor Posting Group", "Vendor posting group", FieldType.String, false));
        // Besides being shown, this column is the key the Currency alias is joined on.
        fields.Add(new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.String, false));
        // Exchange rates, counts and percentages have SummaryMethod None because adding them up
        // across invoices gives a number with no meaning.
        fields.Add(new FieldMetadata("Header", "Currency Factor", "Exchange rate", FieldType.Double, false) { SummaryMethod = nameof(SummaryMethod.None) });
        // Prices Including VAT is a Boolean, unlike On Hold below.
        fields.Add(new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", FieldType.Boolean, false));
        fields.Add(new FieldMetadata("Header", "Purchaser Code", "Purchaser code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "No_ Printed", "Number of times printed", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) });
        // On Hold is declared as a string, not a boolean.
        fields.Add(new FieldMetadata("Header", "On Hold", "On hold", FieldType.String, false));

        // The list values are the integers stored in the column; the names given here are only the
        // labels shown for those numbers.
        fields.Add(new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.Enum, false)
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
        });

        // Applies-to document number is shown as text; the document type it refers to is the enum
        // field above.
        fields.Add(new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Vendor Invoice No_", "Vendor invoice number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Vendor Order No_", "Vendor order number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Reason Code", "Reason code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false));
        // This is the same column that the TransactionType alias is joined on in GetTables.
        fields.Add(new FieldMetadata("Header", "Transaction Type", "Transaction type", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Transport Method", "Transport method", FieldType.String, false));

        // Here the numbering starts at 0, unlike Applies-to Doc_ Type, which starts at 1, so each
        // list has to match its own column's stored values.
        fields.Add(new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", FieldType.Enum, false)
        {
            ListItems =
            [
                new FieldListItemMetadata(0, "G/L account"),
                new FieldListItemMetadata(1, "Bank account")
            ]
        });

        fields.Add(new FieldMetadata("Header", "Order Address Code", "Order address code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Entry Point", "Entry point", FieldType.String, false));
        // Correction and Tax Liable are Booleans, while the free-text codes around them are
        // strings.
        fields.Add(new FieldMetadata("Header", "Correction", "Correction", FieldType.Boolean, false));
        fields.Add(new FieldMetadata("Header", "Area", "Area", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Transaction Specification", "Transaction specification", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "User ID", "User ID", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Source Code", "Source code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Tax Area Code", "Tax area code", FieldType.String, false));
        fields.Add(new FieldMetadata("Header", "Tax Liable", "Tax liable", FieldType.Boolean, false));
        fields.Add(new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false));
        // Also the join key for the ResponsibilityCenter alias.
        fields.Add(new FieldMetadata("Header", "Responsibility Center", "Responsibility center", FieldType.String, false));

        // Purchaser
        fields.Add(new FieldMetadata("Purchaser", "Name", "Purchaser name", FieldType.String, false));
        // The email, phone and link columns use the dedicated Email, Phone and Link field types
        // rather than String.
        fields.Add(new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", FieldType.Email, false));
        fields.Add(new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", FieldType.Phone, false));

        // Currency
        fields.Add(new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false));

        // Vendor
        fields.Add(new FieldMetadata("Vendor", "Name", "Vendor name", FieldType.String, false));
        fields.Add(new FieldMetadata("Vendor", "Contact", "Vendor contact", FieldType.String, false));
        fields.Add(new FieldMetadata("Vendor", "Phone No_", "Vendor phone", FieldType.Phone, false));
        fields.Add(new FieldMetadata("Vendor", "E-Mail", "Vendor email", FieldType.Email, false));
        fields.Add(new FieldMetadata("Vendor", "Home Page", "Vendor home page", FieldType.Link, false));

        // PaymentTerms
        fields.Add(new FieldMetadata("PaymentTerms", "Description", "Payment terms description", FieldType.String, false));

        // Location
        fields.Add(new FieldMetadata("Location", "Name", "Location name", FieldType.String, false));
        fields.Add(new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.String, false));
        fields.Add(new FieldMetadata("Location", "Contact", "Location contact", FieldType.String, false));
        fields.Add(new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.Phone, false));
        fields.Add(new FieldMetadata("Location", "E-Mail", "Location email", FieldType.Email, false));

        // Transaction Type
        fields.Add(new FieldMetadata("TransactionType", "Description", "Transaction type description", FieldType.String, false));

        // Shipment Method
        fields.Add(new FieldMetadata("ShipmentMethod", "Description", "Shipment method description", FieldType.String, false));

        // Payment Method
        fields.Add(new FieldMetadata("PaymentMethod", "Description", "Payment method description", FieldType.String, false));

        // Responsibility Center
        fields.Add(new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.String, false));
        fields.Add(new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.String, false));
        fields.Add(new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.String, false));
        fields.Add(new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.Phone, false));
        fields.Add(new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Email, false));

        // Calculated fields
        fields.Add(new FieldMetadata("", "Purchase Invoice Line Count", FieldType.Integer, false)
        {
            Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Purch_ Inv_ Line] sl WHERE sl.[Document No_] = [Header].[No_])",
            ScriptLanguage = nameof(ScriptLanguage.TSql),
            SummaryMethod = nameof(SummaryMethod.None)
        });

        // SUM over no rows returns NULL, so COALESCE turns that into 0. For example, lines with
        // quantities 2 and 5.5 give 7.5, and an invoice with no lines gives 0 rather than NULL. No
        // SummaryMethod is set here, unlike the line count.
        fields.Add(new FieldMetadata("", "Purchase Invoice Line Quantity", FieldType.Double, false)
        {
            Script = "(SELECT COALESCE(SUM(sl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Purch_ Inv_ Line] sl WHERE sl.[Document No_] = [Header].[No_])",
            ScriptLanguage = nameof(ScriptLanguage.TSql)
        });

        // Only the line Amount sums are flagged true here, like the key header columns, which sets
        // them apart from the other calculated totals.
        fields.Add(new FieldMetadata("", "Purchase Invoice Line Amount", FieldType.CurrencyAmount, true)
        {
            Script = "(SELECT COALESCE(SUM(sl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Inv_ Line] sl WHERE sl.[Document No_] = [Header].[No_])",
            ScriptLanguage = nameof(ScriptLanguage.TSql)
        });

        // This works like the Amount total but sums the line column that includes VAT; COALESCE
        // again gives 0 when there are no lines.
        fields.Add(new FieldMetadata("", "Purchase Invoice Line Amount Including VAT", FieldType.CurrencyAmount, true)
        {
            Script = "(SELECT COALESCE(SUM(sl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Purch_ Inv_ Line] sl WHERE sl.[Document No_] = [Header].[No_])",
            ScriptLanguage = nameof(ScriptLanguage.TSql)
        });

        // The line discount total is not flagged as a key field, unlike the two amount totals
        // above.
        fields.Add(new FieldMetadata("", "Purchase Invoice Line Discount Amount", FieldType.CurrencyAmount, false)
        {
            Script = "(SELECT COALESCE(SUM(sl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Inv_ Line] sl WHERE sl.[Document No_] = [Header].[No_])",
            ScriptLanguage = nameof(ScriptLanguage.TSql)
        });

        // Fields whose columns exist only in some versions
        if (headerCols.Contains("Buy-from Country_Region Code"))
            fields.Add(new FieldMetadata("Header", "Buy-from Country_Region Code", "Buy from country/region code", FieldType.String, false));

        // Each check in this block reads the header column set, and the field is left out entirely
        // when the column is absent. A query built from this list therefore never names a missing
        // header column.
        if (headerCols.Contains("Pay-to Country_Region Code"))
            fields.Add(new FieldMetadata("Header", "Pay-to Country_Region Code", "Pay to country/region code", FieldType.String, false));

        if (headerCols.Contains("VAT Country_Region Code"))
            fields.Add(new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.String, false));

        // The percentage-style columns in this block are Decimal with summing off, for the same
        // reason as the exchange rate.
        if (headerCols.Contains("VAT Base Discount _"))
            fields.Add(new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) });

        if (headerCols.Contains("Prepayment Invoice"))
            fields.Add(new FieldMetadata("Header", "Prepayment Invoice", "Prepayment invoice", FieldType.Boolean, false));

        if (headerCols.Contains("Prepayment Order No_"))
            fields.Add(new FieldMetadata("Header", "Prepayment Order No_", "Prepayment order number", FieldType.String, false));

        if (headerCols.Contains("Creditor No_"))
            fields.Add(new FieldMetadata("Header", "Creditor No_", "Creditor number", FieldType.String, false));

        if (headerCols.Contains("Payment Reference"))
            fields.Add(new FieldMetadata("Header", "Payment Reference", "Payment reference", FieldType.String, false));

        // The ledger entry number is a reference to another record, so summing it is turned off.
        if (headerCols.Contains("Vendor Ledger Entry No_"))
            fields.Add(new FieldMetadata("Header", "Vendor Ledger Entry No_", "Vendor ledger entry number", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) });

        if (headerCols.Contains("Campaign No_"))
            fields.Add(new FieldMetadata("Header", "Campaign No_", "Campaign number", FieldType.String, false));

        // The Commission _ check uses the purchaser table's columns, not the header's, because the
        // field belongs to the joined Purchaser table.
        if (purchaserCols.Contains("Commission _"))
            fields.Add(new FieldMetadata("Purchaser", "Commission _", "Commission %", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) });

        // Discount _ is checked against the Payment Terms columns for the same reason: the
        // condition must look at the table the field is read from.
        if (paymentTermsCols.Contains("Discount _"))
            fields.Add(new FieldMetadata("PaymentTerms", "Discount _", "Payment terms discount %", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) });

        if (headerCols.Contains("Closed"))
            fields.Add(new FieldMetadata("Header", "Closed", "Closed", FieldType.Boolean, false));

        // Remaining Amount and Invoice Discount Amount are currency amounts and keep the default
        // SummaryMethod, so they can be totalled.
        if (headerCols.Contains("Remaining Amount"))
            fields.Add(new FieldMetadata("Header", "Remaining Amount", "Remaining amount", FieldType.CurrencyAmount, false));

        if (headerCols.Contains("Invoice Discount Amount"))
            fields.Add(new FieldMetadata("Header", "Invoice Discount Amount", "Invoice discount amount", FieldType.CurrencyAmount, false));

        // Closed, Cancelled and Corrective are Booleans, each added only when the header has the
        // column.
        if (headerCols.Contains("Cancelled"))
            fields.Add(new FieldMetadata("Header", "Cancelled", "Cancelled", FieldType.Boolean, false));

        if (headerCols.Contains("Corrective"))
            fields.Add(new FieldMetadata("Header", "Corrective", "Corrective", FieldType.Boolean, false));

        if (headerCols.Contains("Payment Discount _"))
            fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) });

        // The Payment Method Code field is added only when this column exists, as is the
        // PaymentMethod join in GetTables.
        if (headerCols.Contains("Payment Method Code"))
            fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.String, false));

        // Dimension Set ID is an identifier, so summing it is turned off like the other ID and
        // percentage fields.
        if (headerCols.Contains("Dimension Set ID"))
            fields.Add(new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) });

        // Symbol is looked up in the Currency column set, since it is a Currency field rather than
        // a header field.
        if (currencyCols.Contains("Symbol"))
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));

        // Dimension fields
        AddDimensionFields(fields, company, service, credentials, headerCols);

        // The whole list is built synchronously and returned as an already-completed task.
        return Task.FromResult(fields);
    }
}
