/*
 * Describes reminder headers to the connector in three parts: the entity name and incremental
 * flag, the tables to read with their joins and aliases, and the fields a caller may select.
 * GetTables declares the aliases Reminders, Currency and ReminderTerms, and GetFields refers back
 * to those same aliases, so the two methods must change together. GetFields also asks the live
 * database for its version and for the column sets of the header and currency tables. It adds
 * optional fields only where those columns exist, so the field list can differ from one database
 * to another.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("reminder")]
public class Reminder : BaseEntity
{
    /// <summary>
    /// Returns a completed task with fixed metadata and never reads the request, so the result is
    /// the same for every company and database.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("reminder", "Reminders", incremental: true));
    }

    /// <summary>
    /// The first entry has no parent and is the root, aliased Reminders. Each later entry names its
    /// parent alias, a join kind and a pair of columns to match.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string>? service, Dictionary<string, string>? credentials)
    {
        List<TableMetadata> tables = [];

        tables.Add(new TableMetadata("{Company}$Reminder Header") { Alias = "Reminders" });
        // These left joins keep reminders whose currency or terms code has no matching row. For
        // those rows the joined Description and Symbol fields come back null.
        tables.Add(new TableMetadata("{Company}$Currency", "Reminders", JoinMethod.Left, new[] { "Code", "Currency Code" }) { Alias = "Currency" });
        tables.Add(new TableMetadata("{Company}$Reminder Terms", "Reminders", JoinMethod.Left, new[] { "Code", "Reminder Terms Code" }) { Alias = "ReminderTerms" });
        // Dimension tables hang off the Reminders alias and use the Reminder Header table.
        // GetFields passes the header's column set to AddDimensionFields, so both calls describe
        // the same table.
        AddDimensionTables(tables, "Reminders", company, service, credentials, "Reminder Header");

        return tables;
    }

    /// <summary>
    /// Company is taken as non-null. The version and both column sets come from database calls made
    /// on every invocation, before the list is built.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        string company = request.Company!;
        var service = request.Service;
        var credentials = request.Credentials;
        int navVersion = DatabaseHelper.GetNavVersion(service, credentials);
        var existingCols = GetColumnSet(company, "Reminder Header", service, credentials);
        var currencyCols = GetColumnSet(company, "Currency", service, credentials);
        // The three fields with an empty table name are computed by T-SQL subqueries over the
        // company's Reminder Line table. Each subquery is correlated through [Reminders].[No_], so
        // it depends on the root alias staying Reminders. COALESCE turns a reminder with no lines
        // into 0 rather than null, and COUNT(*) also gives 0 there. For example, a reminder with
        // two lines of Amount 10 and 5 shows Line Count 2 and Line Amount 15.
        List<FieldMetadata> fields =
        [
            new("Reminders", "No_", "Reminder number", FieldType.String, true),
            new("Reminders", "Customer No_", "Customer number", FieldType.String, true),
            new("Reminders", "Name", "Name", FieldType.String, true),
            new("Reminders", "Name 2", "Name 2", FieldType.String),
            new("Reminders", "Address", "Address line 1", FieldType.String),
            new("Reminders", "Address 2", "Address line 2", FieldType.String),
            new("Reminders", "Post Code", "Postal code", FieldType.String),
            new("Reminders", "City", "City", FieldType.String),
            new("Reminders", "County", "State", FieldType.String),
            new("Reminders", "Language Code", "Language code", FieldType.String),
            new("Reminders", "Currency Code", "Currency code", FieldType.String),
            new("Reminders", "Contact", "Contact", FieldType.String),
            new("Reminders", "Your Reference", "Your reference", FieldType.String),
            new("Reminders", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String),
            new("Reminders", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String),
            new("Reminders", "Customer Posting Group", "Customer posting group", FieldType.String),
            new("Reminders", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String),
            new("Reminders", "VAT Registration No_", "Tax registration number", FieldType.String),
            new("Reminders", "Reason Code", "Reason code", FieldType.String),
            new("Reminders", "Posting Date", "Posting date", FieldType.DateTime),
            new("Reminders", "Document Date", "Document date", FieldType.DateTime, true),
            new("Reminders", "Due Date", "Due date", FieldType.DateTime),
            new("Reminders", "Reminder Terms Code", "Reminder terms code", FieldType.String),
            new("Reminders", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.String),
            new("Reminders", "Post Interest", "Post interest", FieldType.Boolean),
            new("Reminders", "Post Additional Fee", "Post additional fee", FieldType.Boolean),
            new("Reminders", "Reminder Level", "Reminder level", FieldType.String),
            new("Reminders", "Posting Description", "Posting description", FieldType.String),
            new("Reminders", "Issuing No_", "Issuing number", FieldType.String),
            new("Reminders", "Tax Area Code", "Tax area code", FieldType.String),
            new("Reminders", "Tax Liable", "Tax liable", FieldType.Boolean),
            new("Reminders", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String),
            new("Reminders", "Use Header Level", "Use header level", FieldType.Boolean),
            // Currency joined
            new("Currency", "Description", "Currency description", FieldType.String),
            // ReminderTerms joined
            new("ReminderTerms", "Description", "Reminder terms description", FieldType.String),
            new("", "Line Count", FieldType.Number) { Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Reminder Line] rl WHERE rl.[Reminder No_] = [Reminders].[No_])", ScriptLanguage = ScriptLanguage.TSQL.ToString(), SummaryMethod = SummaryMethod.None.ToString() },
            new("", "Line Amount", FieldType.Currency) { Script = "(SELECT COALESCE(SUM(rl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Reminder Line] rl WHERE rl.[Reminder No_] = [Reminders].[No_])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
            new("", "Original amount", FieldType.Currency, true) { Script = "(SELECT COALESCE(SUM(rl.[Original Amount]), 0) FROM [<<COMPANY_NAME>>$Reminder Line] rl WHERE rl.[Reminder No_] = [Reminders].[No_])", ScriptLanguage = ScriptLanguage.TSQL.ToString() },
        ];

        // Optional header columns are offered only when the header's column set contains them, so
        // these fields appear only on databases that have the column.
        if (existingCols.Contains("Assigned User ID"))
            fields.Add(new("Reminders", "Assigned User ID", "Assigned user ID", FieldType.String));

        if (existingCols.Contains("Country_Region Code"))
            fields.Add(new("Reminders", "Country_Region Code", "Country/region code", FieldType.String));
        if (existingCols.Contains("Dimension Set ID"))
            fields.Add(new("Reminders", "Dimension Set ID", "Dimension set ID", FieldType.Number) { SummaryMethod = SummaryMethod.None.ToString() });

        // Symbol is checked against the Currency table's own column set, not the header's, because
        // it is read through the Currency alias.
        if (currencyCols.Contains("Symbol"))
            fields.Add(new("Currency", "Symbol", "Currency symbol", FieldType.String));
        AddDimensionFields(fields, company, service, credentials, existingCols);

        // The threshold is compared with the number GetNavVersion returns. For example, 80190 adds
        // the per-line fee flag and 80189 does not.
        if (navVersion >= 80190)
            fields.Add(new("Reminders", "Post Add_ Fee per Line", "Post additional fee per line", FieldType.Boolean));

        // All database lookups above run synchronously before the completed task is returned.
        return Task.FromResult(fields);
    }
}
