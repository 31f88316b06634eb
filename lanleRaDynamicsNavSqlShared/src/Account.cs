/*
 * Describes the general ledger account entity to the connector framework. It maps the entity to
 * one company-prefixed ledger table under the alias "Accounts" and builds the field list that
 * callers can query. Every base field points at that alias, so GetTables and GetFields must keep
 * the same alias. GetFields also checks the live table's column set, so optional fields appear
 * only when that column exists in the connected database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Registered under the entity key "account", which is the same key GetEntityMetadata reports.
    /// The two values should stay in step.
    /// </summary>
    [Entity("account")]
    public class Account : BaseEntity
    {
        /// <summary>
        /// Returns fixed metadata at once; the request is not read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("account", "Accounts", true, false));
        }

        /// <summary>
        /// Returns a single table. Its name carries the "{Company}" token in place of the company
        /// prefix, so one definition serves every company's copy of the ledger table.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>()
            {
                new TableMetadata("{Company}$G_L Account")
                {
                    // "Accounts" is the name that every field in GetFields and every SQL script
                    // (as [Accounts].[No_]) uses for this table. Renaming it here without changing
                    // those would break them.
                    Alias = "Accounts"
                },
            };
        }

        /// <summary>
        /// Builds the field list in two parts: a fixed set that is always returned, then optional
        /// fields added only when the company's table has that column.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Reads the actual column names of the company's ledger account table once. The checks
            // below test against this set instead of querying the database again for each field.
            HashSet<string> columnNames = GetColumnSet(request.Company, "G_L Account", request.Service, request.Credentials);
            // Select fields store an integer and show the label paired with it; for example, a
            // stored Account Type of 2 displays as "Total". The last three fields have an empty
            // table name and a SQL Script instead of a column. Each is a correlated subquery that
            // sums one amount column of the company's G/L Entry table over rows whose account
            // number matches [Accounts].[No_]. COALESCE turns an account with no entries into 0
            // rather than NULL. The "<<COMPANY_NAME>>" token is not the "{Company}" token used in
            // GetTables.
            List<FieldMetadata> result = new List<FieldMetadata>
            {
                new FieldMetadata("Accounts", "No_", "Account number", FieldType.Text, true),
                new FieldMetadata("Accounts", "Name", "Name", FieldType.Text, true),
                new FieldMetadata("Accounts", "Account Type", "Account type", FieldType.Select, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Posting"),
                        new FieldListItemMetadata(1, "Heading"),
                        new FieldListItemMetadata(2, "Total"),
                        new FieldListItemMetadata(3, "Begin-Total"),
                        new FieldListItemMetadata(4, "End-Total"),
                    }
                },
                new FieldMetadata("Accounts", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text, false),
                new FieldMetadata("Accounts", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text, false),
                new FieldMetadata("Accounts", "Income_Balance", "Income statement/balance sheet", FieldType.Select, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Income Statement"),
                        new FieldListItemMetadata(1, "Balance Sheet"),
                    }
                },
                new FieldMetadata("Accounts", "Debit_Credit", "Debit/credit", FieldType.Select, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Both"),
                        new FieldListItemMetadata(1, "Debit"),
                        new FieldListItemMetadata(2, "Credit")
                    }
                },
                new FieldMetadata("Accounts", "No_ 2", "Account number 2", FieldType.Text, false),
                new FieldMetadata("Accounts", "Blocked", "Blocked", FieldType.Boolean, false),
                new FieldMetadata("Accounts", "Direct Posting", "Direct posting", FieldType.Boolean, false),
                new FieldMetadata("Accounts", "Reconciliation Account", "Reconciliation account", FieldType.Boolean, false),
                new FieldMetadata("Accounts", "Indentation", "Indentation", FieldType.Double, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Accounts", "Last Date Modified", "Last modified date", FieldType.Date, false),
                new FieldMetadata("Accounts", "Totaling", "Totaling", FieldType.Text, false),
                new FieldMetadata("Accounts", "Consol_ Translation Method", "Consolidation translation method", FieldType.Select, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Average rate (manual)"),
                        new FieldListItemMetadata(1, "Closing rate"),
                        new FieldListItemMetadata(2, "Historical rate"),
                        new FieldListItemMetadata(3, "Composite rate"),
                        new FieldListItemMetadata(4, "Equity rate")
                    }
                },
                new FieldMetadata("Accounts", "Consol_ Debit Acc_", "Consolidation debit account", FieldType.Text, false),
                new FieldMetadata("Accounts", "Consol_ Credit Acc_", "Consolidation credit account", FieldType.Text, false),
                new FieldMetadata("Accounts", "Gen_ Posting Type", "General posting type", FieldType.Select, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Purchase"),
                        new FieldListItemMetadata(2, "Sale"),
                        new FieldListItemMetadata(3, "Settlement"),
                    }
                },
                new FieldMetadata("Accounts", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Accounts", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
                new FieldMetadata("Accounts", "Automatic Ext_ Texts", "Automatic ext. texts", FieldType.Boolean, false),
                new FieldMetadata("Accounts", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Accounts", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Accounts", "Tax Group Code", "Tax group code", FieldType.Text, false),
                new FieldMetadata("Accounts", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Accounts", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
                new FieldMetadata("Accounts", "Exchange Rate Adjustment", "Exchange rate adjustment", FieldType.Select, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "No Adjustment"),
                        new FieldListItemMetadata(1, "Adjust Amount"),
                        new FieldListItemMetadata(2, "Adjust Additional-Currency Amount"),
                    }
                },
                new FieldMetadata("Accounts", "Default IC Partner G_L Acc_ No", "Default IC partner account number", FieldType.Text, false),
                new FieldMetadata("Accounts", "GIFI Code", "GIFI code", FieldType.Text, false),

                new FieldMetadata("", "Balance", FieldType.Currency, true)
                {
                    Script = "(SELECT COALESCE(SUM(gle.[Amount]), 0) FROM [<<COMPANY_NAME>>$G_L Entry] gle WHERE gle.[G_L Account No_] = [Accounts].[No_])",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                },
                new FieldMetadata("", "Debit amount", FieldType.Currency, false)
                {
                    Script = "(SELECT COALESCE(SUM(gle.[Debit Amount]), 0) FROM [<<COMPANY_NAME>>$G_L Entry] gle WHERE gle.[G_L Account No_] = [Accounts].[No_])",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                },
                new FieldMetadata("", "Credit amount", FieldType.Currency, false)
                {
                    Script = "(SELECT COALESCE(SUM(gle.[Credit Amount]), 0) FROM [<<COMPANY_NAME>>$G_L Entry] gle WHERE gle.[G_L Account No_] = [Accounts].[No_])",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                },
            };

            // This and the checks below cover columns that only some database schemas have. Adding
            // a field without first checking for its column would give queries that name a column
            // the table lacks.
            if (columnNames.Contains("Cost Type No_"))
            {
                result.Add(new FieldMetadata("Accounts", "Cost Type No_", "Cost type number", FieldType.Text, false));
            }

            if (columnNames.Contains("Omit Default Descr_ in Jnl_"))
            {
                result.Add(new FieldMetadata("Accounts", "Omit Default Descr_ in Jnl_", "Omit default description in journal", FieldType.Boolean, false));
            }

            if (columnNames.Contains("Default Deferral Template Code"))
            {
                result.Add(new FieldMetadata("Accounts", "Default Deferral Template Code", "Default deferral template code", FieldType.Text, false));
            }

            if (columnNames.Contains("SAT Account Code"))
            {
                result.Add(new FieldMetadata("Accounts", "SAT Account Code", "SAT account code", FieldType.Text, false));
            }

            // "Account Category" controls two fields. The subcategory entry number is added
            // whenever the category column exists; its own column name is not checked.
            if (columnNames.Contains("Account Category"))
            {
                result.Add(new FieldMetadata("Accounts", "Account Category", "Account category", FieldType.Select, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Assets"),
                        new FieldListItemMetadata(2, "Liabilities"),
                        new FieldListItemMetadata(3, "Equity"),
                        new FieldListItemMetadata(4, "Income"),
                        new FieldListItemMetadata(5, "Cost of goods sold"),
                        new FieldListItemMetadata(6, "Expense"),
                    }
                });
                // SummaryMethod None keeps this numeric identifier from being totalled the way
                // other Double values might be. Indentation is set the same way.
                result.Add(new FieldMetadata("Accounts", "Account Subcategory Entry No_", "Account subcategory entry number", FieldType.Double, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                });
            }

            // Only the exact name "Id" is checked here.
            if (columnNames.Contains("Id"))
            {
                result.Add(new FieldMetadata("Accounts", "Id", "ID", FieldType.Guid, false));
            }

            // Optional fields come last, after the script-based amount fields.
            return Task.FromResult(result);
        }
    }
}
