/*
 * Describes the bank account table in the same way as Account. GetTables returns one table, named
 * with a literal {Company} token and aliased "BankAccounts", and GetFields returns the column list
 * tied to that alias. Column types here go beyond plain text: Phone, Email, Url and Currency
 * columns appear alongside String, Boolean, Number, DateTime and List. Both methods return new
 * lists built from literal data on every call and open no connection.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

/// <summary>
/// Entity for the bank account table. Like Account, it overrides only GetTables and GetFields and
/// uses neither dimension helper from BaseEntity.
/// </summary>
public class BankAccount: BaseEntity
{
    /// <summary>
    /// The table name keeps {Company} as literal text, written directly before Bank Account, and
    /// the company argument is not placed into it here.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Alias "BankAccounts" is the table reference that each field in GetFields passes as its
        // first argument, so a change to it must be made in both places.
        return new List<TableMetadata>()
        {
            new TableMetadata("{Company}Bank Account") { Alias = "BankAccounts" }
        };
    }

    /// <summary>
    /// Labels do not always restate the column name: County is labelled State, Post Code is
    /// labelled Postal code, and No_ is labelled Account number. To find a column, search by the
    /// second argument rather than the label. Phone No_ is typed Phone, while Fax No_ stays a
    /// String. E-Mail and Home Page use the Email and Url types, and Last Date Modified is the only
    /// DateTime column.
    /// </summary>
    public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Currency columns Min_ Balance and Balance Last Statement set SummaryMethod to "None"
        // through Enum.GetName. Amount is the one Currency column that sets nothing, so it keeps
        // whatever FieldMetadata gives by default. Both Number columns, Transaction Import
        // Timespan and Last E-Pay File Creation No_, also set "None". Match Tolerance Type lists 0
        // Percentage and 1 Amount, built with the full FieldListItemMetadata constructor where
        // Account uses target-typed new; both forms create the same item. Blocked and Automatic
        // Stmt_ Import Enabled are the Boolean columns, and Bank Code is the last column in the
        // list.
        return new List<FieldMetadata>()
        {
            new FieldMetadata("BankAccounts", "No_", "Account number", FieldType.String),
            new FieldMetadata("BankAccounts", "Name", "Name", FieldType.String),
            new FieldMetadata("BankAccounts", "Name 2", "Name 2", FieldType.String),
            new FieldMetadata("BankAccounts", "Address", "Address line 1", FieldType.String),
            new FieldMetadata("BankAccounts", "Address 2", "Address line 2", FieldType.String),
            new FieldMetadata("BankAccounts", "City", "City", FieldType.String),
            new FieldMetadata("BankAccounts", "Contact", "Contact", FieldType.String),
            new FieldMetadata("BankAccounts", "Phone No_", "Phone number", FieldType.Phone),
            new FieldMetadata("BankAccounts", "Bank Account No_", "Bank account number", FieldType.String),
            new FieldMetadata("BankAccounts", "Transit No_", "Transit number", FieldType.String),
            new FieldMetadata("BankAccounts", "Territory Code", "Territory code", FieldType.String),
            new FieldMetadata("BankAccounts", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String),
            new FieldMetadata("BankAccounts", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String),
            new FieldMetadata("BankAccounts", "Min_ Balance", "Minimum balance", FieldType.Currency) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("BankAccounts", "Bank Acc_ Posting Group", "Bank account posting group", FieldType.String),
            new FieldMetadata("BankAccounts", "Currency Code", "Currency code", FieldType.String),
            new FieldMetadata("BankAccounts", "Language Code", "Language code", FieldType.String),
            new FieldMetadata("BankAccounts", "Statistics Group", "Statistics group", FieldType.String),
            new FieldMetadata("BankAccounts", "Our Contact Code", "Our contact code", FieldType.String),
            new FieldMetadata("BankAccounts", "Country_Region Code", "Country/region code", FieldType.String),
            new FieldMetadata("BankAccounts", "Amount", "Amount", FieldType.Currency),
            new FieldMetadata("BankAccounts", "Blocked", "Blocked", FieldType.Boolean),
            new FieldMetadata("BankAccounts", "Last Statement No_", "Last statement number", FieldType.String),
            new FieldMetadata("BankAccounts", "Last Payment Statement No_", "Last payment statement number", FieldType.String),
            new FieldMetadata("BankAccounts", "Last Date Modified", "Last modified date", FieldType.DateTime),
            new FieldMetadata("BankAccounts", "Fax No_", "Fax number", FieldType.String),
            new FieldMetadata("BankAccounts", "Post Code", "Postal code", FieldType.String),
            new FieldMetadata("BankAccounts", "County", "State", FieldType.String),
            new FieldMetadata("BankAccounts", "Last Check No_", "Last check number", FieldType.String),
            new FieldMetadata("BankAccounts", "Balance Last Statement", "Balance last statement", FieldType.Currency) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("BankAccounts", "Bank Branch No_", "Bank branch number", FieldType.String),
            new FieldMetadata("BankAccounts", "E-Mail", "Email", FieldType.Email),
            new FieldMetadata("BankAccounts", "Home Page", "Home page", FieldType.Url),
            new FieldMetadata("BankAccounts", "Check Report ID", "Check report ID", FieldType.String),
            new FieldMetadata("BankAccounts", "IBAN", "IBAN", FieldType.String),
            new FieldMetadata("BankAccounts", "SWIFT Code", "Swift code", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Statement Import Format", "Bank statement import format", FieldType.String),
            new FieldMetadata("BankAccounts", "Credit Transfer Msg_ Nos_", "Credit transfer message numbers", FieldType.String),
            new FieldMetadata("BankAccounts", "Direct Debit Msg_ Nos_", "Direct debit message numbers", FieldType.String),
            new FieldMetadata("BankAccounts", "SEPA Direct Debit Exp_ Format", "SEPA direct debit export format", FieldType.String),
            new FieldMetadata("BankAccounts", "Transaction Import Timespan", "Transaction import timespan", FieldType.Number) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("BankAccounts", "Automatic Stmt_ Import Enabled", "Automatic statement import enabled", FieldType.Boolean),
            new FieldMetadata("BankAccounts", "Creditor No_", "Creditor number", FieldType.String),
            new FieldMetadata("BankAccounts", "Payment Export Format", "Payment export format", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Clearing Code", "Bank clearing code", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Clearing Standard", "Bank clearing standard", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Name - Data Conversion", "Bank name - data conversion", FieldType.String),
            new FieldMetadata("BankAccounts", "Match Tolerance Type", "Match tolerance type", FieldType.List)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "Percentage"),
                    new FieldListItemMetadata(1, "Amount")
                }
            },
            new FieldMetadata("BankAccounts", "Match Tolerance Value", "Match tolerance value", FieldType.String),
            new FieldMetadata("BankAccounts", "Positive Pay Export Code", "Postive pay export code", FieldType.String),
            new FieldMetadata("BankAccounts", "E-Pay Export File Path", "E-Pay export file path", FieldType.String),
            new FieldMetadata("BankAccounts", "Last E-Pay Export File Name", "Last E-Pay export file name", FieldType.String),
            new FieldMetadata("BankAccounts", "E-Pay Trans_ Program Path", "E-Pay trans. program path", FieldType.String),
            new FieldMetadata("BankAccounts", "E-Pay Trans_ Program Command", "E-Pay trans. program command", FieldType.String),
            new FieldMetadata("BankAccounts", "Last ACH File ID Modifier", "Last ACH file ID modifier", FieldType.String),
            new FieldMetadata("BankAccounts", "Last Remittance Advice No_", "Last remittance advice number", FieldType.String),
            new FieldMetadata("BankAccounts", "Export Format", "Export format", FieldType.List)
                { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("BankAccounts", "Last E-Pay File Creation No_", "Last E-Pay file creation number", FieldType.Number) 
                { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
            new FieldMetadata("BankAccounts", "Client No_", "Client number", FieldType.String),
            new FieldMetadata("BankAccounts", "Client Name", "Client name", FieldType.String),
            new FieldMetadata("BankAccounts", "Input Qualifier", "Input qualifier", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Communication", "Bank communication", FieldType.List)
                { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("BankAccounts", "Check Date Format", "Check date format", FieldType.List)
                { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("BankAccounts", "Check Date Separator", "Check date separator", FieldType.List)
                { ListItems = new List<FieldListItemMetadata>() },
            new FieldMetadata("BankAccounts", "EFT Export Code", "EFT export code", FieldType.String),
            new FieldMetadata("BankAccounts", "Bank Code", "Bank code", FieldType.String)
        };
    }
}
