/*
 * Describes the general ledger account table to code that works through BaseEntity. GetTables
 * names one table, whose name holds a literal {Company} token, under the alias "Accounts", and
 * GetFields lists the columns read from it, each tied back to that alias. Every column carries a
 * readable label and a FieldType; List columns also carry integer option values with labels, and
 * Number columns set a summary method. Both methods build new lists from fixed literals on each
 * call and run no query, so any change here is an edit to those literals.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

/// <summary>
/// Entity for the G/L account table; it overrides only the two abstract members of BaseEntity and
/// calls neither GetDimensions nor GetDimensionSql.
/// </summary>
public class Account: BaseEntity
{
    /// <summary>
    /// Returns a single table. The {Company} token stays as literal text, written directly before
    /// G_L Account, and the company argument is not placed into it here.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // The Alias "Accounts" is the table reference that every FieldMetadata in GetFields passes
        // as its first argument.
        return new List<TableMetadata>()
        {
            new TableMetadata("{Company}G_L Account") { Alias = "Accounts" }
        };
    }

    /// <summary>
    /// Column names follow the table's SQL spelling, where characters such as '.' and '/' appear as
    /// '_': No_ for No., Income_Balance for Income/Balance. The third argument is the readable
    /// label, which may differ from the column name; for example, VAT Bus_ Posting Group is
    /// labelled as a tax posting group.
    /// </summary>
    public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // List options pair an integer with a label in ascending order. Most lists start at 0, but
        // Account Category (1 to 6) and Gen_ Posting Type (1 to 3) start at 1, so a value of 0
        // matches no label in those two lists. SummaryMethod takes the enum's name as a string, so
        // Enum.GetName turns SummaryMethod.None into "None". Indentation and Account Subcategory
        // Entry No_ are the only Number columns, and both set it. Id is the only Guid column, and
        // Last Date Modified is the only DateTime column.
        return new List<FieldMetadata>()
        {
            new FieldMetadata("Accounts", "No_", "Account number", FieldType.String),
            new FieldMetadata("Accounts", "Name", "Name", FieldType.String),
            new FieldMetadata("Accounts", "Account Type", "Account type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Posting"),
                    new(1, "Heading"),
                    new(2, "Total"),
                    new(3, "Begin-Total"),
                    new(4, "End-Total")
                }
            },
            new FieldMetadata("Accounts", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String),
            new FieldMetadata("Accounts", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String),
            new FieldMetadata("Accounts", "Account Category", "Account category", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(1, "Assets"),
                    new(2, "Liabilities"),
                    new(3, "Equity"),
                    new(4, "Income"),
                    new(5, "Cost of goods sold"),
                    new(6, "Expense")
                }
            },
            new FieldMetadata("Accounts", "Income_Balance", "Income statement/balance sheet", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Income Statement"),
                    new(1, "Balance Sheet")
                }
            },
            new FieldMetadata("Accounts", "Debit_Credit", "Debit/credit", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Both"),
                    new(1, "Debit"),
                    new(2, "Credit")
                }
            },
            new FieldMetadata("Accounts", "No_ 2", "Account number 2", FieldType.String),
            new FieldMetadata("Accounts", "Blocked", "Blocked", FieldType.Boolean),
            new FieldMetadata("Accounts", "Direct Posting", "Direct posting", FieldType.Boolean),
            new FieldMetadata("Accounts", "Reconciliation Account", "Reconciliation account", FieldType.Boolean),
            new FieldMetadata("Accounts", "Indentation", "Indentation", FieldType.Number) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Accounts", "Last Date Modified", "Last modified date", FieldType.DateTime),
            new FieldMetadata("Accounts", "Totaling", "Totaling", FieldType.String),
            new FieldMetadata("Accounts", "Consol_ Translation Method", "Consolidation translation method", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Average rate (manual)"),
                    new(1, "Closing rate"),
                    new(2, "Historical rate"),
                    new(3, "Composite rate"),
                    new(4, "Equity rate")
                }
            },
            new FieldMetadata("Accounts", "Consol_ Debit Acc_", "Consolidation debit account", FieldType.String),
            new FieldMetadata("Accounts", "Consol_ Credit Acc_", "Consolidation credit account", FieldType.String),
            new FieldMetadata("Accounts", "Gen_ Posting Type", "General posting type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(1, "Purchase"),
                    new(2, "Sale"),
                    new(3, "Settlement")
                }
            },
            new FieldMetadata("Accounts", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String),
            new FieldMetadata("Accounts", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String),
            new FieldMetadata("Accounts", "Automatic Ext_ Texts", "Automatic ext. texts", FieldType.Boolean),
            new FieldMetadata("Accounts", "Tax Area Code", "Tax area code", FieldType.String),
            new FieldMetadata("Accounts", "Tax Liable", "Tax liable", FieldType.Boolean),
            new FieldMetadata("Accounts", "Tax Group Code", "Tax group code", FieldType.String),
            new FieldMetadata("Accounts", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String),
            new FieldMetadata("Accounts", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String),
            new FieldMetadata("Accounts", "Exchange Rate Adjustment", "Exchange rate adjustment", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "No adjustment"),
                    new(1, "Adjust amount"),
                    new(2, "Adjust additional - currency amount")
                }
            },
            new FieldMetadata("Accounts", "Default IC Partner G_L Acc_ No", "Default IC partner account number", FieldType.String),
            new FieldMetadata("Accounts", "Omit Default Descr_ in Jnl_", "Omit default description in journal", FieldType.Boolean),
            new FieldMetadata("Accounts", "Account Subcategory Entry No_", "Account subcategory entry number", FieldType.Number) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("Accounts", "Cost Type No_", "Cost type number", FieldType.String),
            new FieldMetadata("Accounts", "Default Deferral Template Code", "Default deferral template code", FieldType.String),
            new FieldMetadata("Accounts", "Id", "ID", FieldType.Guid),
            new FieldMetadata("Accounts", "GIFI Code", "GIFI code", FieldType.String),
            new FieldMetadata("Accounts", "SAT Account Code", "SAT account code", FieldType.String)
        };
    }
}
