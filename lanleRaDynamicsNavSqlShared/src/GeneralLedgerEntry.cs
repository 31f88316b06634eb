/*
 * Describes general ledger entries to a connector as metadata: an entity descriptor, a single base
 * table aliased Ledger plus dimension tables, and a field list. The field list mixes plain
 * columns, list fields that map stored integers to labels, and SQL-script fields that name the
 * Ledger alias directly. Several of the lists start at 1 and have no item for 0. Columns that some
 * databases lack are added only after checking the live column set of the ledger table. That same
 * set is then handed to the dimension helper, so one column lookup serves both.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Registers the entity under the id general-ledger-entry, matching the id GetEntityMetadata
    /// returns.
    /// </summary>
    [Entity("general-ledger-entry", false, false)]
    public class GeneralLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Returns a fixed descriptor; the request is not read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("general-ledger-entry", "General ledger entries", true, false));
        }

        /// <summary>
        /// Unlike the journal line entity, there are no lookup joins; the only tables are the base
        /// table and whatever AddDimensionTables appends.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The {Company} token stays literally in the table name; the company argument is only
            // forwarded to the dimension helper.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$G_L Entry")
                {
                    // Every ledger field passes this alias as its first argument, and the script
                    // fields write it as [Ledger], so all must change together. Related record ID,
                    // for example, turns Entry No_ 523 into '17, 523'.
                    Alias = "Ledger"
                }
            };

            // Gets the base alias and the raw table name "G_L Entry", the same name GetFields uses
            // for its column lookup.
            AddDimensionTables(tables, "Ledger", company, service, credentials, "G_L Entry");

            return tables;
        }

        /// <summary>
        /// Company, Service and Credentials are read from the request and passed unchanged to both
        /// GetColumnSet and AddDimensionFields.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Column names of the ledger table in this database, used by the optional fields and
            // dimension fields at the end.
            var columns = GetColumnSet(request.Company, "G_L Entry", request.Service, request.Credentials);

            // Balancing account name has no table. Its SQL picks the lookup table by Bal_ Account
            // Type: 0 G/L account, 1 customer, 2 vendor, 3 bank account, 4 fixed asset, 5 IC
            // partner. Fixed asset reads Description instead of Name, and IC partner matches on
            // Code instead of No_. With type 2 and account V100, it returns that vendor's Name.
            // The CASE has no ELSE, so type 6 or any other value yields NULL. The <<COMPANY_NAME>>
            // token is left in the text here.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Number, true)
                {
                    // The summary method is passed as the enum's name, the string "Count", not as
                    // the enum value; Dimension Set ID below is set the same way.
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count)
                },
                new FieldMetadata("Ledger", "G_L Account No_", "Account number", FieldType.GetFromPredefinedList, true),
                new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("Ledger", "Document Type", "Document type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Description", "Description", FieldType.GetFromPredefinedList, true),
                new FieldMetadata("Ledger", "Bal_ Account No_", "Balance account number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("", "Balancing account name", FieldType.GetFromPredefinedList, false)
                {
                    Script = "CASE [Ledger].[Bal_ Account Type] WHEN 0 THEN (SELECT [Name] FROM [<<COMPANY_NAME>>$G_L Account] WHERE [No_] = [Ledger].[Bal_ Account No_])"
                        + " WHEN 1 THEN (SELECT [Name] FROM [<<COMPANY_NAME>>$Customer] WHERE [No_] = [Ledger].[Bal_ Account No_])"
                        + " WHEN 2 THEN (SELECT [Name] FROM [<<COMPANY_NAME>>$Vendor] WHERE [No_] = [Ledger].[Bal_ Account No_])"
                        + " WHEN 3 THEN (SELECT [Name] FROM [<<COMPANY_NAME>>$Bank Account] WHERE [No_] = [Ledger].[Bal_ Account No_])"
                        + " WHEN 4 THEN (SELECT [Description] FROM [<<COMPANY_NAME>>$Fixed Asset] WHERE [No_] = [Ledger].[Bal_ Account No_])"
                        + " WHEN 5 THEN (SELECT [Name] FROM [<<COMPANY_NAME>>$IC Partner] WHERE [Code] = [Ledger].[Bal_ Account No_]) END",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                },
                new FieldMetadata("Ledger", "Amount", "Amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "User ID", "User ID", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Ledger", "Prior-Year Entry", "Prior year entry", FieldType.Boolean, false),
                new FieldMetadata("Ledger", "Job No_", "Job number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Quantity", "Quantity", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "VAT Amount", "Tax amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Business Unit Code", "Business unit code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Gen_ Posting Type", "General posting type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Purchase"),
                        new FieldListItemMetadata(2, "Sale"),
                        new FieldListItemMetadata(3, "Settlement")
                    }
                },
                new FieldMetadata("Ledger", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Bal_ Account Type", "Balance account type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "G/L account"),
                        new FieldListItemMetadata(1, "Customer"),
                        new FieldListItemMetadata(2, "Vendor"),
                        new FieldListItemMetadata(3, "Bank account"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "IC partner"),
                        new FieldListItemMetadata(6, "Employee")
                    }
                },
                new FieldMetadata("Ledger", "Transaction No_", "Transaction number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Debit Amount", "Debit amount", FieldType.Decimal, true),
                new FieldMetadata("Ledger", "Credit Amount", "Credit amount", FieldType.Decimal, true),
                new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date, false),
                new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Source Type", "Source type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Customer"),
                        new FieldListItemMetadata(2, "Vendor"),
                        new FieldListItemMetadata(3, "Bank Account"),
                        new FieldListItemMetadata(4, "Fixed Asset"),
                        new FieldListItemMetadata(5, "IC Partner"),
                        new FieldListItemMetadata(6, "Employee")
                    }
                },
                new FieldMetadata("Ledger", "Source No_", "Source number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Tax Area Code", "Tax area code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Ledger", "Tax Group Code", "Tax group code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Use Tax", "Use tax", FieldType.Boolean, false),
                new FieldMetadata("Ledger", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Additional-Currency Amount", "Additional currency amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Add_-Currency Debit Amount", "Additional currency debit amount", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Add_-Currency Credit Amount", "Additional currency credit amount", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Close Income Statement Dim_ ID", "Close income statement dimension ID", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "IC Partner Code", "IC partner code", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Reversed", "Reversed", FieldType.Boolean, false),
                new FieldMetadata("Ledger", "Reversed by Entry No_", "Reversed by entry number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Reversed Entry No_", "Reversed entry number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "Prod_ Order No_", "Production order number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("Ledger", "FA Entry Type", "FA entry type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Fixed asset"),
                        new FieldListItemMetadata(2, "Maintenance")
                    }
                },
                new FieldMetadata("Ledger", "FA Entry No_", "FA entry number", FieldType.GetFromPredefinedList, false),
                new FieldMetadata("", "Related record ID", FieldType.GetFromPredefinedList, false)
                {
                    Script = "'17, ' + CAST([Ledger].[Entry No_] AS VARCHAR)",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.SQL)
                }
            };

            // STE Transaction ID, GST_HST and Dimension Set ID exist only in some databases. Each
            // is added only when its column is in the set; otherwise the list would name a column
            // the table lacks.
            if (columns.Contains("STE Transaction ID"))
            {
                fields.Add(new FieldMetadata("Ledger", "STE Transaction ID", "STE transaction ID", FieldType.GetFromPredefinedList, false));
            }

            if (columns.Contains("GST_HST"))
            {
                fields.Add(new FieldMetadata("Ledger", "GST_HST", "GST/HST", FieldType.GetFromPredefinedList, false));
            }

            if (columns.Contains("Dimension Set ID"))
            {
                // When present, Dimension Set ID gets the same Count summary as Entry No_.
                fields.Add(new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Number, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count)
                });
            }

            // Called last, reusing the column set fetched at the start instead of querying the
            // columns again.
            AddDimensionFields(fields, request.Company, request.Service, request.Credentials, columns);

            // Built synchronously; the returned Task is already complete.
            return Task.FromResult(fields);
        }
    }
}
