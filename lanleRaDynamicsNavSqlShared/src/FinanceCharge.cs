/*
 * Describes the finance charge memo header entity: its name, the tables it reads and the fields it
 * exposes. GetTables starts from the header table, left-joins currency on the header's currency
 * code and then has the base class append dimension tables tied to the header alias. GetFields
 * reads the current column sets of the header and currency tables. It then builds a fixed field
 * list, including two SQL-scripted totals summed from the memo's lines, and appends optional
 * fields only when their columns exist. Each field names its source table by an alias set in
 * GetTables, so the two methods must stay in step.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The route key matches the entity name passed to EntityMetadata below.
/// </summary>
[Entity("finance-charge")]
public class FinanceCharge : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("finance-charge", $"Finance charges", true, false));
    }

    /// <summary>
    /// The doubled braces in the interpolated string produce a literal {Company} placeholder in the
    /// table name rather than inserting the company parameter, which is passed on only to the
    /// dimension lookup.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var tables = new List<TableMetadata>();

        tables.Add(new TableMetadata($"{{Company}}$Finance Charge Memo Header")
        {
            Alias = "FinanceChargeMemoHeader"
        });
        
        // Pairs Currency's Code with the header's Currency Code; as a left join it keeps headers
        // whose currency code is empty or unmatched, and their Currency fields then come back
        // empty.
        tables.Add(new TableMetadata($"{{Company}}$Currency", "FinanceChargeMemoHeader", JoinMethod.LeftJoin, new[] { "Code", "Currency Code" })
        {
            Alias = @"Currency"
        });

        // The dimension tables are attached to the FinanceChargeMemoHeader alias, so the header
        // table must already be in the list when this runs.
        AddDimensionTables(tables, "FinanceChargeMemoHeader", company, service, credentials, "Finance Charge Memo Header");

        return tables;
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;

        // Column sets are read before the fields are built so that the optional fields below can
        // be checked against the actual schema of this company.
        var headerColumns = GetColumnSet(company, "Finance Charge Memo Header", service, credentials);
        var currencyColumns = GetColumnSet(company, "Currency", service, credentials);

        // Doubles every closing bracket so the company name stays inside a bracketed SQL Server
        // identifier; for example A]B becomes A]]B, giving [A]]B$Finance Charge Memo Line]. Unlike
        // the table list, the scripts embed the company name directly instead of the {Company}
        // placeholder.
        var quotedCompany = company?.Replace("]", "]]");

        // Amount and Original Amount have no source table: each is a correlated subquery summing
        // the memo's lines, matched by Finance Charge Memo No_ against the outer
        // FinanceChargeMemoHeader.[No_], so that alias must stay as set in GetTables. A memo with
        // no lines makes SUM return NULL, which ISNULL turns into 0. Enum.GetName yields the
        // string SQL as the script language.
        var fields = new List<FieldMetadata>
        {
            new FieldMetadata("FinanceChargeMemoHeader", "No_", "Number", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoHeader", "Customer No_", "Customer number", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoHeader", "Name", "Name", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoHeader", "Name 2", "Name 2", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Address", "Address", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Address 2", "Address 2", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Post Code", "Post code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "City", "City", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "County", "County", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Language Code", "Language code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Currency Code", "Currency code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Contact", "Contact", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Your Reference", "Your reference", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Shortcut Dimension 1 Code", "Shortcut dimension 1 code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Shortcut Dimension 2 Code", "Shortcut dimension 2 code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Customer Posting Group", "Customer posting group", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "VAT Registration No_", "VAT registration number", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Reason Code", "Reason code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Document Date", "Document date", FieldType.Date, true),
            new FieldMetadata("FinanceChargeMemoHeader", "Due Date", "Due date", FieldType.Date, true),
            new FieldMetadata("FinanceChargeMemoHeader", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Post Interest", "Post interest", FieldType.Boolean, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Post Additional Fee", "Post additional fee", FieldType.Boolean, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Posting Description", "Posting description", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Issuing No_", "Issuing number", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Tax Area Code", "Tax area code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Tax Liable", "Tax liable", FieldType.Boolean, false),
            new FieldMetadata("FinanceChargeMemoHeader", "VAT Bus_ Posting Group", "VAT business posting group", FieldType.String, false),
            new FieldMetadata("", "Amount", FieldType.Number, true)
            {
                Script = $"ISNULL((SELECT SUM([Amount]) FROM [{quotedCompany}$Finance Charge Memo Line] WHERE [Finance Charge Memo No_] = FinanceChargeMemoHeader.[No_]), 0)",
                ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
            },
            new FieldMetadata("", "Original Amount", "Original amount", FieldType.Number, false)
            {
                Script = $"ISNULL((SELECT SUM([Original Amount]) FROM [{quotedCompany}$Finance Charge Memo Line] WHERE [Finance Charge Memo No_] = FinanceChargeMemoHeader.[No_]), 0)",
                ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
            },
            new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false)
        };

        // Each optional field is appended after the fixed list and only when its column is
        // present, so a schema lacking the column gets no field that points at it.
        if (headerColumns.Contains("Assigned User ID"))
        {
            fields.Add(new FieldMetadata("FinanceChargeMemoHeader", "Assigned User ID", "Assigned user ID", FieldType.String, false));
        }
        if (headerColumns.Contains("Country_Region Code"))
        {
            fields.Add(new FieldMetadata("FinanceChargeMemoHeader", "Country_Region Code", "Country/region code", FieldType.String, false));
        }
        if (headerColumns.Contains("Dimension Set ID"))
        {
            // Dimension Set ID is exposed as an Integer, unlike the string code fields around it.
            fields.Add(new FieldMetadata("FinanceChargeMemoHeader", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false));
        }
        // Symbol is checked against the Currency column set, not the header's, because it is read
        // from the joined Currency table.
        if (currencyColumns.Contains("Symbol"))
        {
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));
        }
        // Receives the header's column set along with the list it appends to, so any dimension
        // fields follow all the fields added above.
        AddDimensionFields(fields, company, service, credentials, headerColumns);

        // Nothing is awaited; the finished list is wrapped in a completed task.
        return Task.FromResult(fields);
    }
}
