/*
 * Builds the query metadata for resources as one table under the alias Resources, with a fixed
 * field list. GetTables and GetFields depend on none of their arguments and add no dimension
 * tables; Global Dimension 1 Code and Global Dimension 2 Code are offered only as plain text
 * columns of the resource row. Every field names the Resources alias, so a change to the alias in
 * GetTables must be repeated in each field.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

/// <summary>
/// Unlike Reminder, this entity makes no lookups per call; both overrides build new lists each time
/// from constants.
/// </summary>
public class Resource : BaseEntity
{
    /// <summary>
    /// There is a single table, so no join metadata is given.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // The {Company} token is kept literal; the company argument plays no part in the name.
        return new List<TableMetadata> { new TableMetadata("{Company}$Resource") { Alias = "Resources" } };
    }

    /// <summary>
    /// Fields appear in this list order, and each one's first argument must match an alias from
    /// GetTables.
    /// </summary>
    public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Two enum fields declare their codes. Type maps 0 to Person and 1 to Machine, and
        // Price_Profit Calculation maps 0, 1 and 2 to its three price/profit rules; a stored value
        // outside these has no listed label. Profit _ is a Double labelled Profit % and marked
        // with SummaryMethod "None", while the Decimal cost and price fields keep the
        // FieldMetadata default. Underscores replace characters in the source column names, as
        // Indirect Cost _ and IC Partner Purch_ G_L Acc_ No_ show against their labels.
        return new List<FieldMetadata>
        {
            new FieldMetadata("Resources", "No_", "Resource number", FieldType.Text, false),
            new FieldMetadata("Resources", "Type", "Resource type", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0L, "Person"), new FieldListItemMetadata(1L, "Machine") } },
            new FieldMetadata("Resources", "Name", "Name", FieldType.Text, false),
            new FieldMetadata("Resources", "Name 2", "Name 2", FieldType.Text, false),
            new FieldMetadata("Resources", "Address", "Address line 1", FieldType.Text, false),
            new FieldMetadata("Resources", "Address 2", "Address line 2", FieldType.Text, false),
            new FieldMetadata("Resources", "City", "City", FieldType.Text, false),
            new FieldMetadata("Resources", "Social Security No_", "Social security number", FieldType.Text, false),
            new FieldMetadata("Resources", "Job Title", "Job title", FieldType.Text, false),
            new FieldMetadata("Resources", "Education", "Education", FieldType.Text, false),
            new FieldMetadata("Resources", "Contract Class", "Contract class", FieldType.Text, false),
            new FieldMetadata("Resources", "Employment Date", "Employment date", FieldType.Date, false),
            new FieldMetadata("Resources", "Resource Group No_", "Resource group number", FieldType.Text, false),
            new FieldMetadata("Resources", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text, false),
            new FieldMetadata("Resources", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text, false),
            new FieldMetadata("Resources", "Base Unit of Measure", "Base unit of measure", FieldType.Text, false),
            new FieldMetadata("Resources", "Direct Unit Cost", "Direct unit cost", FieldType.Decimal, false),
            new FieldMetadata("Resources", "Indirect Cost _", "Indirect cost", FieldType.Decimal, false),
            new FieldMetadata("Resources", "Unit Cost", "Unit cost", FieldType.Decimal, false),
            new FieldMetadata("Resources", "Profit _", "Profit %", FieldType.Double, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Resources", "Price_Profit Calculation", "Profit/price calculation", FieldType.Enum, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0L, "Profit = Price - Cost"), new FieldListItemMetadata(1L, "Price = Cost + Profit"), new FieldListItemMetadata(2L, "No relationship") } },
            new FieldMetadata("Resources", "Unit Price", "Unit price", FieldType.Decimal, false),
            new FieldMetadata("Resources", "Vendor No_", "Vendor number", FieldType.Text, false),
            new FieldMetadata("Resources", "Last Date Modified", "Last modified date", FieldType.Date, false),
            new FieldMetadata("Resources", "Blocked", "Blocked", FieldType.Boolean, false),
            new FieldMetadata("Resources", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
            new FieldMetadata("Resources", "Post Code", "Postal code", FieldType.Text, false),
            new FieldMetadata("Resources", "County", "State", FieldType.Text, false),
            new FieldMetadata("Resources", "Automatic Ext_ Texts", "Automatic ext. texts", FieldType.Boolean, false),
            new FieldMetadata("Resources", "Tax Group Code", "Tax group code", FieldType.Text, false),
            new FieldMetadata("Resources", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
            new FieldMetadata("Resources", "Country_Region Code", "Country/region code", FieldType.Text, false),
            new FieldMetadata("Resources", "IC Partner Purch_ G_L Acc_ No_", "IC partner purchase account number", FieldType.Text, false),
            new FieldMetadata("Resources", "Use Time Sheet", "Use time sheets", FieldType.Boolean, false),
            new FieldMetadata("Resources", "Time Sheet Owner User ID", "Time sheet owner", FieldType.Text, false),
            new FieldMetadata("Resources", "Time Sheet Approver User ID", "Time sheet approver", FieldType.Text, false),
            new FieldMetadata("Resources", "Default Deferral Template Code", "Default deferral template code", FieldType.Text, false),
        };
    }
}
