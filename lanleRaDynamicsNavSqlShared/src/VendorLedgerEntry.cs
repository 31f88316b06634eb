/*
 * Describes the vendor ledger entry entity to the connector, declaring which tables to query and
 * which fields can be selected. GetTables names the ledger table under the alias "Ledger" and lets
 * the base class add the dimension tables. GetFields reads the table's actual column set and uses
 * it twice: the base class builds the dimension fields from it, and it decides which optional
 * ledger columns are offered. Every field is bound to the "Ledger" alias, so the table list and
 * the field list must keep that alias in step. The field list always has the same order: fixed
 * fields, then dimension fields, then the optional fields that are present.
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
    /// The attribute key is the same string as the id returned by GetEntityMetadata; changing one
    /// without the other makes them disagree.
    /// </summary>
    [Entity("vendor-ledger-entry", false, false)]
    public class VendorLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Builds the metadata synchronously and wraps it in a completed task; the request argument
        /// is not read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
            => Task.FromResult(new EntityMetadata("vendor-ledger-entry", "Vendor ledger entries", true, false));

        /// <summary>
        /// The company argument is not used to build the ledger table name; it is only passed on to
        /// the dimension helper together with service and credentials.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The doubled braces in the interpolated string are escapes, so the name is the
            // literal text "{Company}$Vendor Ledger Entry" with a placeholder left in it, not the
            // value of company. The "Ledger" alias is the first argument of every FieldMetadata in
            // GetFields.
            var tables = new List<TableMetadata>
            {
                new TableMetadata($"{{Company}}$Vendor Ledger Entry") { Alias = "Ledger" }
            };
            // Receives the list that already holds the ledger table, plus its alias and bare table
            // name, so dimension tables can be attached to it.
            AddDimensionTables(tables, "Ledger", company, service, credentials, "Vendor Ledger Entry");
            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The company, service and credentials from the request are passed unchanged to both
            // GetColumnSet and AddDimensionFields.
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // Looks up the columns of the bare table name "Vendor Ledger Entry", without the
            // "{Company}$" prefix used in GetTables. The result drives the optional fields below.
            var columns = GetColumnSet(company, "Vendor Ledger Entry", service, credentials);

            // Fields in this list are offered whether or not the column shows up in the column
            // set. List fields map stored integers to labels. Document Type and Applies-to Doc_
            // Type start at 1, so a stored 0 has no label. Bal_ Account Type starts at 0, so 0
            // shows as "G/L account". Some entries pass a trailing true and others omit it.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Number, true)
                {
                    // SummaryMethod is a string, so the enum is turned into its name, "Sum". Every
                    // Number field in this method, including the later entry and transaction
                    // numbers and Dimension Set ID, sets the same value.
                    SummaryMethod = SummaryMethod.Sum.ToString(),
                },
                new FieldMetadata("Ledger", "Vendor No_", "Vendor number", FieldType.Text, true),
                new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("Ledger", "Document Type", "Document type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund"),
                    }
                },
                new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.Text, true),
                new FieldMetadata("Ledger", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Ledger", "Currency Code", "Currency code", FieldType.Text),
                new FieldMetadata("Ledger", "Purchase (LCY)", "Purchase amount", FieldType.Amount, true),
                new FieldMetadata("Ledger", "Inv_ Discount (LCY)", "Inv. discount amount", FieldType.Amount),
                new FieldMetadata("Ledger", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text),
                new FieldMetadata("Ledger", "Vendor Posting Group", "Vendor posting group", FieldType.Text),
                new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text),
                new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text),
                new FieldMetadata("Ledger", "Purchaser Code", "Purchaser code", FieldType.Text),
                new FieldMetadata("Ledger", "User ID", "User ID", FieldType.Text),
                new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.Text),
                new FieldMetadata("Ledger", "On Hold", "On hold", FieldType.Text),
                new FieldMetadata("Ledger", "Applies-to Doc_ Type", "Applies to document type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund"),
                    }
                },
                new FieldMetadata("Ledger", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text),
                new FieldMetadata("Ledger", "Open", "Open", FieldType.Boolean, true),
                new FieldMetadata("Ledger", "Due Date", "Due date", FieldType.Date, true),
                new FieldMetadata("Ledger", "Pmt_ Discount Date", "Payment discount date", FieldType.Date),
                new FieldMetadata("Ledger", "Original Pmt_ Disc_ Possible", "Original payment discount possible", FieldType.Text),
                new FieldMetadata("Ledger", "Pmt_ Disc_ Rcd_(LCY)", "Payment discount received", FieldType.Text),
                new FieldMetadata("Ledger", "Positive", "Positive", FieldType.Boolean),
                new FieldMetadata("Ledger", "Closed by Entry No_", "Closed by entry number", FieldType.Text),
                new FieldMetadata("Ledger", "Closed at Date", "Closed at date", FieldType.Date),
                new FieldMetadata("Ledger", "Closed by Amount", "Closed by amount", FieldType.Amount),
                new FieldMetadata("Ledger", "Applies-to ID", "Applies to ID", FieldType.Text),
                new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.Text),
                new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.Text),
                new FieldMetadata("Ledger", "Bal_ Account Type", "Bal. account type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "G/L account"),
                        new FieldListItemMetadata(1, "Customer"),
                        new FieldListItemMetadata(2, "Vendor"),
                        new FieldListItemMetadata(3, "Bank account"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "IC partner"),
                        new FieldListItemMetadata(6, "Employee"),
                    }
                },
                new FieldMetadata("Ledger", "Bal_ Account No_", "Balance account number", FieldType.Text),
                new FieldMetadata("Ledger", "Transaction No_", "Transaction number", FieldType.Number)
                {
                    SummaryMethod = SummaryMethod.Sum.ToString(),
                },
                new FieldMetadata("Ledger", "Closed by Amount (LCY)", "Closed by amount", FieldType.Amount),
                new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date),
                new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.Text),
                new FieldMetadata("Ledger", "Closed by Currency Code", "Closed by currency code", FieldType.Text),
                new FieldMetadata("Ledger", "Closed by Currency Amount", "Closed by currency amount", FieldType.Amount),
                new FieldMetadata("Ledger", "Adjusted Currency Factor", "Adjusted exchange rate", FieldType.Rate),
                new FieldMetadata("Ledger", "Original Currency Factor", "Original exchange rate", FieldType.Rate),
                new FieldMetadata("Ledger", "Remaining Pmt_ Disc_ Possible", "Remaining payment discount possible", FieldType.Amount),
                new FieldMetadata("Ledger", "Pmt_ Disc_ Tolerance Date", "Payment discount tolerance date", FieldType.Date),
                new FieldMetadata("Ledger", "Max_ Payment Tolerance", "Maximum payment tolerance", FieldType.Amount),
                new FieldMetadata("Ledger", "Accepted Payment Tolerance", "Accepted payment tolerance", FieldType.Amount),
                new FieldMetadata("Ledger", "Accepted Pmt_ Disc_ Tolerance", "Accepted payment discount tolerance", FieldType.Amount),
                new FieldMetadata("Ledger", "Pmt_ Tolerance (LCY)", "Payment tolerance", FieldType.Amount),
                new FieldMetadata("Ledger", "Amount to Apply", "Amount to apply", FieldType.Amount),
                new FieldMetadata("Ledger", "IC Partner Code", "IC partner code", FieldType.Text),
                new FieldMetadata("Ledger", "Applying Entry", "Applying entry", FieldType.Boolean),
                new FieldMetadata("Ledger", "Reversed", "Reversed", FieldType.Boolean),
                new FieldMetadata("Ledger", "Reversed by Entry No_", "Reversed by entry number", FieldType.Number)
                {
                    SummaryMethod = SummaryMethod.Sum.ToString(),
                },
                new FieldMetadata("Ledger", "Reversed Entry No_", "Reversed entry number", FieldType.Number)
                {
                    SummaryMethod = SummaryMethod.Sum.ToString(),
                }
            };

            // Dimension fields are built from the same column set and appended after the fixed
            // fields, so they come before every optional field below.
            AddDimensionFields(fields, company, service, credentials, columns);

            // Each optional field is added only when its column name is found in the column set. A
            // table without that column gets no field for it, rather than a field that would point
            // at a missing column.
            if (columns.Contains("Prepayment"))
                fields.Add(new FieldMetadata("Ledger", "Prepayment", "Prepayment", FieldType.Boolean));

            // Creditor No_ is a Text field, so a matching column becomes a plain text field with
            // no summary method.
            if (columns.Contains("Creditor No_"))
                fields.Add(new FieldMetadata("Ledger", "Creditor No_", "Creditor number", FieldType.Text));

            // Payment Reference is checked on its own, independent of Creditor No_; either can be
            // present without the other.
            if (columns.Contains("Payment Reference"))
                fields.Add(new FieldMetadata("Ledger", "Payment Reference", "Payment reference", FieldType.Text));

            // Payment Method Code is likewise a Text field, added only when the column exists.
            if (columns.Contains("Payment Method Code"))
                fields.Add(new FieldMetadata("Ledger", "Payment Method Code", "Payment method code", FieldType.Text));

            // The column name here, with underscores, is different from the always-present
            // "Applies-to Doc_ No_" above, so both can appear.
            if (columns.Contains("Applies-to Ext_ Doc_ No_"))
                fields.Add(new FieldMetadata("Ledger", "Applies-to Ext_ Doc_ No_", "Applies to external document number", FieldType.Text));

            // Recipient Bank Account and Message to Recipient are checked separately, so a table
            // may expose one without the other.
            if (columns.Contains("Recipient Bank Account"))
                fields.Add(new FieldMetadata("Ledger", "Recipient Bank Account", "Recipient bank account", FieldType.Text));

            if (columns.Contains("Message to Recipient"))
                fields.Add(new FieldMetadata("Ledger", "Message to Recipient", "Message to recipient", FieldType.Text));

            // Exported to Payment File is typed Boolean, like Prepayment, rather than Text.
            if (columns.Contains("Exported to Payment File"))
                fields.Add(new FieldMetadata("Ledger", "Exported to Payment File", "Exported to payment file", FieldType.Boolean));

            // Dimension Set ID is optional, unlike the Global Dimension codes in the fixed list.
            // When present, it is a Number field carrying the same Sum summary as the other
            // numbers.
            if (columns.Contains("Dimension Set ID"))
                fields.Add(new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Number)
                {
                    SummaryMethod = SummaryMethod.Sum.ToString(),
                });

            // The 1099 code and amount are tested independently. A table with only "IRS 1099
            // Amount" yields the amount field without the code field.
            if (columns.Contains("IRS 1099 Code"))
                fields.Add(new FieldMetadata("Ledger", "IRS 1099 Code", "1099 code", FieldType.Text));

            if (columns.Contains("IRS 1099 Amount"))
                fields.Add(new FieldMetadata("Ledger", "IRS 1099 Amount", "1099 amount", FieldType.Amount));

            // Returns the finished list in a completed task; nothing here runs asynchronously.
            // Appended fields follow the order of the checks above.
            return Task.FromResult(fields);
        }
    }
}
