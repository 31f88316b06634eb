/*
 * Builds the query metadata for reminder lines as a single table under the alias Lines, with a
 * fixed field list. Unlike the header, it adds no dimension tables and does not call
 * GetDimensions, so its results depend on none of the arguments and each call returns new lists
 * with the same content. GetTables supplies the alias that every field in GetFields refers to, so
 * the two must change together.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

public class ReminderLine : BaseEntity
{
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // The {Company} token stays literal in the name, and the Alias is what ties each field to
        // this table.
        return new List<TableMetadata> { new TableMetadata("{Company}$Reminder Line") { Alias = "Lines" } };
    }

    public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Enum fields come in two forms. Type, Document Type, Line Type and Applies-to Document
        // Type carry empty ListItems lists, so no value-to-label mapping is declared for them
        // here, while VAT Calculation Type maps 0 to Normal through 3 to Sales tax. Line numbers,
        // entry numbers, the reminder count and both rates (Interest Rate and VAT _) set
        // SummaryMethod to the name "None". The Decimal amounts leave SummaryMethod unset and keep
        // whatever FieldMetadata gives by default. VAT _ is labelled Tax percentage, so here an
        // underscore stands in for the percent sign.
        return new List<FieldMetadata>
        {
            new FieldMetadata("Lines", "Reminder No_", "Reminder number", FieldType.Text, false),
            new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "Type", "Type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("Lines", "Entry No_", "Entry number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "No_ of Reminders", "Number of reminders", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false),
            new FieldMetadata("Lines", "Document Date", "Document date", FieldType.Date, false),
            new FieldMetadata("Lines", "Due Date", "Due date", FieldType.Date, false),
            new FieldMetadata("Lines", "Document Type", "Document type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text, false),
            new FieldMetadata("Lines", "Description", "Description", FieldType.Text, false),
            new FieldMetadata("Lines", "Original Amount", "Original amount", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Remaining Amount", "Remaining amount", FieldType.Decimal, false),
            new FieldMetadata("Lines", "No_", "Number", FieldType.Text, false),
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Interest Rate", "Interest rate", FieldType.Double, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
            new FieldMetadata("Lines", "VAT _", "Tax percentage", FieldType.Double, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0L, "Normal"), new FieldListItemMetadata(1L, "Reverse charge"), new FieldListItemMetadata(2L, "Full"), new FieldListItemMetadata(3L, "Sales tax") } },
            new FieldMetadata("Lines", "VAT Amount", "Tax amount", FieldType.Decimal, false),
            new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, false),
            new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
            new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, false),
            new FieldMetadata("Lines", "Line Type", "Line type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text, false),
            new FieldMetadata("Lines", "Applies-to Document Type", "Applies to document type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("Lines", "Applies-to Document No_", "Applies to document number", FieldType.Text, false),
            new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false)
        };
    }
}
