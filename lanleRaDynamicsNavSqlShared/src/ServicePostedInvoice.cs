/*
 * Describes the posted service invoice entity of a Dynamics NAV SQL connector: which company
 * tables a query joins and which columns it can return. GetTables roots the query on the Service
 * Invoice Header under the alias "Header" and left-joins salesperson, currency and responsibility
 * center rows to it. It then appends dimension tables, or returns an empty list when the header
 * table check fails. GetFields builds the column list against those same aliases and adds SQL
 * subquery fields that total the matching Service Invoice Line rows per header. It also adds some
 * header and currency columns only when the live table's column set contains them, so the alias
 * strings in both methods must stay in step.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The key "service-posted-invoice" given here is the same key that GetEntityMetadata reports
    /// in its metadata.
    /// </summary>
    [Entity("service-posted-invoice", false, false)]
    public class ServicePostedInvoice : BaseEntity
    {
        /// <summary>
        /// Builds its metadata from constants without reading the request or the database, so
        /// Task.FromResult hands back an already completed task.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            EntityMetadata metadata = new EntityMetadata("service-posted-invoice", "Service posted invoices", true, false);

            return Task.FromResult<EntityMetadata>(metadata);
        }

        /// <summary>
        /// Returns the table graph for one company. The company, service and credentials values are
        /// used only for the header existence check and the dimension lookup. The table names carry
        /// the "{Company}" token rather than the company value, in the NAV "Company$Table" form.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // Every other table joins to the header, so when this check reports it missing there
            // is no root to build on.
            bool headerExists = CompanyTableExists(company, "Service Invoice Header", service, credentials);
            // An empty list rather than null is returned, so callers can iterate the result
            // without a null check and simply get no tables for that company.
            if (!headerExists)
            {
                return new List<TableMetadata>();
            }

            List<TableMetadata> tables = new List<TableMetadata>();
            // The header is added first and with no join, making it the base table. Its alias
            // "Header" is named as the parent by each join below, is passed to AddDimensionTables,
            // is the first argument of every header field in GetFields, and is referenced as
            // [Header] in the SQL scripts there; renaming it means changing all of these.
            tables.Add(new TableMetadata("{Company}$Service Invoice Header") { Alias = "Header" });

            // Each join pair lists the joined table's column first and the header column second,
            // for example Salesperson_Purchaser.Code = Header."Salesperson Code". A left outer
            // join keeps a header whose code has no matching row; its Salesperson fields come back
            // empty instead of the invoice being dropped from the result.
            tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftOuterJoin, new string[] { "Code", "Salesperson Code" }) { Alias = "Salesperson" });
            // Joins on Header."Currency Code"; the "Currency" alias here must match the alias used
            // by the Currency Description and Symbol fields in GetFields.
            tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftOuterJoin, new string[] { "Code", "Currency Code" }) { Alias = "Currency" });
            // The alias "ResponsibilityCenter" has no space, unlike the table name, and it is this
            // alias that the five responsibility center fields in GetFields refer to.
            tables.Add(new TableMetadata("{Company}$Responsibility Center", "Header", JoinMethod.LeftOuterJoin, new string[] { "Code", "Responsibility Center" }) { Alias = "ResponsibilityCenter" });

            // Dimension tables are appended last and hang off the "Header" alias. The table
            // argument is the plain header table name without the "{Company}$" prefix, the same
            // form the existence check above uses.
            AddDimensionTables(tables, "Header", company, service, credentials, "Service Invoice Header");

            return tables;
        }

        /// <summary>
        /// Builds the field list a caller can select. The last five initializer entries have no
        /// table alias and compute their value with a correlated SQL subquery over
        /// "&lt;&lt;COMPANY_NAME&gt;&gt;$Service Invoice Line". Each subquery matches lines whose
        /// Document No_ equals [Header].[No_], so it depends on the header alias set in GetTables.
        /// COUNT(*) yields 0 for an invoice with no lines, and COALESCE turns the NULL that SUM
        /// gives over no rows into 0. For example, an invoice with lines of amount 40 and 60 gets
        /// an Invoice Line Amount of 100.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            string company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;
            // The header column set drives every optional header field below and is also passed to
            // AddDimensionFields, so the table's columns are read once here and serve both
            // purposes.
            HashSet<string> columnSet = GetColumnSet(company, "Service Invoice Header", service, credentials);
            // The currency column set is used for a single purpose: deciding whether
            // Currency.Symbol is offered.
            HashSet<string> currencyColumnSet = GetColumnSet(company, "Currency", service, credentials);
            // Entries in this initializer are added without any column check, so each of these
            // columns is expected in every header table the connector reads. Names are the SQL
            // column forms, in which "." and "%" appear as "_"; for example, "No_" stands for No.
            // and "Commission _" for Commission %. ComboBox fields map stored option numbers to
            // labels, so a Priority of 2 shows "High". NoSummary is set on rates, percentages and
            // counters such as Currency Factor and No_ Printed, where a total across many invoices
            // is not a meaningful figure.
            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata("Header", "No_", "Invoice number", FieldType.Text, true),
                new FieldMetadata("Header", "Customer No_", "Customer number", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Name", "Bill to name", FieldType.Text, true),
                new FieldMetadata("Header", "Bill-to Address", "Bill to address line 1", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Address 2", "Bill to address line 2", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to City", "Bill to city", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Contact", "Bill to contact", FieldType.Text, false),
                new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Code", "Ship to code", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Name", "Ship to name", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Address", "Ship to address line 1", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to City", "Ship to city", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", FieldType.Text, false),
                new FieldMetadata("Header", "Order Date", "Order date", FieldType.Date, false),
                new FieldMetadata("Header", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("Header", "Posting Description", "Posting description", FieldType.Text, false),
                new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
                new FieldMetadata("Header", "Due Date", "Due date", FieldType.Date, false),
                new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
                new FieldMetadata("Header", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Header", "Customer Posting Group", "Customer posting group", FieldType.Text, false),
                new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Header", "Currency Factor", "Exchange rate", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) },
                new FieldMetadata("Header", "Customer Price Group", "Customer price group", FieldType.Text, false),
                new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", FieldType.Boolean, false),
                new FieldMetadata("Header", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text, false),
                new FieldMetadata("Header", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
                new FieldMetadata("Header", "Language Code", "Language code", FieldType.Text, false),
                new FieldMetadata("Header", "Salesperson Code", "Salesperson code", FieldType.Text, false),
                new FieldMetadata("Header", "Order No_", "Order number", FieldType.Text, false),
                new FieldMetadata("Header", "No_ Printed", "Number of times printed", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) },
                new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.ComboBox, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text, false),
                new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", FieldType.Text, false),
                new FieldMetadata("Header", "Shipping No_", "Shipping number", FieldType.Text, false),
                new FieldMetadata("Header", "Posting No_", "Posting number", FieldType.Text, false),
                new FieldMetadata("Header", "Last Shipping No_", "Last shipping number", FieldType.Text, false),
                new FieldMetadata("Header", "Last Posting No_", "Last posting number", FieldType.Text, false),
                new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", FieldType.Text, false),
                new FieldMetadata("Header", "Reason Code", "Reason code", FieldType.Text, false),
                new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Header", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean, false),
                new FieldMetadata("Header", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("Header", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.Text, false),
                new FieldMetadata("Header", "Name", "Name", FieldType.Text, false),
                new FieldMetadata("Header", "Name 2", "Name 2", FieldType.Text, false),
                new FieldMetadata("Header", "Address", "Address line 1", FieldType.Text, false),
                new FieldMetadata("Header", "Address 2", "Address line 2", FieldType.Text, false),
                new FieldMetadata("Header", "City", "City", FieldType.Text, false),
                new FieldMetadata("Header", "Contact Name", "Contact name", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Post Code", "Bill to postal code", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to County", "Bill to state", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text, false),
                new FieldMetadata("Header", "Post Code", "Postal code", FieldType.Text, false),
                new FieldMetadata("Header", "County", "State", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Post Code", "Ship to postal code", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to County", "Ship to state", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text, false),
                new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", FieldType.ComboBox, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "G/L account"),
                        new FieldListItemMetadata(1, "Bank account")
                    }
                },
                new FieldMetadata("Header", "Exit Point", "Exit point", FieldType.Text, false),
                new FieldMetadata("Header", "Correction", "Correction", FieldType.Boolean, false),
                new FieldMetadata("Header", "Document Date", "Document date", FieldType.Date, true),
                new FieldMetadata("Header", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("Header", "Transaction Specification", "Transaction specification", FieldType.Text, false),
                new FieldMetadata("Header", "Pre-Assigned No_", "Pre-assigned number", FieldType.Text, false),
                new FieldMetadata("Header", "User ID", "User ID", FieldType.Text, false),
                new FieldMetadata("Header", "Source Code", "Source code", FieldType.Text, false),
                new FieldMetadata("Header", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Header", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) },
                new FieldMetadata("Header", "Contact No_", "Contact number", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, false),
                new FieldMetadata("Header", "Responsibility Center", "Responsibility center", FieldType.Text, false),
                new FieldMetadata("Header", "Description", "Description", FieldType.Text, false),
                new FieldMetadata("Header", "Service Order Type", "Service order type", FieldType.Text, false),
                new FieldMetadata("Header", "Link Service to Service Item", "Link service to service item", FieldType.Boolean, false),
                new FieldMetadata("Header", "Priority", "Priority", FieldType.ComboBox, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Low"),
                        new FieldListItemMetadata(1, "Medium"),
                        new FieldListItemMetadata(2, "High")
                    }
                },
                new FieldMetadata("Header", "Phone No_", "Phone number", FieldType.PhoneNumber, false),
                new FieldMetadata("Header", "E-Mail", "Email", FieldType.Email, false),
                new FieldMetadata("Header", "Phone No_ 2", "Phone number 2", FieldType.PhoneNumber, false),
                new FieldMetadata("Header", "Fax No_", "Fax number", FieldType.Text, false),
                new FieldMetadata("Header", "Order Time", "Order time", FieldType.Time, false),
                new FieldMetadata("Header", "Default Response Time (Hours)", "Default response time (hours)", FieldType.Decimal, false),
                new FieldMetadata("Header", "Actual Response Time (Hours)", "Actual response time (hours)", FieldType.Decimal, false),
                new FieldMetadata("Header", "Service Time (Hours)", "Service time (hours)", FieldType.Decimal, false),
                new FieldMetadata("Header", "Response Date", "Response date", FieldType.Date, false),
                new FieldMetadata("Header", "Response Time", "Response time", FieldType.Time, false),
                new FieldMetadata("Header", "Starting Date", "Starting date", FieldType.Date, false),
                new FieldMetadata("Header", "Starting Time", "Starting time", FieldType.Time, false),
                new FieldMetadata("Header", "Finishing Date", "Finishing date", FieldType.Date, false),
                new FieldMetadata("Header", "Finishing Time", "Finishing time", FieldType.Time, false),
                new FieldMetadata("Header", "Notify Customer", "Notify customer", FieldType.ComboBox, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "No"),
                        new FieldListItemMetadata(1, "By phone 1"),
                        new FieldListItemMetadata(2, "By phone 2"),
                        new FieldListItemMetadata(3, "By fax"),
                        new FieldListItemMetadata(4, "By email")
                    }
                },
                new FieldMetadata("Header", "Max_ Labor Unit Price", "Maximum labor unit price", FieldType.Currency, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) },
                new FieldMetadata("Header", "Warning Status", "Warning status", FieldType.ComboBox, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1, "First Warning"),
                        new FieldListItemMetadata(2, "Second Warning"),
                        new FieldListItemMetadata(3, "Third Warning")
                    }
                },
                new FieldMetadata("Header", "Contract No_", "Contract number", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Fax No_", "Ship to fax number", FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to E-Mail", "Ship to email", FieldType.Email, false),
                new FieldMetadata("Header", "Ship-to Phone", "Ship to phone", FieldType.PhoneNumber, false),
                new FieldMetadata("Header", "Ship-to Phone 2", "Ship to phone 2", FieldType.PhoneNumber, false),
                new FieldMetadata("Header", "Service Zone Code", "Service zone code", FieldType.Text, false),
                new FieldMetadata("Header", "Expected Finishing Date", "Expected finishing date", FieldType.Date, false),
                new FieldMetadata("Header", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
                new FieldMetadata("Header", "STE Transaction ID", "STE transaction ID", FieldType.Text, false),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, false),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.PhoneNumber, false),
                new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) },

                new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.PhoneNumber, false),
                new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Email, false),

                new FieldMetadata("", "Invoice Line Count", FieldType.Number, false)
                {
                    Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Service Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.SQL),
                    SummaryMethod = nameof(SummaryMethod.NoSummary)
                },
                new FieldMetadata("", "Invoice Line Quantity", FieldType.Decimal, false)
                {
                    Script = "(SELECT COALESCE(SUM(sl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Service Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.SQL)
                },
                new FieldMetadata("", "Invoice Line Amount", FieldType.Currency, true)
                {
                    Script = "(SELECT COALESCE(SUM(sl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Service Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.SQL)
                },
                new FieldMetadata("", "Invoice Line Amount Including VAT", FieldType.Currency, true)
                {
                    Script = "(SELECT COALESCE(SUM(sl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Service Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.SQL)
                },
                new FieldMetadata("", "Invoice Line Discount Amount", FieldType.Currency, false)
                {
                    Script = "(SELECT COALESCE(SUM(sl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Service Invoice Line] sl WHERE sl.[Document No_] = [Header].[No_])",
                    ScriptLanguage = nameof(ScriptLanguage.SQL)
                }
            };

            // From here on, each header column is added only if the column set read above contains
            // it. This way the list never names a column the connected table lacks, while
            // databases without these columns still get every fixed field. When present, Amount
            // and Amount Including VAT come after the computed line totals in the returned order.
            if (columnSet.Contains("Amount"))
            {
                fields.Add(new FieldMetadata("Header", "Amount", "Amount", FieldType.Currency, true));
            }

            // As with the other VAT columns, the label says "tax" while the column name keeps
            // "VAT", so searches for the SQL name and the display label need different terms.
            if (columnSet.Contains("Amount Including VAT"))
            {
                fields.Add(new FieldMetadata("Header", "Amount Including VAT", "Amount including tax", FieldType.Currency, true));
            }

            if (columnSet.Contains("Payment Reference"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Reference", "Payment reference", FieldType.Text, false));
            }

            if (columnSet.Contains("Direct Debit Mandate ID"))
            {
                fields.Add(new FieldMetadata("Header", "Direct Debit Mandate ID", "Direct debit mandate ID", FieldType.Text, false));
            }

            if (columnSet.Contains("Allocated Hours"))
            {
                fields.Add(new FieldMetadata("Header", "Allocated Hours", "Allocated hours", FieldType.Decimal, false));
            }

            // This is a count stored on the header, so it is typed Number and excluded from
            // totals, like No_ Printed in the fixed list.
            if (columnSet.Contains("No_ of Unallocated Items"))
            {
                fields.Add(new FieldMetadata("Header", "No_ of Unallocated Items", "Number of unallocated items", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) });
            }

            if (columnSet.Contains("Contract Serv_ Hours Exist"))
            {
                fields.Add(new FieldMetadata("Header", "Contract Serv_ Hours Exist", "Contract service hours exist", FieldType.Boolean, false));
            }

            if (columnSet.Contains("Reallocation Needed"))
            {
                fields.Add(new FieldMetadata("Header", "Reallocation Needed", "Reallocation needed", FieldType.Boolean, false));
            }

            if (columnSet.Contains("No_ of Allocations"))
            {
                fields.Add(new FieldMetadata("Header", "No_ of Allocations", "Number of allocations", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) });
            }

            // "Payment Discount _" is the SQL form of Payment Discount %; it is typed Percentage
            // and not summed, matching VAT Base Discount _ above.
            if (columnSet.Contains("Payment Discount _"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) });
            }

            if (columnSet.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Country_Region Code", "Country/region code", FieldType.Text, false));
            }

            if (columnSet.Contains("Payment Method Code"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.Text, false));
            }

            // Dimension Set ID is an identifier, so a sum of it has no meaning, which is why it
            // carries NoSummary. It is checked here independently of AddDimensionFields, even
            // though that call receives the same column set.
            if (columnSet.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.Number, false) { SummaryMethod = nameof(SummaryMethod.NoSummary) });
            }

            // Symbol is the one optional column on the joined Currency table, which is why a
            // second column set is read. Because it uses the "Currency" alias, its value is empty
            // for headers whose currency code finds no row through the left join.
            if (currencyColumnSet.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, false));
            }

            // Dimension fields are appended after all other fields, using the same company,
            // service, credentials and header column set as above. Keep this call last if the
            // dimension fields should stay at the end of the returned list.
            AddDimensionFields(fields, company, service, credentials, columnSet);

            // The list is fully built before this line runs, so the returned task is already
            // completed and the caller has no further work to await.
            return Task.FromResult<List<FieldMetadata>>(fields);
        }
    }
}
