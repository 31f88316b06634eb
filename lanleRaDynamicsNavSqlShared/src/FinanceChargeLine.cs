/*
 * Describes the finance charge memo line entity, where each row is a memo line inner-joined to its
 * header and, through the header, left-joined to currency. GetFields combines the line's columns
 * with header and currency columns and decodes two integer option columns into labelled lists. It
 * then appends optional fields after checking the current column sets of all three tables. Fields
 * name their source tables by the aliases set in GetTables, and the header alias has to be added
 * before the currency join that names it as its parent.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Exposed under the same name that GetEntityMetadata reports.
/// </summary>
[Entity("finance-charge-line")]
public class FinanceChargeLine : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("finance-charge-line", $"Finance charge lines", true, false));
    }

    /// <summary>
    /// The company, service and credentials parameters are not used here; the table names carry the
    /// {Company} placeholder produced by the doubled braces.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var tables = new List<TableMetadata>();

        tables.Add(new TableMetadata($"{{Company}}$Finance Charge Memo Line")
        {
            Alias = "FinanceChargeMemoLine"
        });
        
        // Pairs the header's No_ with the line's Finance Charge Memo No_; because this is an inner
        // join, lines whose memo number matches no header are left out of the results.
        tables.Add(new TableMetadata($"{{Company}}$Finance Charge Memo Header", "FinanceChargeMemoLine", JoinMethod.InnerJoin, new[] { "No_", "Finance Charge Memo No_" })
        {
            Alias = @"FinanceChargeMemoHeader"
        });
        
        // Currency joins to the header alias, not the line, so it depends on the header join
        // above; the left join keeps lines whose header has no matching currency code.
        tables.Add(new TableMetadata($"{{Company}}$Currency", "FinanceChargeMemoHeader", JoinMethod.LeftJoin, new[] { "Code", "Currency Code" })
        {
            Alias = @"Currency"
        });

        return tables;
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;

        // All three column sets are read before the list is built so each optional field below can
        // be checked against the table it comes from.
        var lineColumns = GetColumnSet(company, "Finance Charge Memo Line", service, credentials);
        var headerColumns = GetColumnSet(company, "Finance Charge Memo Header", service, credentials);
        var currencyColumns = GetColumnSet(company, "Currency", service, credentials);

        // Type and Document Type store integers that ListItems maps to labels; a stored Document
        // Type of 2 shows as Invoice, and 0 maps to a single blank space. The header columns are
        // repeated through the join so each line carries its memo's customer, address and currency
        // data.
        var fields = new List<FieldMetadata>
        {
            new FieldMetadata("FinanceChargeMemoLine", "Finance Charge Memo No_", "Finance charge memo number", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoLine", "Line No_", "Line number", FieldType.Integer, false),
            new FieldMetadata("FinanceChargeMemoLine", "Attached to Line No_", "Attached to line number", FieldType.Integer, false),
            new FieldMetadata("FinanceChargeMemoLine", "Type", "Type", FieldType.List, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "),
                    new FieldListItemMetadata(1, @"G/L account"),
                    new FieldListItemMetadata(2, @"Customer ledger entry")
                }
            },
            new FieldMetadata("FinanceChargeMemoLine", "Entry No_", "Entry number", FieldType.Integer, false),
            new FieldMetadata("FinanceChargeMemoLine", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("FinanceChargeMemoLine", "Document Date", "Document date", FieldType.Date, false),
            new FieldMetadata("FinanceChargeMemoLine", "Due Date", "Due date", FieldType.Date, false),
            new FieldMetadata("FinanceChargeMemoLine", "Document Type", "Document type", FieldType.List, true)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, " "),
                    new FieldListItemMetadata(1, @"Payment"),
                    new FieldListItemMetadata(2, @"Invoice"),
                    new FieldListItemMetadata(3, @"Credit memo"),
                    new FieldListItemMetadata(4, @"Finance charge memo"),
                    new FieldListItemMetadata(5, @"Reminder"),
                    new FieldListItemMetadata(6, @"Refund")
                }
            },
            new FieldMetadata("FinanceChargeMemoLine", "Document No_", "Document number", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoLine", "Description", "Description", FieldType.String, true),
            new FieldMetadata("FinanceChargeMemoLine", "Original Amount", "Original amount", FieldType.Number, true),
            new FieldMetadata("FinanceChargeMemoLine", "Remaining Amount", "Remaining amount", FieldType.Number, true),
            new FieldMetadata("FinanceChargeMemoLine", "No_", "Number", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoLine", "Amount", "Amount", FieldType.Number, false),
            new FieldMetadata("FinanceChargeMemoLine", "Interest Rate", "Interest rate", FieldType.Double, false),
            new FieldMetadata("FinanceChargeMemoLine", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoLine", "VAT Calculation Type", "VAT calculation type", FieldType.Integer, false),
            new FieldMetadata("FinanceChargeMemoLine", "VAT Amount", "VAT amount", FieldType.Number, false),
            new FieldMetadata("FinanceChargeMemoLine", "Tax Group Code", "Tax group code", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoLine", "VAT Prod_ Posting Group", "VAT product posting group", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoLine", "VAT Identifier", "VAT identifier", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Customer No_", "Customer number", FieldType.String, false),
            new FieldMetadata("FinanceChargeMemoHeader", "Name", "Name", FieldType.String, false),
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
            new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false)
        };

        // Add optional fields if they exist
        if (lineColumns.Contains("VAT _"))
            fields.Add(new FieldMetadata("FinanceChargeMemoLine", "VAT _", "VAT percent", FieldType.Double, false));
        // Each check uses the column set of the field's own table: the line set for VAT _, Line
        // Type and System-Created Entry, the header set for Country_Region Code and the currency
        // set for Symbol.
        if (lineColumns.Contains("Line Type"))
            fields.Add(new FieldMetadata("FinanceChargeMemoLine", "Line Type", "Line type", FieldType.Integer, false));
        // System-Created Entry is exposed as a Boolean.
        if (lineColumns.Contains("System-Created Entry"))
            fields.Add(new FieldMetadata("FinanceChargeMemoLine", "System-Created Entry", "System-created entry", FieldType.Boolean, false));
        // Country_Region Code comes from the joined header, so it is checked against the header's
        // columns rather than the line's.
        if (headerColumns.Contains("Country_Region Code"))
            fields.Add(new FieldMetadata("FinanceChargeMemoHeader", "Country_Region Code", "Country/region code", FieldType.String, false));
        // Symbol is read through the left-joined Currency table, so it is empty on lines whose
        // header has no matching currency.
        if (currencyColumns.Contains("Symbol"))
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));

        // Nothing is awaited; the list is returned as a completed task.
        return Task.FromResult(fields);
    }
}
