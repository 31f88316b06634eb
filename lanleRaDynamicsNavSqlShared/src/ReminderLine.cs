/*
 * Describes reminder lines to the connector in the same shape as the header entity: fixed
 * metadata, a table graph, and a field list built partly from the live schema. GetTables roots the
 * query at the line table, aliased Lines, and inner joins the header as Header. It then joins
 * currency, reminder terms and dimensions from Header rather than from Lines. GetFields reads
 * three column sets, one each for the line, header and currency tables, and checks each optional
 * field against the set for the table its alias reads from. Aliases used in GetFields must match
 * those declared in GetTables.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("reminder-line")]
public class ReminderLine : BaseEntity
{
    /// <summary>
    /// Fixed metadata that does not depend on the request, marked incremental like the header
    /// entity.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("reminder-line", "Reminder lines", incremental: true));
    }

    public override List<TableMetadata> GetTables(string company, Dictionary<string, string>? service, Dictionary<string, string>? credentials)
    {
        List<TableMetadata> tables = [];

        tables.Add(new TableMetadata("{Company}$Reminder Line") { Alias = "Lines" });
        // This is an inner join, so a line whose Reminder No_ has no header row is dropped from
        // results. The left joins below behave differently and keep lines that have no currency or
        // terms match.
        tables.Add(new TableMetadata("{Company}$Reminder Header", "Lines", JoinMethod.Inner, new[] { "No_", "Reminder No_" }) { Alias = "Header" });
        // Currency and terms attach to Header because their codes are read from the header's
        // Currency Code and Reminder Terms Code columns. Changing the parent to Lines would look
        // those columns up on the line table instead.
        tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.Left, new[] { "Code", "Currency Code" }) { Alias = "Currency" });
        tables.Add(new TableMetadata("{Company}$Reminder Terms", "Header", JoinMethod.Left, new[] { "Code", "Reminder Terms Code" }) { Alias = "ReminderTerms" });
        // Dimension tables also hang off Header and use the Reminder Header table. That is why
        // GetFields passes headerCols, not the line's columns, to AddDimensionFields.
        AddDimensionTables(tables, "Header", company, service, credentials, "Reminder Header");

        return tables;
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        string company = request.Company!;
        var service = request.Service;
        var credentials = request.Credentials;
        // Version and column sets are fetched from the database on each call. Here existingCols is
        // the line table's set, while headerCols and currencyCols serve the joined aliases.
        int navVersion = DatabaseHelper.GetNavVersion(service, credentials);
        var existingCols = GetColumnSet(company, "Reminder Line", service, credentials);
        var headerCols = GetColumnSet(company, "Reminder Header", service, credentials);
        var currencyCols = GetColumnSet(company, "Currency", service, credentials);
        // Option fields map stored integers to labels, so a Type of 2 displays as Customer ledger
        // entry, and each list must follow the values stored in the database. Line No_, Entry No_,
        // No_ of Reminders and the interest rate carry SummaryMethod None, while the amount fields
        // leave it unset.
        List<FieldMetadata> fields =
        [
            new("Lines", "Reminder No_", "Reminder number", FieldType.String, true),
            new("Lines", "Line No_", "Line number", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() },
            new("Lines", "Attached to Line No_", "Attached to line number", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() },
            new("Lines", "Type", "Type", FieldType.Option, true) { ListItems = [
                new(0, " "),
                new(1, "G/L account"),
                new(2, "Customer ledger entry"),
                new(3, "Line fee")
            ] },
            new("Lines", "Entry No_", "Entry number", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() },
            new("Lines", "No_ of Reminders", "Number of reminders", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() },
            new("Lines", "Posting Date", "Posting date", FieldType.DateTime),
            new("Lines", "Document Date", "Document date", FieldType.DateTime),
            new("Lines", "Due Date", "Due date", FieldType.DateTime, true),
            new("Lines", "Document Type", "Document type", FieldType.Option) { ListItems = [
                new(0, " "),
                new(1, "Payment"),
                new(2, "Invoice"),
                new(3, "Credit memo"),
                new(4, "Finance charge memo"),
                new(5, "Reminder"),
                new(6, "Refund")
            ] },
            new("Lines", "Document No_", "Document number", FieldType.String, true),
            new("Lines", "Description", "Description", FieldType.String, true),
            new("Lines", "Original Amount", "Original amount", FieldType.Currency, true),
            new("Lines", "Remaining Amount", "Remaining amount", FieldType.Currency, true),
            new("Lines", "No_", "Number", FieldType.String),
            new("Lines", "Amount", "Amount", FieldType.Currency),
            new("Lines", "Interest Rate", "Interest rate", FieldType.Decimal) { SummaryMethod = SummaryMethod.None.ToString() },
            new("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String),
            new("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Option) { ListItems = [
                new(0, "Normal"),
                new(1, "Reverse charge"),
                new(2, "Full"),
                new(3, "Sales tax")
            ] },
            new("Lines", "VAT Amount", "Tax amount", FieldType.Currency),
            new("Lines", "Tax Group Code", "Tax group code", FieldType.String),
            new("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String),
            new("Lines", "VAT Identifier", "Tax identifier", FieldType.String),
            new("Lines", "Line Type", "Line type", FieldType.Option) { ListItems = [
                new(0, "Reminder line"),
                new(1, "Not due"),
                new(2, "Beginning text"),
                new(3, "Ending text"),
                new(4, "Rounding"),
                new(5, "On hold"),
                new(6, "Additional fee"),
                new(7, "Line fee")
            ] },
            // Header joined fields
            new("Header", "Customer No_", "Header customer number", FieldType.String),
            new("Header", "Name", "Header name", FieldType.String),
            new("Header", "Address", "Header address", FieldType.String),
            new("Header", "Address 2", "Header address 2", FieldType.String),
            new("Header", "City", "Header city", FieldType.String),
            new("Header", "County", "Header state", FieldType.String),
            new("Header", "Post Code", "Header post code", FieldType.String),
            new("Header", "Language Code", "Header language code", FieldType.String),
            new("Header", "Currency Code", "Header currency code", FieldType.String),
            new("Header", "Contact", "Header contact", FieldType.String),
            new("Header", "Your Reference", "Header your reference", FieldType.String),
            new("Currency", "Description", "Currency description", FieldType.String),
            new("ReminderTerms", "Description", "Reminder terms description", FieldType.String),
        ];

        // Each optional field is tested against the set for its own alias: Lines fields against
        // existingCols, Header fields against headerCols, and Currency against currencyCols.
        if (existingCols.Contains("VAT Clause Code"))
            fields.Add(new("Lines", "VAT Clause Code", "Tax clause code", FieldType.String));
        if (existingCols.Contains("System-Created Entry"))
            fields.Add(new("Lines", "System-Created Entry", "System created entry", FieldType.Boolean));

        if (headerCols.Contains("Assigned User ID"))
            fields.Add(new("Header", "Assigned User ID", "Header assigned user ID", FieldType.String));

        // The column name VAT _ is used exactly as the schema spells it, and the check and the
        // field must use the same spelling.
        if (existingCols.Contains("VAT _"))
            fields.Add(new("Lines", "VAT _", "Tax percentage", FieldType.Decimal) { SummaryMethod = SummaryMethod.None.ToString() });

        if (headerCols.Contains("Country_Region Code"))
            fields.Add(new("Header", "Country_Region Code", "Header country/region code", FieldType.String));
        if (headerCols.Contains("Dimension Set ID"))
            fields.Add(new("Header", "Dimension Set ID", "Header dimension set ID", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() });
        if (currencyCols.Contains("Symbol"))
            fields.Add(new("Currency", "Symbol", "Currency symbol", FieldType.String));
        AddDimensionFields(fields, company, service, credentials, headerCols);

        // The two applies-to fields are added together only at version 80190 or above, the same
        // threshold the header entity uses for its per-line fee flag.
        if (navVersion >= 80190)
        {
            // This item list uses the same seven values and labels as Document Type, so a value
            // such as 2 reads as Invoice in either field.
            fields.Add(new("Lines", "Applies-to Document Type", "Applies to document type", FieldType.Option) { ListItems = [
                new(0, " "),
                new(1, "Payment"),
                new(2, "Invoice"),
                new(3, "Credit memo"),
                new(4, "Finance charge memo"),
                new(5, "Reminder"),
                new(6, "Refund"),
            ] });
            fields.Add(new("Lines", "Applies-to Document No_", "Applies to document number", FieldType.String));
        }

        return Task.FromResult(fields);
    }
}
