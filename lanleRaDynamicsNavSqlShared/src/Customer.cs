/*
 * Describes the customer entity to a connector that reads Dynamics NAV data straight from SQL
 * tables, whose names carry a company prefix. GetEntityMetadata names the entity and its route.
 * GetTables lists the base Customer table and the lookup tables left-joined to it, each under an
 * alias. GetFields builds the field catalogue against those aliases: a fixed set of columns, SQL
 * subquery fields tied to the Customer alias, and columns added only when the live table's column
 * set contains them. The aliases in GetTables and the first argument of each field must stay in
 * step.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Linq;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The route key given here is the same text that GetEntityMetadata returns as requestUrl, so a
/// change to one needs the same change to the other.
/// </summary>
[Entity("customer")]
public class Customer : BaseEntity
{
    /// <summary>
    /// Reads nothing from the request and does no I/O, so the metadata is the same for every
    /// company and connection; Task.FromResult returns an already completed task.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // canGetEntitiesList allows customers to be listed as a collection, and pluralName is the
        // display name for such a list.
        return Task.FromResult(new EntityMetadata(requestUrl: "customer", pluralName: "Customers", canGetEntitiesList: true));
    }

    /// <summary>
    /// The first entry has no join and is the base table under the alias Customer. Each later entry
    /// names Customer as the alias it joins to. The Customer table appears twice, once as the base
    /// and once as BillToCustomer, and only the alias tells the two apart. The company, service and
    /// credentials parameters are not read; each table name instead carries a {Company} token in
    /// front of the table name.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Each join entry gives the joined table's key column first and then the base Customer
        // column it is matched to. For example, Salesperson_Purchaser.Code pairs with
        // Customer."Salesperson Code", and the second Customer copy pairs its "No_" with the base
        // row's "Bill-to Customer No_". All of these are requested as left joins.
        return
        [
            new TableMetadata("{Company}$Customer") { Alias = "Customer" },
            new TableMetadata("{Company}$Salesperson_Purchaser", "Customer", JoinMethod.LeftJoin, "Code", "Salesperson Code") { Alias = "Salesperson" },
            new TableMetadata("{Company}$Customer", "Customer", JoinMethod.LeftJoin, "No_", "Bill-to Customer No_") { Alias = "BillToCustomer" },
            new TableMetadata("{Company}$Currency", "Customer", JoinMethod.LeftJoin, "Code", "Currency Code") { Alias = "Currency" },
            new TableMetadata("{Company}$Payment Terms", "Customer", JoinMethod.LeftJoin, "Code", "Payment Terms Code") { Alias = "PaymentTerms" },
            new TableMetadata("{Company}$Finance Charge Terms", "Customer", JoinMethod.LeftJoin, "Code", "Fin_ Charge Terms Code") { Alias = "FinanceChargeTerms" },
            new TableMetadata("{Company}$Reminder Terms", "Customer", JoinMethod.LeftJoin, "Code", "Reminder Terms Code") { Alias = "ReminderTerms" },
            new TableMetadata("{Company}$Payment Method", "Customer", JoinMethod.LeftJoin, "Code", "Payment Method Code") { Alias = "PaymentMethod" },
        ];
    }

    /// <summary>
    /// First builds a fixed list of fields that every supported table version is expected to have.
    /// It then reads the real column sets of four tables and appends optional columns only when
    /// they are present, so the same code serves schemas with and without those columns. Appended
    /// fields always come after the fixed ones, in the order of the checks below.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // The three values from the request are passed unchanged to every GetColumnSet call, so
        // all the column lookups use the same company and connection.
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Table names here are bare, without the {Company} token used in GetTables; the company
        // travels as a separate argument. This one set drives the optional fields for both the
        // Customer and the BillToCustomer aliases.
        var customerCols = GetColumnSet(company, "Customer", service, credentials);
        // Only four tables are probed. Fields from FinanceChargeTerms, ReminderTerms and
        // PaymentMethod are all in the fixed list, so those columns must exist wherever this
        // entity is used.
        var salesPersonCols = GetColumnSet(company, "Salesperson_Purchaser", service, credentials);
        var currencyCols = GetColumnSet(company, "Currency", service, credentials);
        var paymentTermsCols = GetColumnSet(company, "Payment Terms", service, credentials);

        // The SQL scripts near the end are correlated subqueries that refer to [Customer].[No_],
        // so they depend on the base alias being exactly Customer in GetTables. COALESCE and
        // COUNT(*) make a customer with no ledger or document rows yield 0, not NULL. Balance sums
        // detailed ledger amounts only where the inner-joined ledger entry has Open = 1. The six
        // unposted counts read the Sales Header table and differ only in the Document Type value
        // matched with their labels. The posted counts each read their own header table with no
        // type filter.
        var fieldList = new List<FieldMetadata>
        {
            // Customer fields
            new FieldMetadata("Customer", "No_", "Customer number", FieldType.Text, true),
            new FieldMetadata("Customer", "Name", "Name", FieldType.Text, primaryText: true),
            new FieldMetadata("Customer", "Name 2", "Name 2", FieldType.Text),
            new FieldMetadata("Customer", "Address", "Address line 1", FieldType.Text),
            new FieldMetadata("Customer", "Address 2", "Address line 2", FieldType.Text),
            new FieldMetadata("Customer", "City", "City", FieldType.Text),
            new FieldMetadata("Customer", "Contact", "Contact", FieldType.Text),
            new FieldMetadata("Customer", "Phone No_", "Phone number", FieldType.PhoneNumber),
            new FieldMetadata("Customer", "Our Account No_", "Our account number", FieldType.Text),
            new FieldMetadata("Customer", "Territory Code", "Territory code", FieldType.Text),
            new FieldMetadata("Customer", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text),
            new FieldMetadata("Customer", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text),
            new FieldMetadata("Customer", "Chain Name", "Chain name", FieldType.Text),
            new FieldMetadata("Customer", "Budgeted Amount", "Budgeted amount", FieldType.Currency),
            new FieldMetadata("Customer", "Credit Limit (LCY)", "Credit limit", FieldType.Currency)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("Customer", "Customer Posting Group", "Customer posting group", FieldType.Text),
            new FieldMetadata("Customer", "Currency Code", "Currency code", FieldType.Text),
            new FieldMetadata("Customer", "Customer Price Group", "Customer price group", FieldType.Text),
            new FieldMetadata("Customer", "Language Code", "Language code", FieldType.Text),
            new FieldMetadata("Customer", "Statistics Group", "Statistics group", FieldType.Text),
            new FieldMetadata("Customer", "Payment Terms Code", "Payment terms code", FieldType.Text),
            new FieldMetadata("Customer", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.Text),
            new FieldMetadata("Customer", "Salesperson Code", "Salesperson code", FieldType.Text),
            new FieldMetadata("Customer", "Shipment Method Code", "Shipment method code", FieldType.Text),
            new FieldMetadata("Customer", "Shipping Agent Code", "Shipping agent code", FieldType.Text),
            new FieldMetadata("Customer", "Place of Export", "Place of export", FieldType.Text),
            new FieldMetadata("Customer", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text),
            new FieldMetadata("Customer", "Customer Disc_ Group", "Customer discount group", FieldType.Text),
            new FieldMetadata("Customer", "Collection Method", "Collection method", FieldType.Text),
            new FieldMetadata("Customer", "Amount", "Amount", FieldType.Currency),
            new FieldMetadata("Customer", "Blocked", "Blocked", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Ship"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "All")
                }
            },
            new FieldMetadata("Customer", "Invoice Copies", "Invoice copies", FieldType.Integer)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("Customer", "Last Statement No_", "Last statement number", FieldType.Text),
            new FieldMetadata("Customer", "Print Statements", "Print statements", FieldType.Boolean),
            new FieldMetadata("Customer", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
            new FieldMetadata("Customer", "Priority", "Priority", FieldType.Integer)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("Customer", "Payment Method Code", "Payment method code", FieldType.Text),
            new FieldMetadata("Customer", "Last Date Modified", "Last modified date", FieldType.Date),
            new FieldMetadata("Customer", "Application Method", "Application method", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Manual"),
                    new FieldListItemMetadata(1, "Apply to oldest")
                }
            },
            new FieldMetadata("Customer", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
            new FieldMetadata("Customer", "Location Code", "Location code", FieldType.Text),
            new FieldMetadata("Customer", "Fax No_", "Fax number", FieldType.Text),
            new FieldMetadata("Customer", "VAT Registration No_", "Tax registration number", FieldType.Text),
            new FieldMetadata("Customer", "Combine Shipments", "Combine shipments", FieldType.Boolean),
            new FieldMetadata("Customer", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
            new FieldMetadata("Customer", "Post Code", "Postal code", FieldType.Text),
            new FieldMetadata("Customer", "County", "State", FieldType.Text),
            new FieldMetadata("Customer", "E-Mail", "Email", FieldType.Email),
            new FieldMetadata("Customer", "Home Page", "Home page", FieldType.Url),
            new FieldMetadata("Customer", "Reminder Terms Code", "Reminder terms code", FieldType.Text),
            new FieldMetadata("Customer", "Tax Area Code", "Tax area code", FieldType.Text),
            new FieldMetadata("Customer", "Tax Liable", "Tax liable", FieldType.Boolean),
            new FieldMetadata("Customer", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
            new FieldMetadata("Customer", "Reserve", "Reserve", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Never"),
                    new FieldListItemMetadata(1, "Optional"),
                    new FieldListItemMetadata(2, "Always")
                }
            },
            new FieldMetadata("Customer", "Block Payment Tolerance", "Block payment tolerance", FieldType.Boolean),
            new FieldMetadata("Customer", "IC Partner Code", "IC partner code", FieldType.Text),
            new FieldMetadata("Customer", "Primary Contact No_", "Primary contact number", FieldType.Text),
            new FieldMetadata("Customer", "Responsibility Center", "Responsibility center", FieldType.Text),
            new FieldMetadata("Customer", "Shipping Advice", "Shipping advice", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Partial"),
                    new FieldListItemMetadata(1, "Complete")
                }
            },
            new FieldMetadata("Customer", "Shipping Time", "Shipping time", FieldType.Text),
            new FieldMetadata("Customer", "Shipping Agent Service Code", "Shipping agent service code", FieldType.Text),
            new FieldMetadata("Customer", "Service Zone Code", "Service zone code", FieldType.Text),
            new FieldMetadata("Customer", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
            new FieldMetadata("Customer", "Base Calendar Code", "Base calendar code", FieldType.Text),
            new FieldMetadata("Customer", "Copy Sell-to Addr_ to Qte From", "Copy sell-to address to quote from", FieldType.Text),
            new FieldMetadata("Customer", "UPS Zone", "UPS zone", FieldType.Text),
            new FieldMetadata("Customer", "Tax Exemption No_", "Tax exemption number", FieldType.Text),
            // Salesperson fields
            new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text),
            new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email),
            new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.PhoneNumber),
            // BillToCustomer fields
            new FieldMetadata("BillToCustomer", "Name", "Bill to customer name", FieldType.Text),
            new FieldMetadata("BillToCustomer", "Address", "Bill to customer address", FieldType.Text),
            new FieldMetadata("BillToCustomer", "Address 2", "Bill to customer address 2", FieldType.Text),
            new FieldMetadata("BillToCustomer", "City", "Bill to customer city", FieldType.Text),
            new FieldMetadata("BillToCustomer", "County", "Bill to customer county", FieldType.Text),
            new FieldMetadata("BillToCustomer", "Post Code", "Bill to customer post code", FieldType.Text),
            new FieldMetadata("BillToCustomer", "Primary Contact No_", "Bill to customer primary contact number", FieldType.Text),
            new FieldMetadata("BillToCustomer", "Phone No_", "Bill to customer phone", FieldType.PhoneNumber),
            new FieldMetadata("BillToCustomer", "E-Mail", "Bill to customer email", FieldType.Email),
            // Currency fields
            new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text),
            // PaymentTerms fields
            new FieldMetadata("PaymentTerms", "Description", "Payment terms description", FieldType.Text),
            // FinanceChargeTerms fields
            new FieldMetadata("FinanceChargeTerms", "Description", "Finance charge terms description", FieldType.Text),
            new FieldMetadata("FinanceChargeTerms", "Interest Calculation", "Finance charge interest calculation", FieldType.Integer)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("FinanceChargeTerms", "Interest Calculation Method", "Finance charge interest calculation method", FieldType.Integer)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("FinanceChargeTerms", "Interest Rate", "Finance charge interest rate", FieldType.Decimal)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            new FieldMetadata("FinanceChargeTerms", "Interest Period (Days)", "Finance charge interest period days", FieldType.Integer)
                { SummaryMethod = nameof(SummaryMethod.Sum) },
            // ReminderTerms fields
            new FieldMetadata("ReminderTerms", "Description", "Reminder terms description", FieldType.Text),
            // PaymentMethod fields
            new FieldMetadata("PaymentMethod", "Description", "Payment method description", FieldType.Text),
            // Calculated fields
            new FieldMetadata("", "Balance LCY", FieldType.Currency, isCalculated: true)
            {
                Script = "(SELECT COALESCE(SUM(dcle.[Amount (LCY)]), 0) FROM [<<COMPANY_NAME>>$Detailed Cust_ Ledg_ Entry] dcle INNER JOIN [<<COMPANY_NAME>>$Cust_ Ledger Entry] cle ON cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] WHERE dcle.[Customer No_] = [Customer].[No_] AND cle.[Open] = 1)",
                ScriptLanguage = nameof(ScriptLanguage.SQL)
            },
            new FieldMetadata("", "Sales LCY", FieldType.Currency)
            {
                Script = "(SELECT COALESCE(SUM(cle.[Sales (LCY)]), 0) FROM [<<COMPANY_NAME>>$Cust_ Ledger Entry] cle WHERE cle.[Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL)
            },
            new FieldMetadata("", "Profit LCY", FieldType.Currency)
            {
                Script = "(SELECT COALESCE(SUM(cle.[Profit (LCY)]), 0) FROM [<<COMPANY_NAME>>$Cust_ Ledger Entry] cle WHERE cle.[Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL)
            },
            new FieldMetadata("", "Number of quotes", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 0)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of orders", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 1)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of invoices", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 2)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of credit memos", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 3)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of blanket orders", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 4)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of return orders", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Header] sh WHERE sh.[Sell-to Customer No_] = [Customer].[No_] AND sh.[Document Type] = 5)",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of posted invoices", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Invoice Header] sih WHERE sih.[Sell-to Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of posted credit memos", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Header] scmh WHERE scmh.[Sell-to Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of posted shipments", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Shipment Header] ssh WHERE ssh.[Sell-to Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
            new FieldMetadata("", "Number of posted return receipts", FieldType.Integer)
            {
                Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Return Receipt Header] rrh WHERE rrh.[Sell-to Customer No_] = [Customer].[No_])",
                ScriptLanguage = nameof(ScriptLanguage.SQL),
                SummaryMethod = nameof(SummaryMethod.Sum)
            },
        };

        // Conditional fields from Customer table
        if (customerCols.Contains("Country_Region Code"))
        {
            // This field joins the list only after all the fixed fields, so it sits near the end
            // of the returned order rather than beside the other address fields.
            fieldList.Add(new FieldMetadata("Customer", "Country_Region Code", "Country/region code", FieldType.Text));
        }

        // The column name is matched here as it is stored, and the display label gives the
        // readable form of the field.
        if (customerCols.Contains("Prepayment _"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Prepayment _", "Prepayment %", FieldType.Decimal)
                { SummaryMethod = nameof(SummaryMethod.Sum) });
        }

        if (customerCols.Contains("Partner Type"))
        {
            // The option list maps the stored integers 1 and 2 to labels. A stored value outside
            // this list has no label here.
            fieldList.Add(new FieldMetadata("Customer", "Partner Type", "Partner type", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(1, "Company"),
                    new FieldListItemMetadata(2, "Person")
                }
            });
        }

        if (customerCols.Contains("Cash Flow Payment Terms Code"))
        {
            // Cash flow payment terms are kept as a plain code. No join in GetTables resolves this
            // code to a description.
            fieldList.Add(new FieldMetadata("Customer", "Cash Flow Payment Terms Code", "Cash flow payment terms code", FieldType.Text));
        }

        // BillToCustomer conditional fields
        if (customerCols.Contains("Country_Region Code"))
        {
            // This checks customerCols, not a separate lookup, because BillToCustomer is the same
            // Customer table joined under a second alias. If the base table has the column, so
            // does the bill-to copy.
            fieldList.Add(new FieldMetadata("BillToCustomer", "Country_Region Code", "Bill to customer country/region code", FieldType.Text));
        }

        // Salesperson conditional fields
        if (salesPersonCols.Contains("Commission _"))
        {
            // This uses the column set of the salesperson table. Sum gives a total of the
            // percentages across the rows grouped in a summary, not an average.
            fieldList.Add(new FieldMetadata("Salesperson", "Commission _", "Salesperson commission %", FieldType.Decimal)
                { SummaryMethod = nameof(SummaryMethod.Sum) });
        }

        // Currency conditional fields
        if (currencyCols.Contains("Symbol"))
        {
            // The symbol comes from the joined Currency row. Customers with no currency code match
            // no Currency row through the left join.
            fieldList.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text));
        }

        // PaymentTerms conditional fields
        if (paymentTermsCols.Contains("Discount _"))
        {
            // The column is read from the joined PaymentTerms row, so it applies to the terms that
            // the customer's Payment Terms Code points to.
            fieldList.Add(new FieldMetadata("PaymentTerms", "Discount _", "Payment terms discount %", FieldType.Decimal)
                { SummaryMethod = nameof(SummaryMethod.Sum) });
        }

        // Additional Customer conditional fields
        if (customerCols.Contains("Document Sending Profile"))
        {
            // Stored as free text; no lookup table resolves this profile.
            fieldList.Add(new FieldMetadata("Customer", "Document Sending Profile", "Document sending profile", FieldType.Text));
        }

        if (customerCols.Contains("GLN"))
        {
            // Display label and column name are the same here.
            fieldList.Add(new FieldMetadata("Customer", "GLN", "GLN", FieldType.Text));
        }

        if (customerCols.Contains("Preferred Bank Account Code"))
        {
            // Added as a plain code with no join to a bank account table in GetTables.
            fieldList.Add(new FieldMetadata("Customer", "Preferred Bank Account Code", "Preferred bank account code", FieldType.Text));
        }

        if (customerCols.Contains("Contact Type"))
        {
            // These option values start at 0, while Partner Type above starts at 1. Each list
            // carries its own stored numbers, so they must not be treated as shared.
            fieldList.Add(new FieldMetadata("Customer", "Contact Type", "Contact type", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Company"),
                    new FieldListItemMetadata(1, "Person")
                }
            });
        }

        if (customerCols.Contains("Validate EU Vat Reg_ No_"))
        {
            // Exposed as Text, so no option list or boolean mapping is applied to its stored
            // values.
            fieldList.Add(new FieldMetadata("Customer", "Validate EU Vat Reg_ No_", "Validate EU VAT registration number", FieldType.Text));
        }

        // Each Guid column below is checked on its own, so a schema may expose any subset of them;
        // one being present does not imply the others are.
        if (customerCols.Contains("Id"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Id", "ID", FieldType.Guid));
        }
        if (customerCols.Contains("Currency Id"))
        {
            // Exposed as a raw Guid. The readable currency data comes from the Currency Code join,
            // not from this column.
            fieldList.Add(new FieldMetadata("Customer", "Currency Id", "Currency ID", FieldType.Guid));
        }
        if (customerCols.Contains("Payment Terms Id"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Payment Terms Id", "Payment terms ID", FieldType.Guid));
        }
        if (customerCols.Contains("Shipment Method Id"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Shipment Method Id", "Shipment method ID", FieldType.Guid));
        }
        if (customerCols.Contains("Payment Method Id"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Payment Method Id", "Payment method ID", FieldType.Guid));
        }
        if (customerCols.Contains("Tax Area ID"))
        {
            // The capitalisation of "ID" in this column name differs from the "Id" columns around
            // it, and the name is passed as written here.
            fieldList.Add(new FieldMetadata("Customer", "Tax Area ID", "Tax area ID", FieldType.Guid));
        }
        if (customerCols.Contains("Contact ID"))
        {
            fieldList.Add(new FieldMetadata("Customer", "Contact ID", "Contact ID", FieldType.Guid));
        }
        if (customerCols.Contains("Contact Graph Id"))
        {
            // This is the last optional check, so when this column exists this field is the final
            // entry in the returned list.
            fieldList.Add(new FieldMetadata("Customer", "Contact Graph Id", "Contact graph ID", FieldType.Guid));
        }

        // Every column lookup has already run synchronously above, so the caller gets a completed
        // task holding the full list.
        return Task.FromResult(fieldList);
    }
}
