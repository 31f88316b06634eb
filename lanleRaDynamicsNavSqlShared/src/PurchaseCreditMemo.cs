/*
 * Describes one reporting entity, posted purchase credit memos, held in per-company SQL tables.
 * GetEntityMetadata returns a fixed key and label. GetTables lays out the header table, aliased
 * "CreditMemos", with left joins to currency, purchaser and location lookups plus dimension
 * tables. GetFields probes the version number and the column sets of the header, currency,
 * location and line tables. From these it returns fixed header and lookup fields, per-memo line
 * totals computed by correlated T-SQL subqueries, and optional fields only where the probed column
 * exists. Every field names its table by an alias from GetTables, so the two methods must agree on
 * those aliases; nothing is cached between calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Posted purchase credit memos (NAV table "Purch. Cr. Memo Hdr.").
    /// </summary>
    [Entity("posted-purchase-credit-memo", false, false)]
    public class PurchaseCreditMemo : BaseEntity
    {
        /// <summary>
        /// The returned metadata reuses the entity key from the attribute above, so the two strings
        /// have to match.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // Nothing here touches the database, so the metadata is built synchronously and handed
            // back as an already completed task. The request argument is not read at all, so every
            // company and connection gets the same key and label.
            return Task.FromResult(new EntityMetadata("posted-purchase-credit-memo", "Posted purchase credit memos", true, false));
        }

        /// <summary>
        /// Lists the header table plus its joined lookup tables. The "{Company}" placeholder is
        /// left in the table names so the company can be filled in later.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // A new list is built on every call, so a caller can append to it or reorder it
            // without affecting later calls. The header table is added first, and every join below
            // names its alias as the parent table.
            var tables = new List<TableMetadata>();
            // The alias "CreditMemos" is the name the joins below, the dimension tables and the
            // field scripts all refer to, so it must stay in step with them.
            tables.Add(new TableMetadata("{Company}$Purch_ Cr_ Memo Hdr_") { Alias = "CreditMemos" });
            // Each join is a left join, so a memo whose currency, purchaser or location code is
            // blank or has no match still appears, with the joined fields null. The pair maps the
            // joined table's "Code" to the header column named second.
            tables.Add(new TableMetadata("{Company}$Currency", "CreditMemos", JoinMethod.LeftJoin, new[] { "Code", "Currency Code" }) { Alias = "Currency" });
            // Purchaser codes resolve against the shared salesperson/purchaser table. The alias
            // "Purchaser" is the table name used by the purchaser name, phone and e-mail fields in
            // GetFields, so renaming it here means changing those three fields too.
            tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "CreditMemos", JoinMethod.LeftJoin, new[] { "Code", "Purchaser Code" }) { Alias = "Purchaser" });
            // Aliased "Location", which the fixed location fields and the probed "Country_Region
            // Code" field in GetFields both name as their table. The column probe in GetFields
            // uses the unaliased table name "Location" instead.
            tables.Add(new TableMetadata("{Company}$Location", "CreditMemos", JoinMethod.LeftJoin, new[] { "Code", "Location Code" }) { Alias = "Location" });
            // Dimension tables are appended after the fixed joins and hang off the same
            // "CreditMemos" alias. The header table name is passed as the source for their lookup.
            BaseEntity.AddDimensionTables(tables, "CreditMemos", company, service, credentials, "Purch_ Cr_ Memo Hdr_");
            // The result holds the four fixed tables in a set order, followed by whatever
            // AddDimensionTables appended for this company and connection.
            return tables;
        }

        /// <summary>
        /// Builds the selectable field list for one company. The fixed fields come first and are
        /// assumed to be in every supported schema; the fields after them depend on probed columns
        /// or the version number.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The company, service and credentials are copied out of the request once and passed
            // unchanged to every helper below, so all probes made for one request look at the same
            // database and company.
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // The version number is read once here and used only for the version-gated field at
            // the end.
            int NavVersion = DatabaseHelper.GetNavVersion(service, credentials);

            // Column sets are fetched once per request for the header, currency, location and line
            // tables and reused by every existence check below.
            var navColumns = BaseEntity.GetColumnSet(company, "Purch_ Cr_ Memo Hdr_", service, credentials);
            // Currency and location columns are probed so that the optional "Symbol" and
            // "Country_Region Code" fields near the end are offered only where those lookup tables
            // actually carry them.
            var curCols = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
            var locCols = BaseEntity.GetColumnSet(company, "Location", service, credentials);
            // No line column is selected directly; the line table is read only inside the scripted
            // subqueries. This set gates six of them, the job totals and base quantity, while the
            // fixed line totals in the list below are added without a probe.
            var lineCols = BaseEntity.GetColumnSet(company, "Purch_ Cr_ Memo Line", service, credentials);

            // The subquery fields use an empty table name and pull their value from Script instead
            // of a column. Each subquery correlates on [CreditMemos].[No_], so it depends on the
            // header alias set in GetTables; renaming that alias breaks every script here.
            var results = new List<FieldMetadata>
            {
                new FieldMetadata("CreditMemos", "No_", "Credit memo number", FieldType.String, true),
                new FieldMetadata("CreditMemos", "Buy-from Vendor No_", "Buy from vendor number", FieldType.String, true),
                new FieldMetadata("CreditMemos", "Pay-to Vendor No_", "Pay to vendor number", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Name", "Pay to name", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Name 2", "Pay to name 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Address", "Pay to address line 1", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Address 2", "Pay to address line 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to City", "Pay to city", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Contact", "Pay to contact", FieldType.String),
                new FieldMetadata("CreditMemos", "Your Reference", "Your reference", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Code", "Ship to code", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Name", "Ship to name", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Name 2", "Ship to name 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Address", "Ship to address line 1", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Address 2", "Ship to address line 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to City", "Ship to city", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Contact", "Ship to contact", FieldType.String),
                new FieldMetadata("CreditMemos", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("CreditMemos", "Expected Receipt Date", "Expected receipt date", FieldType.Date),
                new FieldMetadata("CreditMemos", "Posting Description", "Posting description", FieldType.String),
                new FieldMetadata("CreditMemos", "Payment Terms Code", "Payment terms code", FieldType.String),
                new FieldMetadata("CreditMemos", "Due Date", "Due date", FieldType.Date, true),
                new FieldMetadata("CreditMemos", "Pmt_ Discount Date", "Payment discount date", FieldType.Date),
                new FieldMetadata("CreditMemos", "Shipment Method Code", "Shipment method code", FieldType.String),
                new FieldMetadata("CreditMemos", "Location Code", "Location code", FieldType.String),
                new FieldMetadata("CreditMemos", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String),
                new FieldMetadata("CreditMemos", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Vendor Posting Group", "Vendor posting group", FieldType.String),
                new FieldMetadata("CreditMemos", "Currency Code", "Currency code", FieldType.String),
                new FieldMetadata("CreditMemos", "Currency Factor", "Exchange rate", FieldType.Decimal),
                new FieldMetadata("CreditMemos", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
                new FieldMetadata("CreditMemos", "Invoice Disc_ Code", "Invoice discount code", FieldType.String),
                new FieldMetadata("CreditMemos", "Language Code", "Language code", FieldType.String),
                new FieldMetadata("CreditMemos", "Purchaser Code", "Purchaser code", FieldType.String),
                new FieldMetadata("CreditMemos", "No_ Printed", "Number of times printed", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) },
                new FieldMetadata("CreditMemos", "On Hold", "On hold", FieldType.Boolean),
                new FieldMetadata("CreditMemos", "Applies-to Doc_ Type", "Applies to document type", FieldType.ListInteger)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"), new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("CreditMemos", "Applies-to Doc_ No_", "Applies to document number", FieldType.String),
                new FieldMetadata("CreditMemos", "Bal_ Account No_", "Balance account number", FieldType.String),
                new FieldMetadata("CreditMemos", "Vendor Cr_ Memo No_", "Vendor credit memo number", FieldType.String, true),
                new FieldMetadata("CreditMemos", "VAT Registration No_", "Tax registration number", FieldType.String),
                new FieldMetadata("CreditMemos", "Sell-to Customer No_", "Sell to customer", FieldType.String),
                new FieldMetadata("CreditMemos", "Reason Code", "Reason code", FieldType.String),
                new FieldMetadata("CreditMemos", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String),
                new FieldMetadata("CreditMemos", "Transaction Type", "Transaction type", FieldType.String),
                new FieldMetadata("CreditMemos", "Transport Method", "Transport method", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from Vendor Name", "Buy from vendor name", FieldType.String, true),
                new FieldMetadata("CreditMemos", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from Address", "Buy from address line 1", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from Address 2", "Buy from address line 2", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from City", "Buy from city", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from Contact", "Buy from contact", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to Post Code", "Pay to postal code", FieldType.String),
                new FieldMetadata("CreditMemos", "Pay-to County", "Pay to state", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from Post Code", "Buy from postal code", FieldType.String),
                new FieldMetadata("CreditMemos", "Buy-from County", "Buy from state", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to Post Code", "Ship to postal code", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to County", "Ship to state", FieldType.String),
                new FieldMetadata("CreditMemos", "Bal_ Account Type", "Balance account type", FieldType.ListInteger)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Bank account")
                    }
                },
                new FieldMetadata("CreditMemos", "Order Address Code", "Order address code", FieldType.String),
                new FieldMetadata("CreditMemos", "Entry Point", "Entry point", FieldType.String),
                new FieldMetadata("CreditMemos", "Correction", "Correction", FieldType.Boolean),
                new FieldMetadata("CreditMemos", "Document Date", "Document date", FieldType.Date),
                new FieldMetadata("CreditMemos", "Area", "Area", FieldType.String),
                new FieldMetadata("CreditMemos", "Transaction Specification", "Transaction specification", FieldType.String),
                new FieldMetadata("CreditMemos", "Pre-Assigned No_", "Pre-assigned number", FieldType.String),
                new FieldMetadata("CreditMemos", "User ID", "User ID", FieldType.String),
                new FieldMetadata("CreditMemos", "Source Code", "Source code", FieldType.String),
                new FieldMetadata("CreditMemos", "Tax Area Code", "Tax area code", FieldType.String),
                new FieldMetadata("CreditMemos", "Tax Liable", "Tax liable", FieldType.Boolean),
                new FieldMetadata("CreditMemos", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String),
                new FieldMetadata("CreditMemos", "Responsibility Center", "Responsibility center", FieldType.String),
                new FieldMetadata("CreditMemos", "Return Order No_", "Return order number", FieldType.String),
                new FieldMetadata("CreditMemos", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.String),
                new FieldMetadata("CreditMemos", "Tax Exemption No_", "Tax exemption number", FieldType.String),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.String),
                new FieldMetadata("Purchaser", "Name", "Purchaser name", FieldType.String),
                new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", FieldType.String),
                new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", FieldType.String),
                new FieldMetadata("Location", "Name", "Location name", FieldType.String),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.String),
                new FieldMetadata("Location", "Address", "Location address", FieldType.String),
                new FieldMetadata("Location", "Address 2", "Location address 2", FieldType.String),
                new FieldMetadata("Location", "City", "Location city", FieldType.String),
                new FieldMetadata("Location", "County", "Location county", FieldType.String),
                new FieldMetadata("Location", "Post Code", "Location post code", FieldType.String),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.String),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.String),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.String),
                new FieldMetadata("Location", "Phone No_ 2", "Location phone 2", FieldType.String),
                new FieldMetadata("", "Line Count", FieldType.Integer)
                {
                    Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql),
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("", "Line Line Amount", FieldType.Currency)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Line Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Quantity", FieldType.Decimal)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Discount Amount", FieldType.Currency)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Amount", FieldType.Currency, true)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Amount Including VAT", FieldType.Currency, true)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Gross Weight", FieldType.Decimal)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Gross Weight]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line Net Weight", FieldType.Decimal)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[Net Weight]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line VAT Base Amount", FieldType.Currency)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[VAT Base Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                },
                new FieldMetadata("", "Line VAT Difference", FieldType.Currency)
                {
                    Script = "(SELECT COALESCE(SUM(pcml.[VAT Difference]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.TSql)
                }
            };

            // Dimension fields are chosen from the header's column set, so which ones appear
            // depends on the columns this database has.
            BaseEntity.AddDimensionFields(results, company, service, credentials, navColumns);

            // The optional header fields below are added only when the column exists in this
            // database, so a query never names a column the schema lacks. Removing a check makes
            // selecting that field fail on databases without it.
            if (navColumns.Contains("VAT Country_Region Code"))
                results.Add(new FieldMetadata("CreditMemos", "VAT Country_Region Code", "Tax country/region code", FieldType.String));
            // Each country/region column gets its own check, so a database can expose any subset
            // of the four, for example the pay-to code without the ship-to code. Every field added
            // here names "CreditMemos" as its table, so it reads from the header row, not from a
            // join.
            if (navColumns.Contains("Pay-to Country_Region Code"))
                results.Add(new FieldMetadata("CreditMemos", "Pay-to Country_Region Code", "Pay to country/region code", FieldType.String));
            // The order of these checks fixes the order of the optional fields in the result: when
            // both columns exist, pay-to comes before buy-from and ship-to.
            if (navColumns.Contains("Buy-from Country_Region Code"))
                results.Add(new FieldMetadata("CreditMemos", "Buy-from Country_Region Code", "Buy from country/region code", FieldType.String));
            // This is the last of the four country/region probes. Adding a new optional header
            // column follows the same pattern: probe navColumns, then add a field aliased
            // "CreditMemos" under the column's stored name.
            if (navColumns.Contains("Ship-to Country_Region Code"))
                results.Add(new FieldMetadata("CreditMemos", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.String));
            // This percentage is summed when rows are summarised, so a group of memos reports the
            // total of their percentages, not an average.
            if (navColumns.Contains("VAT Base Discount _"))
                results.Add(new FieldMetadata("CreditMemos", "VAT Base Discount _", "Tax base discount %", FieldType.Percentage) { SummaryMethod = nameof(SummaryMethod.Sum) });
            // The two prepayment fields are probed independently, so a schema that has the
            // prepayment order number but not the flag still gets the order number field.
            if (navColumns.Contains("Prepayment Credit Memo"))
                results.Add(new FieldMetadata("CreditMemos", "Prepayment Credit Memo", "Prepayment credit memo", FieldType.String));
            if (navColumns.Contains("Prepayment Order No_"))
                results.Add(new FieldMetadata("CreditMemos", "Prepayment Order No_", "Prepayment order number", FieldType.String));
            // This entry number, like "Dimension Set ID", is an identifier, yet it is still marked
            // to be summed when rows are grouped.
            if (navColumns.Contains("Vendor Ledger Entry No_"))
                results.Add(new FieldMetadata("CreditMemos", "Vendor Ledger Entry No_", "Vendor ledger entry number", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) });
            // Campaign and the two contact-number fields are added without a SummaryMethod, unlike
            // the numeric identifiers and percentages nearby that are marked to be summed.
            if (navColumns.Contains("Campaign No_"))
                results.Add(new FieldMetadata("CreditMemos", "Campaign No_", "Campaign number", FieldType.String));
            if (navColumns.Contains("Buy-from Contact No_"))
                results.Add(new FieldMetadata("CreditMemos", "Buy-from Contact No_", "Buy from contact number", FieldType.String));
            if (navColumns.Contains("Pay-to Contact No_"))
                results.Add(new FieldMetadata("CreditMemos", "Pay-to Contact No_", "Pay to contact number", FieldType.String));
            // The provincial tax area, STE transaction and 1099 code fields each rest on their own
            // probe. A schema that has any one of them gets just that field, and a missing column
            // leaves its field out instead of failing at query time.
            if (navColumns.Contains("Provincial Tax Area Code"))
                results.Add(new FieldMetadata("CreditMemos", "Provincial Tax Area Code", "Provincial tax area code", FieldType.String));
            if (navColumns.Contains("STE Transaction ID"))
                results.Add(new FieldMetadata("CreditMemos", "STE Transaction ID", "STE transaction ID", FieldType.String));
            if (navColumns.Contains("IRS 1099 Code"))
                results.Add(new FieldMetadata("CreditMemos", "IRS 1099 Code", "1099 code", FieldType.String));
            // Line columns are probed separately from header columns because the job totals and
            // base quantity live on the memo line table; a header column of the same name would
            // not make these subqueries valid. Each one sums per document and falls back to 0
            // through COALESCE, so a memo with no lines reports zero, not null.
            if (lineCols.Contains("Job Total Price"))
                results.Add(new FieldMetadata("", "Line Job Total Price", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(pcml.[Job Total Price]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // The field name keeps the "Line " prefix used by the fixed aggregates, while the
            // script names the real line column. Here "Line Job Line Discount Amount" reads [Job
            // Line Discount Amount], and renaming either one leaves the other unchanged.
            if (lineCols.Contains("Job Line Discount Amount"))
                results.Add(new FieldMetadata("", "Line Job Line Discount Amount", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(pcml.[Job Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // The LCY variants get field names ending in "LCY" with no parentheses. The
            // parentheses appear only inside the bracketed column name in the script, where T-SQL
            // square-bracket quoting lets the name contain them.
            if (lineCols.Contains("Job Total Price (LCY)"))
                results.Add(new FieldMetadata("", "Line Job Total Price LCY", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(pcml.[Job Total Price (LCY)]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // Like the other job totals, this subquery correlates on [CreditMemos].[No_] and sums
            // only lines whose Document No_ equals the current memo's number, so each memo row
            // gets its own total.
            if (lineCols.Contains("Job Line Amount (LCY)"))
                results.Add(new FieldMetadata("", "Line Job Line Amount LCY", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(pcml.[Job Line Amount (LCY)]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // The probed column is "Job Line Disc_ Amount (LCY)", abbreviated, while the field
            // name spells out "Discount". The probe and the bracketed column in the script must
            // use the same stored name, or the check passes while the query fails.
            if (lineCols.Contains("Job Line Disc_ Amount (LCY)"))
                results.Add(new FieldMetadata("", "Line Job Line Discount Amount LCY", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(pcml.[Job Line Disc_ Amount (LCY)]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // Sums the base quantity over the memo's lines. For example, two lines holding 3 and 5
            // in Quantity (Base) give 8, and a memo with no lines gives 0 because of COALESCE.
            // This sits beside the fixed "Line Quantity" field, which sums the plain Quantity
            // column.
            if (lineCols.Contains("Quantity (Base)"))
                results.Add(new FieldMetadata("", "Line Quantity Base", FieldType.Decimal) { Script = "(SELECT COALESCE(SUM(pcml.[Quantity (Base)]), 0) FROM [<<COMPANY_NAME>>$Purch_ Cr_ Memo Line] pcml WHERE pcml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = nameof(ScriptLanguage.TSql) });
            // Marked to be summed like the tax base discount percentage, so two memos at 2% each
            // show 4% in a grouped row.
            if (navColumns.Contains("Payment Discount _"))
                results.Add(new FieldMetadata("CreditMemos", "Payment Discount _", "Payment discount %", FieldType.Percentage) { SummaryMethod = nameof(SummaryMethod.Sum) });
            // Placed after the line-table checks, so the header probes are not kept together. The
            // order of the results follows these if statements, not the table each field comes
            // from.
            if (navColumns.Contains("Payment Method Code"))
                results.Add(new FieldMetadata("CreditMemos", "Payment Method Code", "Payment method code", FieldType.String));
            // Probed on the same header column set that AddDimensionFields received, so whether
            // this field appears depends on the same header columns that decide the dimension
            // fields.
            if (navColumns.Contains("Dimension Set ID"))
                results.Add(new FieldMetadata("CreditMemos", "Dimension Set ID", "Dimension set ID", FieldType.Integer) { SummaryMethod = nameof(SummaryMethod.Sum) });
            // The check uses the Currency column set and the field names the "Currency" alias, so
            // the value comes through the left join built in GetTables rather than from the header
            // row.
            if (curCols.Contains("Symbol"))
                results.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String));
            // The check uses the Location table's column set, not the header's, even though the
            // header has its own country/region column checked above. The field reads through the
            // "Location" left join.
            if (locCols.Contains("Country_Region Code"))
                results.Add(new FieldMetadata("Location", "Country_Region Code", "Location country/region code", FieldType.String));
            // This field is gated on the version number, not on a column probe, so it is offered
            // whenever the version is at least 80190, whether or not the header has the column.
            // The comparison is inclusive: 80190 itself qualifies.
            if (NavVersion >= 80190)
                results.Add(new FieldMetadata("CreditMemos", "Fiscal Invoice Number PAC", "Fiscal invoice number PAC", FieldType.String));

            // All database work above runs synchronously, because every helper returns its value
            // directly. The finished list is then wrapped in a completed task, so awaiting this
            // method does not free the calling thread during the probes.
            return Task.FromResult(results);
        }
    }
}
