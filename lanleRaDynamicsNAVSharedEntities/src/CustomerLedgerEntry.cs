/*
 * Describes the customer ledger entry data set to a caller that reports on it. GetTables and
 * GetFields both build metadata from scratch on each call, with no shared state. The ledger table,
 * aliased Ledger, is the root of the table list, and the Customer and Salesperson tables are
 * left-joined to it. Both methods also call GetDimensions and add one extra joined table and two
 * fields for each dimension returned. The dimension tables from GetTables and the dimension fields
 * from GetFields line up only while both calls return the same keys.
 */
namespace lanleRa.DynamicsNAV.Shared.Entities
{
    #region Imports

    using lanleRa.Microservice.Shared.Enums;
    using lanleRa.Microservice.Shared.Response;
    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Only the two metadata builders are overridden; GetDimensions and GetDimensionSql come from
    /// BaseEntity and are used as they stand.
    /// </summary>
    public class CustomerLedgerEntry : BaseEntity
    {
        #region Public Methods

        /// <summary>
        /// Return the tables metadata.
        /// </summary>
        /// <param name="company">The company selected</param>
        /// <param name="service">The service added.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The tables metadata.</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The table names keep the literal {Company} token instead of using the company
            // argument, so the real company name is not put in here. Every joined table names
            // Ledger as its parent and uses a left join. Because of this, a ledger entry with no
            // matching customer or salesperson still appears, with empty joined columns.
            var tablesMetadata = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Cust_ Ledger Entry"){Alias = "Ledger"},
                new TableMetadata("{Company}$Customer", "Ledger", JoinMethod.Left, "No_", "Customer No_"){Alias = "Customer"},
                new TableMetadata("{Company}$Salesperson_Purchaser", "Ledger", JoinMethod.Left, "Code", "Salesperson Code"){Alias = "Salesperson"}
            };

            // The same company, service and credentials are passed on to GetDimensions, so the set
            // of dimension tables depends on the connection the caller chose.
            var dimensions = GetDimensions(company, service, credentials);

            // With no dimensions, only the three base tables are returned. The loop below would
            // add nothing in that case anyway, so both paths give the same list.
            if (dimensions.Count <= 0)
                return tablesMetadata;

            // Each dimension becomes a left-joined table on the shared Dimension Set ID column, so
            // one ledger row can pick up a value from every dimension at once. The dimension key
            // is passed as the second argument, and GetFields uses that same key as the table name
            // for the dimension's Code and Name fields. For example, two dimensions give 3 + 2 = 5
            // tables.
            foreach (var dimension in dimensions)
                tablesMetadata.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Ledger", JoinMethod.Left, "Dimension Set ID", "Dimension Set ID"));

            // The list holds the three fixed tables first, then one table per dimension, in the
            // order GetDimensions enumerated them.
            return tablesMetadata;
        }

        /// <summary>
        /// Return the fields metadata.
        /// </summary>
        /// <param name="company">The company selected</param>
        /// <param name="service">The service added.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The fields metadata.</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry pairs a table alias from GetTables (Ledger, Customer or Salesperson) with
            // a column name and a display label. The first two fields, for example, read the
            // ledger's Entry No_ and Customer No_ columns. SummaryMethod is set to the name "None"
            // on entry numbers, Dimension Set ID, the count of e-documents sent, the two currency
            // factors and Closed by Currency Amount. These values are identifiers or rates, so
            // adding them up would give no useful figure. List fields map stored codes to labels.
            // The Document Type codes start at 1, while the Bal_ Account Type codes start at 0.
            // Several fields have an empty display label.
            var fieldsMetadata = new List<FieldMetadata>
            {
                new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Customer No_", "Customer", FieldType.Text, false),
                new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, false),
                new FieldMetadata("Ledger", "Document Type", "Document type", FieldType.List, false)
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
                new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Description", "Description", FieldType.Text, false),
                new FieldMetadata("Ledger", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Ledger", "Sales (LCY)", "Sales amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Profit (LCY)", "Profit amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Inv_ Discount (LCY)", "Discount amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Customer Posting Group", "Customer posting group", FieldType.Text, false),
                new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text, false),
                new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text, false),
                new FieldMetadata("Ledger", "Salesperson Code", "Salesperson code", FieldType.Text, false),
                new FieldMetadata("Ledger", "User ID", "User ID", FieldType.Text, false),
                new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.Text, false),
                new FieldMetadata("Ledger", "On Hold", "On hold", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Applies-to Doc_ Type", "Applies to document type", FieldType.List, false)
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
                new FieldMetadata("Ledger", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Open", "Open", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Due Date", "Due date", FieldType.Date, false),
                new FieldMetadata("Ledger", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
                new FieldMetadata("Ledger", "Original Pmt_ Disc_ Possible", "Original payment discount possible", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Pmt_ Disc_ Given (LCY)", "Payment discount given", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Positive", "Positive", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Closed by Entry No_", "Closed by entry number", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Closed at Date", "Closed at date", FieldType.Date, false),
                new FieldMetadata("Ledger", "Closed by Amount", "Closed by amount", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Applies-to ID", "Applies to ID", FieldType.Text, false),
                new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.Text, false),
                new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.Text, false),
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
                        new FieldListItemMetadata(6, "Employee"),
                    }
                },
                new FieldMetadata("Ledger", "Bal_ Account No_", "Balance account number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Transaction No_", "Transaction number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Closed by Amount (LCY)", "Closed by amount (local currency)", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date, false),
                new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Calculate Interest", "Calculate interest", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Closing Interest Calculated", "Closing interest calculated", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Closed by Currency Code", "Closed by currency code", FieldType.Text, false),
                new FieldMetadata("Ledger", "Closed by Currency Amount", "Closed by currency amount", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Adjusted Currency Factor", "Adjusted exchange rate", FieldType.Float, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Original Currency Factor", "Original exchange rate", FieldType.Float, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Remaining Pmt_ Disc_ Possible", "Remaining payment discount possible", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Pmt_ Disc_ Tolerance Date", "Payment discount tolerance date", FieldType.Date, false),
                new FieldMetadata("Ledger", "Max_ Payment Tolerance", "Maximum payment tolerance", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Last Issued Reminder Level", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Accepted Payment Tolerance", "Accepted payment tolerance", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Accepted Pmt_ Disc_ Tolerance", "Accepted payment discount tolerance", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Pmt_ Tolerance (LCY)", "Payment tolerance (local currency)", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "Amount to Apply", "Amount to apply", FieldType.Decimal, false),
                new FieldMetadata("Ledger", "IC Partner Code", "IC partner code", FieldType.Text, false),
                new FieldMetadata("Ledger", "Applying Entry", "Applying entry", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Reversed", "Reversed", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Reversed by Entry No_", "Reversed by entry number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Reversed Entry No_", "Reversed entry number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Prepayment", "Prepayment", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Payment Method Code", "Payment method code", FieldType.Text, false),
                new FieldMetadata("Ledger", "Applies-to Ext_ Doc_ No_", "Applies to external document number", FieldType.Text, false),
                new FieldMetadata("Ledger", "Recipient Bank Account", "Recipient bank account", FieldType.Text, false),
                new FieldMetadata("Ledger", "Message to Recipient", "Message to recipient", FieldType.Text, false),
                new FieldMetadata("Ledger", "Exported to Payment File", "Exported to payment file", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Direct Debit Mandate ID", "Direct debit mandate ID", FieldType.Text, false),
                new FieldMetadata("Ledger", "Tax Exemption No_", "Tax exemption number", FieldType.Text, false),
                new FieldMetadata("Ledger", "STE Transaction ID", "STE transaction ID", FieldType.Text, false),
                new FieldMetadata("Ledger", "Electronic Document Sent", "Electronic document sent", FieldType.YesNo, false),
                new FieldMetadata("Ledger", "No_ of E-Documents Sent", "Number of e-documents sent", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Ledger", "Original String", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Digital Stamp SAT", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Certificate Serial No_", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Digital Stamp PAC", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Electronic Document Status", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Date_Time Stamped", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Date_Time Sent", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Date_Time Canceled", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Error Code", "Error code", FieldType.Text, false),
                new FieldMetadata("Ledger", "Error Description", "Error description", FieldType.Text, false),
                new FieldMetadata("Ledger", "PAC Web Service Name", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Fiscal Invoice Number PAC", "", FieldType.Text, false),
                new FieldMetadata("Ledger", "Date_Time First Req_ Sent", "", FieldType.Text, false),
                new FieldMetadata("Customer", "Name", "Customer name", FieldType.Text, false),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, false)
            };

            // GetDimensions is called a second time here rather than reusing a result, so it must
            // return the same keys as in GetTables. Otherwise these fields would point at table
            // aliases that were never added.
            foreach (var dimension in GetDimensions(company, service, credentials))
            {
                // The display label is built from the dimension's value, while the key serves as
                // the table alias. For example, a dimension whose value is Department gives the
                // labels "Department code" and "Department name".
                fieldsMetadata.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code", FieldType.Text, false));
                // Code and Name are added as a pair, so the list grows by exactly two fields for
                // each dimension.
                fieldsMetadata.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name", FieldType.Text, false));            
            }

            // The returned list contains the fixed ledger, customer and salesperson fields,
            // followed by the dimension fields in the order they were enumerated.
            return fieldsMetadata;
        }
        #endregion
    }
}
