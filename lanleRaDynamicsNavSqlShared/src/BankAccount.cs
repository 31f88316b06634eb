/*
 * Describes a bank-account entity by reporting its metadata, the tables to query and the fields to
 * expose. GetTables names the company-prefixed Bank Account table as the base and left-joins the
 * Currency table to it. The aliases it assigns, "BankAccounts" and "Currency", are the same
 * strings every FieldMetadata in GetFields passes first, so the two methods must stay in step when
 * a table or alias is renamed. GetFields first fetches the real column set of the Bank Account
 * table, then returns a fixed list of fields followed by optional ones added only when their
 * column exists. Nothing is stored between calls, so each method builds its result afresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The "bank-account" key here is the same string GetEntityMetadata passes as the first
    /// argument to EntityMetadata, so a change to one should be made to the other.
    /// </summary>
    [Entity("bank-account", false, false)]
    public class BankAccount : BaseEntity
    {
        /// <summary>
        /// The metadata is constant, so it is wrapped in an already completed task and the request
        /// argument is not read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("bank-account", "Bank accounts", true, false));
        }

        /// <summary>
        /// Builds a two-entry list with the base table first and the joined table second, and the
        /// joined entry refers back to the base by its alias rather than by its table name.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service , Dictionary<string, string> credentials)

        {
            var tables = new List<TableMetadata>();

            // The "{Company}" token stays as literal text in the name, and this method does not
            // put the company value into it itself.
            tables.Add(new TableMetadata("{Company}$Bank Account")
            {
                Alias = "BankAccounts",
            });
            // With a left join every bank account row is kept even when its currency code matches
            // no Currency row, and in that case the Currency columns are null for that row. The
            // join pairs the column "Code" with "Currency Code".
            tables.Add(new TableMetadata("{Company}$Currency", "BankAccounts", JoinMethod.LeftJoin, new string[] { "Code", "Currency Code" })
            {
                // GetFields uses this alias for its last fixed field, the currency description, so
                // the alias strings must match exactly.
                Alias = "Currency"
            });

            return tables;
        }

        /// <summary>
        /// The result has a fixed part that is always present and an optional part that depends on
        /// which columns the live table actually has. Callers therefore cannot rely on a fixed
        /// field count.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // The table is named here as "Bank Account" without the "{Company}" token, and the
            // company is passed as a separate argument. The Contains checks below test this column
            // set against the stored column names, which keep their underscores, such as "Creditor
            // No_".
            var columns = GetColumnSet(company, "Bank Account", service, credentials);

            // The fifth constructor argument is true only for the account number and the name.
            // Some entries omit it and take the constructor's default. Decimal and number fields
            // that should be totalled get SummaryMethod set to Enum.GetName(typeof(SummaryMethod),
            // SummaryMethod.Sum), which is the string "Sum". Phone, email and home page use the
            // Phone, Email and Url field types instead of String.
            var fields = new List<FieldMetadata>()
            {
                new FieldMetadata("BankAccounts", "No_", "Account number", FieldType.String, true),
                new FieldMetadata("BankAccounts", "Name", "Name", FieldType.String, true),
                new FieldMetadata("BankAccounts", "Name 2", "Name 2", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Address", "Address line 1", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Address 2", "Address line 2", FieldType.String, false),
                new FieldMetadata("BankAccounts", "City", "City", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Contact", "Contact", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Phone No_", "Phone number", FieldType.Phone, false),
                new FieldMetadata("BankAccounts", "Bank Account No_", "Bank account number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Transit No_", "Transit number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Territory Code", "Territory code", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Min_ Balance", "Minimum balance", FieldType.Decimal, false ) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("BankAccounts", "Bank Acc_ Posting Group", "Bank account posting group", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Currency Code", "Currency code", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Language Code", "Language code", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Statistics Group", "Statistics group", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Our Contact Code", "Our contact code", FieldType.String, false),          
                new FieldMetadata("BankAccounts", "Amount", "Amount", FieldType.Decimal, false ),
                new FieldMetadata("BankAccounts", "Blocked", "Blocked", FieldType.Bool, false),            
                new FieldMetadata("BankAccounts", "Last Statement No_", "Last statement number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Last Date Modified", "Last modified date", FieldType.DateTime, false),
                new FieldMetadata("BankAccounts", "Fax No_", "Fax number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Post Code", "Postal code", FieldType.String, false),
                new FieldMetadata("BankAccounts", "County", "State", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Last Check No_", "Last check number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Balance Last Statement", "Balance last statement", FieldType.Decimal, false ) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("BankAccounts", "Bank Branch No_", "Bank branch number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "E-Mail", "Email", FieldType.Email, false),
                new FieldMetadata("BankAccounts", "Home Page", "Home page", FieldType.Url, false),
                new FieldMetadata("BankAccounts", "Check Report ID", "Check report ID", FieldType.String, false),
                new FieldMetadata("BankAccounts", "IBAN", "IBAN", FieldType.String, false),
                new FieldMetadata("BankAccounts", "SWIFT Code", "SWIFT code", FieldType.String, false),          
                new FieldMetadata("BankAccounts", "E-Pay Export File Path", "E-Pay export file path", FieldType.String),
                new FieldMetadata("BankAccounts", "Last E-Pay Export File Name", "Last E-Pay export file name", FieldType.String),
                new FieldMetadata("BankAccounts", "E-Pay Trans_ Program Path", "E-Pay trans. program path", FieldType.String),
                new FieldMetadata("BankAccounts", "E-Pay Trans_ Program Command", "E-Pay trans. program command", FieldType.String),
                new FieldMetadata("BankAccounts", "Last ACH File ID Modifier", "Last ACH file ID modifier", FieldType.String),
                new FieldMetadata("BankAccounts", "Last Remittance Advice No_", "Last remittance advice number", FieldType.String, false),   
                new FieldMetadata("BankAccounts", "Export Format", "Export format", FieldType.Choice) 
                {
                    ListItems = new List<FieldListItemMetadata>()
                },  
                new FieldMetadata("BankAccounts", "Last E-Pay File Creation No_", "Last E-Pay file creation number", FieldType.Number ) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("BankAccounts", "Client No_", "Client number", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Client Name", "Client name", FieldType.String, false),
                new FieldMetadata("BankAccounts", "Input Qualifier", "Input qualifier", FieldType.String),
                new FieldMetadata("BankAccounts", "Bank Communication", "Bank communication", FieldType.Choice) 
                {
                    ListItems = new List<FieldListItemMetadata>()
                }, 
                new FieldMetadata("BankAccounts", "Check Date Format", "Check date format", FieldType.Choice) 
                {
                    ListItems = new List<FieldListItemMetadata>()
                },
                new FieldMetadata("BankAccounts", "Check Date Separator", "Check date separator", FieldType.Choice) 
                {
                    ListItems = new List<FieldListItemMetadata>()
                },                              
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.String),
            };

            // Each optional field is appended only when its column exists, and the fields are
            // added in the order of these checks, after the currency description. For example, if
            // the column set holds "Bank Code" and "EFT Export Code" but no other optional name,
            // the list ends with currency description, bank code, EFT export code.
            if (columns.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Country_Region Code", "Country/region code", FieldType.String));
            }
            if (columns.Contains("Bank Statement Import Format"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Bank Statement Import Format", "Bank statement import format", FieldType.String));
            }
            if (columns.Contains("SEPA Direct Debit Exp_ Format"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "SEPA Direct Debit Exp_ Format", "SEPA direct debit export format", FieldType.String));
            }
            if (columns.Contains("Creditor No_"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Creditor No_", "Creditor number", FieldType.String));
            }
            if (columns.Contains("Payment Export Format"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Payment Export Format", "Payment export format", FieldType.String));
            }
            if (columns.Contains("Last Payment Statement No_"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Last Payment Statement No_", "Last payment statement number", FieldType.String));
            }
            if (columns.Contains("Credit Transfer Msg_ Nos_"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Credit Transfer Msg_ Nos_", "Credit transfer message numbers", FieldType.String));
            }
            if (columns.Contains("Direct Debit Msg_ Nos_"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Direct Debit Msg_ Nos_", "Direct debit message numbers", FieldType.String));
            }
            if (columns.Contains("Bank Clearing Code"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Bank Clearing Code", "Bank clearing code", FieldType.String));
            }
            if (columns.Contains("Bank Clearing Standard"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Bank Clearing Standard", "Bank clearing standard", FieldType.String));
            }
            if (columns.Contains("Bank Name - Data Conversion"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Bank Name - Data Conversion", "Bank name - data conversion", FieldType.String));
            }
            if (columns.Contains("Match Tolerance Type"))
            {
                // This is the only choice field whose list items are filled in here, pairing 0
                // with "Percentage" and 1 with "Amount".
                fields.Add(new FieldMetadata("BankAccounts", "Match Tolerance Type", "Match tolerance type", FieldType.Choice) 
                {
                    ListItems = new List<FieldListItemMetadata>() 
                    {
                        new FieldListItemMetadata(0, "Percentage"),
                        new FieldListItemMetadata(1, "Amount")
                    }
                });
            }
            if (columns.Contains("Match Tolerance Value"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Match Tolerance Value", "Match tolerance value", FieldType.String));
            }
            if (columns.Contains("Positive Pay Export Code"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Positive Pay Export Code", "Positive pay export code", FieldType.String));
            }
            if (columns.Contains("Bank Code"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Bank Code", "Bank code", FieldType.String));
            }
            if (columns.Contains("Transaction Import Timespan"))
            {
                // Like the fixed minimum balance and statement balance fields, this number field
                // is marked to be summed, so its SummaryMethod holds the string "Sum".
                fields.Add(new FieldMetadata("BankAccounts", "Transaction Import Timespan", "Transaction import timespan", FieldType.Number) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) });
            }
            if (columns.Contains("Automatic Stmt_ Import Enabled"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "Automatic Stmt_ Import Enabled", "Automatic statement import enabled", FieldType.Bool));
            }
            if (columns.Contains("EFT Export Code"))
            {
                fields.Add(new FieldMetadata("BankAccounts", "EFT Export Code", "EFT export code", FieldType.String));
            }
            // All the work above, including the column lookup, runs synchronously before the list
            // is wrapped in a completed task.
            return Task.FromResult(fields);
        }
    }
}
