/*
 * Describes purchase document headers to a reporting connector: the entity's identity, the tables
 * to query with their joins, and the fields a caller can select. GetTables roots the query at the
 * purchase header table under the alias "Header", joins three lookup tables to it, then lets the
 * base class add dimension tables. GetFields reads the header, currency and location column sets
 * and a version number from the target database. It builds a fixed field list and then appends
 * optional fields only where those columns exist or the version is high enough. Every field with a
 * non-empty table name must use one of the aliases defined in GetTables, so renaming an alias in
 * one method means renaming it in the other.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The key "purchase-transaction" here is the same string passed to EntityMetadata in
    /// GetEntityMetadata, so the two must be changed together.
    /// </summary>
    [Entity("purchase-transaction", false, false)]
    public class PurchaseTransaction : BaseEntity
    {
        /// <summary>
        /// Builds its answer from constants alone, so the request is never read and no database
        /// call is made; the result comes back as an already completed task.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // The label "Purchase transactions" is the display text paired with the entity key;
            // the two trailing flags are passed as they stand.
            return Task.FromResult(new EntityMetadata("purchase-transaction", "Purchase transactions", true, false));
        }

        /// <summary>
        /// Only company, service and credentials are passed to AddDimensionTables; the table names
        /// below carry the literal "{Company}" token rather than the company value. The list order
        /// puts the root table first, and each joined table names "Header" as the alias it hangs
        /// from.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each lookup joins to Header with JoinMethod.INNER, pairing the lookup's "Code"
            // column with a code column on the header. Under inner-join semantics, a header whose
            // Currency Code, Purchaser Code or Location Code has no matching row would drop out of
            // the result. Changing the join method therefore changes which documents are returned,
            // not just which columns get filled.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Purchase Header") { Alias = "Header" },
                new TableMetadata("{Company}$Currency", "Header", JoinMethod.INNER, "Code", "Currency Code") { Alias = "Currency" },
                new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.INNER, "Code", "Purchaser Code") { Alias = "Purchaser" },
                new TableMetadata("{Company}$Location", "Header", JoinMethod.INNER, "Code", "Location Code") { Alias = "Location" }
            };

            // The call's return value is not assigned, so any dimension tables it contributes
            // arrive by being added to this same list. It runs after the base tables exist so it
            // can hang them off the "Header" alias. Here the table is named "Purchase Header"
            // without the "{Company}$" prefix, the same form GetColumnSet receives in GetFields.
            AddDimensionTables(tables, "Header", company, service, credentials, "Purchase Header");

            // The returned list holds the four tables above plus whatever AddDimensionTables
            // appended, in that order.
            return tables;
        }

        /// <summary>
        /// The database lookups below are plain synchronous calls wrapped in Task.FromResult at the
        /// end, so the calling thread waits on them. The result is a fixed core of fields, then
        /// dimension fields, then schema-dependent extras.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The three request values are read once and handed unchanged to every helper call, so
            // all lookups run against the same company and connection details.
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // The version number is only compared at the end of the method, where it gates two
            // fields that are not checked by column name.
            var version = DatabaseHelper.GetNavVersion(service, credentials);
            // headerColumns drives the dimension fields and most of the optional checks below.
            // currencyColumns and locationColumns are each consulted exactly once, for Symbol and
            // Country_Region Code. The names passed here ("Purchase Header", "Currency",
            // "Location") are bare table names, unlike the "{Company}$" form used in GetTables.
            var headerColumns = GetColumnSet(company, "Purchase Header", service, credentials);
            var currencyColumns = GetColumnSet(company, "Currency", service, credentials);
            var locationColumns = GetColumnSet(company, "Location", service, credentials);

            // Fields declared here are offered no matter what the column sets contain, so every
            // Header column named in this list is taken to exist in any schema this code targets.
            // LIST fields map stored integers to labels. Applies-to Doc_ Type starts at 1, so a
            // stored 0 has no label in its list. The "Related record ID" script joins a literal
            // prefix, the document type and the number: type 1 with No_ "PO-1001" yields "38, 1,
            // PO-1001". The line aggregates are correlated subqueries on Purchase Line matching
            // both Document No_ and Document Type. COALESCE makes a header with no lines report 0
            // rather than NULL, and COUNT(*) already gives 0. These scripts use the
            // "<<COMPANY_NAME>>" token, a different spelling from "{Company}" in GetTables, so
            // each spelling must stay in the form its method already uses.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Header", "Document Type", "Document type", FieldType.LIST, true) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Quote"),
                    new FieldListItemMetadata(1, "Order"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"),
                    new FieldListItemMetadata(4, "Blanket order"),
                    new FieldListItemMetadata(5, "Return order")
                } },
                new FieldMetadata("Header", "No_", "Document number", FieldType.TEXT, true),
                new FieldMetadata("Header", "Buy-from Vendor No_", "Buy from vendor number", FieldType.TEXT, true),
                new FieldMetadata("Header", "Pay-to Vendor No_", "Pay to vendor number", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Name", "Pay to name", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Name 2", "Pay to name 2", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Address", "Pay to address line 1", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Address 2", "Pay to address line 2", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to City", "Pay to city", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Contact", "Pay to contact", FieldType.TEXT),
                new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Code", "Ship to code", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Name", "Ship to name", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Address", "Ship to address line 1", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to City", "Ship to city", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", FieldType.TEXT),
                new FieldMetadata("Header", "Order Date", "Order date", FieldType.DATETIME),
                new FieldMetadata("Header", "Posting Date", "Posting date", FieldType.DATETIME),
                new FieldMetadata("Header", "Expected Receipt Date", "Expected receipt date", FieldType.DATETIME),
                new FieldMetadata("Header", "Posting Description", "Posting description", FieldType.TEXT),
                new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", FieldType.TEXT),
                new FieldMetadata("Header", "Due Date", "Due date", FieldType.DATETIME),
                new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.DATETIME),
                new FieldMetadata("Header", "Shipment Method Code", "Shipment method code", FieldType.TEXT),
                new FieldMetadata("Header", "Location Code", "Location code", FieldType.TEXT),
                new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.TEXT),
                new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.TEXT),
                new FieldMetadata("Header", "Vendor Posting Group", "Vendor posting group", FieldType.TEXT),
                new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.TEXT),
                new FieldMetadata("Header", "Currency Factor", "Exchange rate", FieldType.NUMBER) { SummaryMethod = SummaryMethod.SUM.ToString() },
                new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Invoice Disc_ Code", "Invoice discount code", FieldType.TEXT),
                new FieldMetadata("Header", "Language Code", "Language code", FieldType.TEXT),
                new FieldMetadata("Header", "Purchaser Code", "Purchaser code", FieldType.TEXT),
                new FieldMetadata("Header", "Order Class", "Order class", FieldType.TEXT),
                new FieldMetadata("Header", "No_ Printed", "Number of times printed", FieldType.INTEGER) { SummaryMethod = SummaryMethod.SUM.ToString() },
                new FieldMetadata("Header", "On Hold", "On hold", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Payment"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit memo"),
                    new FieldListItemMetadata(4, "Finance charge memo"),
                    new FieldListItemMetadata(5, "Reminder"),
                    new FieldListItemMetadata(6, "Refund")
                } },
                new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.TEXT),
                new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", FieldType.TEXT),
                new FieldMetadata("Header", "Receive", "Receive", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Invoice", "Invoice", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Receiving No_", "Receiving number", FieldType.TEXT),
                new FieldMetadata("Header", "Posting No_", "Posting number", FieldType.TEXT),
                new FieldMetadata("Header", "Last Receiving No_", "Last receiving number", FieldType.TEXT),
                new FieldMetadata("Header", "Last Posting No_", "Last posting number", FieldType.TEXT),
                new FieldMetadata("Header", "Vendor Order No_", "Vendor order number", FieldType.TEXT),
                new FieldMetadata("Header", "Vendor Shipment No_", "Vendor shipment number", FieldType.TEXT),
                new FieldMetadata("Header", "Vendor Invoice No_", "Vendor invoice number", FieldType.TEXT),
                new FieldMetadata("Header", "Vendor Cr_ Memo No_", "Vendor credit memo number", FieldType.TEXT),
                new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", FieldType.TEXT),
                new FieldMetadata("Header", "Sell-to Customer No_", "Sell to customer number", FieldType.TEXT),
                new FieldMetadata("Header", "Reason Code", "Reason code", FieldType.TEXT),
                new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.TEXT),
                new FieldMetadata("Header", "Transaction Type", "Transaction type", FieldType.TEXT),
                new FieldMetadata("Header", "Transport Method", "Transport method", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from Vendor Name", "Buy from vendor name", FieldType.TEXT, true),
                new FieldMetadata("Header", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from Address", "Buy from address line 1", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from Address 2", "Buy from address line 2", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from City", "Buy from city", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from Contact", "Buy from contact", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to Post Code", "Pay to postal code", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to County", "Pay to state", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from Post Code", "Buy from postal code", FieldType.TEXT),
                new FieldMetadata("Header", "Buy-from County", "Buy from state", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to Post Code", "Ship to postal code", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to County", "Ship to state", FieldType.TEXT),
                new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "G/L account"),
                    new FieldListItemMetadata(1, "Bank account")
                } },
                new FieldMetadata("Header", "Order Address Code", "Order address code", FieldType.TEXT),
                new FieldMetadata("Header", "Entry Point", "Entry point", FieldType.TEXT),
                new FieldMetadata("Header", "Correction", "Correction", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Document Date", "Document date", FieldType.DATETIME, true),
                new FieldMetadata("Header", "Area", "Area", FieldType.TEXT),
                new FieldMetadata("Header", "Transaction Specification", "Transaction specification", FieldType.TEXT),
                new FieldMetadata("Header", "Tax Area Code", "Tax area code", FieldType.TEXT),
                new FieldMetadata("Header", "Tax Liable", "Tax liable", FieldType.BOOLEAN),
                new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.TEXT),
                new FieldMetadata("Header", "Applies-to ID", "Applies to ID", FieldType.TEXT),
                new FieldMetadata("Header", "Status", "Status", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Released"),
                    new FieldListItemMetadata(2, "Pending approval"),
                    new FieldListItemMetadata(3, "Pending prepayment")
                } },
                new FieldMetadata("Header", "Invoice Discount Calculation", "Invoice discount calculation", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "None"),
                    new FieldListItemMetadata(1, "Percent"),
                    new FieldListItemMetadata(2, "Amount")
                } },
                new FieldMetadata("Header", "Invoice Discount Value", "Invoice discount value", FieldType.CURRENCY),
                new FieldMetadata("Header", "Send IC Document", "Send IC document", FieldType.BOOLEAN),
                new FieldMetadata("Header", "IC Status", "IC status", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "New"),
                    new FieldListItemMetadata(1, "Pending"),
                    new FieldListItemMetadata(2, "Sent")
                } },
                new FieldMetadata("Header", "Buy-from IC Partner Code", "Buy from IC partner code", FieldType.TEXT),
                new FieldMetadata("Header", "Pay-to IC Partner Code", "Pay to IC partner code", FieldType.TEXT),
                new FieldMetadata("Header", "IC Direction", "IC direction", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Outgoing"),
                    new FieldListItemMetadata(1, "Incoming")
                } },
                new FieldMetadata("Header", "Doc_ No_ Occurrence", "Document number occurrence", FieldType.INTEGER) { SummaryMethod = SummaryMethod.SUM.ToString() },
                new FieldMetadata("Header", "Responsibility Center", "Responsibility center", FieldType.TEXT),
                new FieldMetadata("Header", "Posting from Whse_ Ref_", "Posting from warehouse ref", FieldType.TEXT),
                new FieldMetadata("Header", "Requested Receipt Date", "Requested receipt date", FieldType.DATETIME),
                new FieldMetadata("Header", "Promised Receipt Date", "Promised receipt date", FieldType.DATETIME),
                new FieldMetadata("Header", "Inbound Whse_ Handling Time", "Inbound warehouse handling time", FieldType.NUMBER),
                new FieldMetadata("Header", "Vendor Authorization No_", "Vendor authorization number", FieldType.TEXT),
                new FieldMetadata("Header", "Return Shipment No_", "Return shipment number", FieldType.TEXT),
                new FieldMetadata("Header", "Ship", "Ship", FieldType.BOOLEAN),
                new FieldMetadata("Header", "Last Return Shipment No_", "Last return shipment number", FieldType.TEXT),
                new FieldMetadata("Header", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.TEXT),
                new FieldMetadata("Header", "Tax Exemption No_", "Tax exemption number", FieldType.TEXT),
                new FieldMetadata("", "Related record ID", FieldType.TEXT) { Script = "'38, ' + CAST([Header].[Document Type] AS VARCHAR) + ', ' + CAST ([Header].[No_] AS VARCHAR)", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.TEXT),
                new FieldMetadata("Purchaser", "Name", "Purchaser name", FieldType.TEXT),
                new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", FieldType.PHONE),
                new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", FieldType.EMAIL),
                new FieldMetadata("Location", "Name", "Location name", FieldType.TEXT),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.TEXT),
                new FieldMetadata("Location", "Address", "Location address", FieldType.TEXT),
                new FieldMetadata("Location", "Address 2", "Location address 2", FieldType.TEXT),
                new FieldMetadata("Location", "City", "Location city", FieldType.TEXT),
                new FieldMetadata("Location", "County", "Location state", FieldType.TEXT),
                new FieldMetadata("Location", "Post Code", "Location post code", FieldType.TEXT),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.TEXT),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.EMAIL),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.PHONE),
                new FieldMetadata("", "Line Count", FieldType.INTEGER) { Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString(), SummaryMethod = SummaryMethod.SUM.ToString() },
                new FieldMetadata("", "Line Quantity", FieldType.NUMBER) { Script = "(SELECT COALESCE(SUM(pl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("", "Line Amount", FieldType.CURRENCY, true) { Script = "(SELECT COALESCE(SUM(pl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("", "Line Amount Including VAT", FieldType.CURRENCY, true) { Script = "(SELECT COALESCE(SUM(pl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("", "Line Discount Amount", FieldType.CURRENCY) { Script = "(SELECT COALESCE(SUM(pl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("", "Line Outstanding Quantity", FieldType.NUMBER) { Script = "(SELECT COALESCE(SUM(pl.[Outstanding Quantity]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
                new FieldMetadata("", "Line Outstanding Amount", FieldType.CURRENCY) { Script = "(SELECT COALESCE(SUM(pl.[Outstanding Amount]), 0) FROM [<<COMPANY_NAME>>$Purchase Line] pl WHERE pl.[Document No_] = [Header].[No_] AND pl.[Document Type] = [Header].[Document Type])", ScriptLanguage = ScriptLanguage.TSQL.ToString() }
            };

            // Dimension fields go after the fixed list and before the optional ones, and
            // headerColumns is passed so that helper can inspect which header columns are present.
            AddDimensionFields(fields, company, service, credentials, headerColumns);

            // From here on, each optional field is added only when the named column appears in the
            // fetched column set. A schema that lacks the column therefore never gets a field
            // pointing at a column its table does not have. The checked string must match the
            // column name exactly as it is spelled in the FieldMetadata call.
            if (headerColumns.Contains("Payment Discount _"))
            {
                // PERCENTAGE fields here carry SUM as their summary method, like the other numeric
                // fields marked that way in the fixed list.
                fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.PERCENTAGE) { SummaryMethod = SummaryMethod.SUM.ToString() });
            }
            if (headerColumns.Contains("Payment Method Code"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.TEXT));
            }
            // Dimension Set ID is appended only after AddDimensionFields has run, so its position
            // in the list comes after any dimension fields.
            if (headerColumns.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.INTEGER) { SummaryMethod = SummaryMethod.SUM.ToString() });
            }
            // This check reads the currency table's columns, not the header's, because the field
            // belongs to the "Currency" alias.
            if (currencyColumns.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.TEXT));
            }
            // This check reads the location table's columns, matching the "Location" alias the
            // field is attached to.
            if (locationColumns.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Location", "Country_Region Code", "Location country/region code", FieldType.TEXT));
            }
            if (headerColumns.Contains("Print Posted Documents"))
            {
                fields.Add(new FieldMetadata("Header", "Print Posted Documents", "Print posted documents", FieldType.BOOLEAN));
            }
            if (headerColumns.Contains("VAT Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.TEXT));
            }
            if (headerColumns.Contains("Pay-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Pay-to Country_Region Code", "Pay to country/region code", FieldType.TEXT));
            }
            if (headerColumns.Contains("Buy-from Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Buy-from Country_Region Code", "Buy from country/region code", FieldType.TEXT));
            }
            if (headerColumns.Contains("Ship-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.TEXT));
            }
            if (headerColumns.Contains("VAT Base Discount _"))
            {
                fields.Add(new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.PERCENTAGE) { SummaryMethod = SummaryMethod.SUM.ToString() });
            }
            // One column check gates all eleven prepayment fields below. The other ten columns are
            // not tested one by one, so a schema that has "Prepayment No_" but lacks any of the
            // others would still get all eleven fields.
            if (headerColumns.Contains("Prepayment No_"))
            {
                // These eleven fields are added in a fixed order, so they appear together in the
                // final list directly after the tax base discount field when that one is present.
                fields.Add(new FieldMetadata("Header", "Prepayment No_", "Prepayment number", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Last Prepayment No_", "Last prepayment number", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Prepmt_ Cr_ Memo No_", "Prepayment credit memo number", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Last Prepmt_ Cr_ Memo No_", "Last prepayment credit memo number", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Prepayment _", "Prepayment %", FieldType.PERCENTAGE) { SummaryMethod = SummaryMethod.SUM.ToString() });
                fields.Add(new FieldMetadata("Header", "Compress Prepayment", "Compress prepayment", FieldType.BOOLEAN));
                fields.Add(new FieldMetadata("Header", "Prepayment Due Date", "Prepayment due date", FieldType.DATETIME));
                fields.Add(new FieldMetadata("Header", "Prepmt_ Posting Description", "Prepayment posting description", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Prepmt_ Pmt_ Discount Date", "Prepayment payment discount date", FieldType.DATETIME));
                fields.Add(new FieldMetadata("Header", "Prepmt_ Payment Terms Code", "Prepayment payment terms code", FieldType.TEXT));
                fields.Add(new FieldMetadata("Header", "Prepmt_ Payment Discount _", "Prepayment payment discount %", FieldType.PERCENTAGE) { SummaryMethod = SummaryMethod.SUM.ToString() });
            }
            if (headerColumns.Contains("Quote No_"))
            {
                fields.Add(new FieldMetadata("Header", "Quote No_", "Quote number", FieldType.TEXT));
            }
            // Job Queue Status has labels only for 1, 2 and 3; a stored 0 has no entry in this
            // list.
            if (headerColumns.Contains("Job Queue Status"))
            {
                fields.Add(new FieldMetadata("Header", "Job Queue Status", "Job queue status", FieldType.LIST) { ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Scheduled for posting"),
                    new FieldListItemMetadata(2, "Error"),
                    new FieldListItemMetadata(3, "Posting")
                } });
            }
            // Job Queue Entry ID is checked on its own, separately from Job Queue Status, so
            // either can be present without the other.
            if (headerColumns.Contains("Job Queue Entry ID"))
            {
                fields.Add(new FieldMetadata("Header", "Job Queue Entry ID", "Job queue entry ID", FieldType.TEXT));
            }
            if (headerColumns.Contains("Incoming Document Entry No_"))
            {
                fields.Add(new FieldMetadata("Header", "Incoming Document Entry No_", "Incoming document entry number", FieldType.TEXT));
            }
            // Creditor No_ and Payment Reference are checked separately, so a schema may produce
            // one without the other.
            if (headerColumns.Contains("Creditor No_"))
            {
                fields.Add(new FieldMetadata("Header", "Creditor No_", "Creditor number", FieldType.TEXT));
            }
            if (headerColumns.Contains("Payment Reference"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Reference", "Payment reference", FieldType.TEXT));
            }
            if (headerColumns.Contains("Campaign No_"))
            {
                fields.Add(new FieldMetadata("Header", "Campaign No_", "Campaign number", FieldType.TEXT));
            }
            if (headerColumns.Contains("Buy-from Contact No_"))
            {
                fields.Add(new FieldMetadata("Header", "Buy-from Contact No_", "Buy from contact number", FieldType.TEXT));
            }
            if (headerColumns.Contains("Pay-to Contact No_"))
            {
                fields.Add(new FieldMetadata("Header", "Pay-to Contact No_", "Pay to contact number", FieldType.TEXT));
            }
            // Each remaining check gates a single TEXT or BOOLEAN field on the "Header" alias and
            // follows the same one-column, one-field pattern.
            if (headerColumns.Contains("Assigned User ID"))
            {
                fields.Add(new FieldMetadata("Header", "Assigned User ID", "Assigned user ID", FieldType.TEXT));
            }
            if (headerColumns.Contains("Provincial Tax Area Code"))
            {
                fields.Add(new FieldMetadata("Header", "Provincial Tax Area Code", "Provincial tax area code", FieldType.TEXT));
            }
            if (headerColumns.Contains("STE Transaction ID"))
            {
                fields.Add(new FieldMetadata("Header", "STE Transaction ID", "STE transaction ID", FieldType.TEXT));
            }
            if (headerColumns.Contains("IRS 1099 Code"))
            {
                // The column is "IRS 1099 Code", while the display label shortens it to "1099
                // code".
                fields.Add(new FieldMetadata("Header", "IRS 1099 Code", "1099 code", FieldType.TEXT));
            }
            // This is the last column-based check; the two fields after it are gated by version
            // number instead of by the column set.
            if (headerColumns.Contains("Prepmt_ Include Tax"))
            {
                fields.Add(new FieldMetadata("Header", "Prepmt_ Include Tax", "Prepayment includes tax", FieldType.BOOLEAN));
            }
            // This gate compares the number from GetNavVersion rather than testing for the column.
            // For example, a version of 85000 passes this test but not the next one, so it gets
            // "Fiscal Invoice Number PAC" without "Id".
            if (version >= 80190)
            {
                fields.Add(new FieldMetadata("Header", "Fiscal Invoice Number PAC", "Fiscal invoice number PAC", FieldType.TEXT));
            }
            // Any version at or above this second threshold also passes the first, so it receives
            // both version-gated fields.
            if (version >= 91481)
            {
                fields.Add(new FieldMetadata("Header", "Id", "ID", FieldType.TEXT));
            }

            // The list order is the fixed fields, then dimension fields, then optional fields in
            // the order of the checks above. Callers that rely on field positions depend on that
            // sequence.
            return Task.FromResult(fields);
        }
    }
}
