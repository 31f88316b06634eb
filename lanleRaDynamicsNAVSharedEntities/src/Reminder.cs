/*
 * Builds the query metadata for reminder headers: one base table under the alias Reminders, plus
 * one extra table for each dimension that GetDimensions returns, each joined to the header on
 * Dimension Set ID. GetTables and GetFields each call GetDimensions on their own. The dimension
 * keys serve as table aliases in one call and as field owners in the other, so both calls must see
 * the same dimensions for every dimension field to point at a declared table. The company, service
 * and credentials arguments are only passed through to GetDimensions.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

public class Reminder : BaseEntity
{
    /// <summary>
    /// With no dimensions the result holds just the header table, because the Count check skips the
    /// loop.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // The name carries the literal token {Company}, not the company argument; the string is
        // not interpolated, so the token reaches TableMetadata as written.
        var tables = new List<TableMetadata> { new TableMetadata("{Company}$Reminder Header") { Alias = "Reminders" } };
        var dimensions = GetDimensions(company, service, credentials);
        if (dimensions.Count > 0)
        {
            foreach (var dimension in dimensions)
            {
                // Each dimension table is built from the SQL that GetDimensionSql returns for its
                // key and takes that key as its alias. It names Reminders as the table it joins
                // to, with Dimension Set ID as the column on both sides and LeftOuterHash as the
                // join method. Example: two dimensions give three tables, with the header first.
                tables.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Reminders", JoinMethod.LeftOuterHash, new[] { "Dimension Set ID", "Dimension Set ID" }));
            }
        }
        return tables;
    }

    public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Column names use underscores where the source names carry other characters, as the
        // labels show: No_ is labelled Reminder number and Country_Region Code is labelled
        // country/region code. Dimension Set ID is the join column used by GetTables; its
        // SummaryMethod holds the name string "None" from Enum.GetName, not a number.
        var fields = new List<FieldMetadata>
        {
            new FieldMetadata("Reminders", "No_", "Reminder number", FieldType.Text, false),
            new FieldMetadata("Reminders", "Customer No_", "Customer number", FieldType.Text, false),
            new FieldMetadata("Reminders", "Name", "Name", FieldType.Text, false),
            new FieldMetadata("Reminders", "Name 2", "Name 2", FieldType.Text, false),
            new FieldMetadata("Reminders", "Address", "Address line 1", FieldType.Text, false),
            new FieldMetadata("Reminders", "Address 2", "Address line 2", FieldType.Text, false),
            new FieldMetadata("Reminders", "Post Code", "Postal code", FieldType.Text, false),
            new FieldMetadata("Reminders", "City", "City", FieldType.Text, false),
            new FieldMetadata("Reminders", "County", "State", FieldType.Text, false),
            new FieldMetadata("Reminders", "Country_Region Code", "Country/region code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Language Code", "Language code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Currency Code", "Currency code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Contact", "Contact", FieldType.Text, false),
            new FieldMetadata("Reminders", "Your Reference", "Your reference", FieldType.Text, false),
            new FieldMetadata("Reminders", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
            new FieldMetadata("Reminders", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
            new FieldMetadata("Reminders", "Customer Posting Group", "Customer posting group", FieldType.Text, false),
            new FieldMetadata("Reminders", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
            new FieldMetadata("Reminders", "VAT Registration No_", "Tax registration number", FieldType.Text, false),
            new FieldMetadata("Reminders", "Reason Code", "Reason code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("Reminders", "Document Date", "Document date", FieldType.Date, false),
            new FieldMetadata("Reminders", "Due Date", "Due date", FieldType.Date, false),
            new FieldMetadata("Reminders", "Reminder Terms Code", "Reminder terms code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Post Interest", "Post interest", FieldType.Boolean, false),
            new FieldMetadata("Reminders", "Post Additional Fee", "Post additional fee", FieldType.Boolean, false),
            new FieldMetadata("Reminders", "Reminder Level", "Reminder level", FieldType.Text, false),
            new FieldMetadata("Reminders", "Posting Description", "Posting description", FieldType.Text, false),
            new FieldMetadata("Reminders", "Issuing No_", "Issuing number", FieldType.Text, false),
            new FieldMetadata("Reminders", "Tax Area Code", "Tax area code", FieldType.Text, false),
            new FieldMetadata("Reminders", "Tax Liable", "Tax liable", FieldType.Boolean, false),
            new FieldMetadata("Reminders", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
            new FieldMetadata("Reminders", "Use Header Level", "Use header level", FieldType.Boolean, false),
            new FieldMetadata("Reminders", "Post Add_ Fee per Line", "Post additional fee per line", FieldType.Boolean, false),
            new FieldMetadata("Reminders", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Reminders", "Assigned User ID", "Assigned user ID", FieldType.Text, false),
        };

        var dimensions = GetDimensions(company, service, credentials);
        foreach (var dimension in dimensions)
        {
            // Each dimension adds two fields, Code and Name, owned by the dimension key as alias
            // and labelled from its Value. Example: key DEPT with value Department yields field
            // Code on alias DEPT labelled "Department code" and field Name labelled "Department
            // name".
            fields.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code", FieldType.Text, false));
            fields.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name", FieldType.Text, false));
        }

        return fields;
    }
}
