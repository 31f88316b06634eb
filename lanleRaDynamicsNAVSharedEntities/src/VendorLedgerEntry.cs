/*
 * Describes a vendor ledger entry source as metadata for a query layer: one base table, plus one
 * left-outer-joined table per dimension, plus a catalogue of columns with display labels, types
 * and, for coded columns, value lists. GetTables and GetFields each ask the inherited
 * GetDimensions for the pairs that belong to the same company, service and credentials. The key of
 * each pair becomes both a joined table's alias and the table alias of that dimension's two
 * fields, so the two methods must see the same keys for every dimension field to resolve to a
 * joined table. The class declares no state of its own, and every call rebuilds its lists from
 * scratch. All fixed fields point at the "Ledger" alias that GetTables gives the base table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using lanleRa.Microservice.Shared.Response;

using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Supplies the vendor ledger's tables and fields by overriding two BaseEntity methods. Callers
    /// get plain lists back, and the entity keeps nothing from one call to the next.
    /// </summary>
    public class VendorLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Parameterless constructor with an empty body, so building an instance does nothing
        /// beyond the implicit base construction.
        /// </summary>
        public VendorLedgerEntry()
        {
        }

        /// <summary>
        /// Builds the table list as the ledger table followed by one joined table per dimension.
        /// Here company, service and credentials are only forwarded to GetDimensions; none of them
        /// is written into the table name.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // The base table name is a verbatim literal that carries a "{Company}" token. Nothing
            // in this method substitutes that token, so it stays in the metadata exactly as
            // written.
            var tables = new List<TableMetadata>
            {
                new TableMetadata(@"{Company}$Vendor Ledger Entry")
                {
                    // Every fixed field in GetFields and every dimension join below names the
                    // table "Ledger". Renaming the alias here without changing all of those
                    // references would leave fields and joins pointing at an alias that no table
                    // has.
                    Alias = "Ledger",
                },
            };

            // Each pair's Key is used twice: as the argument to GetDimensionSql and as the alias
            // of the joined table. GetFields builds its dimension fields from its own call, so
            // both calls must return the same keys.
            var dimensions = GetDimensions(company, service, credentials);

            // When there are no dimensions, the method returns a one-element list that holds only
            // the ledger table.
            if (dimensions.Count > 0)
            {
                // Adds one join per dimension pair, in the order GetDimensions enumerates them,
                // after the ledger table.
                foreach (var d in dimensions)
                {
                    // The joined table takes its source from GetDimensionSql for this key and is
                    // aliased by the key itself. It is attached to "Ledger" by a left outer join
                    // whose two column names are both "Dimension Set ID", one for each side.
                    // Because the join is left outer, a ledger row whose dimension set has no
                    // matching row for this dimension is still returned, with that dimension's
                    // columns empty, instead of being dropped. For example, three dimension pairs
                    // yield a list of four tables: ledger first, then three joins.
                    tables.Add(new TableMetadata(GetDimensionSql(d.Key), d.Key, "Ledger", JoinMethod.LeftOuter, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // Ledger table first, then dimension joins in enumeration order; every join names
            // "Ledger" as the table it hangs from.
            return tables;
        }

        /// <summary>
        /// Returns the fixed ledger columns followed by a Code and a Name field for each dimension.
        /// The table aliases used here must match the ones GetTables declares: "Ledger" for the
        /// fixed fields and each dimension key for the added ones.
        /// </summary>
        public override List<FieldMetadata> GetFields(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // Each fieldName follows the database column spelling, where a period appears as an
            // underscore, as the pairing of "Inv_ Discount (LCY)" with the label "Inv. discount
            // amount" shows. The fieldAlias is the label shown to users. Every field here has
            // filterOnly false. The three List fields carry ListItems that map stored integer
            // codes to labels. The two document type lists cover codes 1 to 6 and have no item for
            // 0, while the balancing account type list runs from 0 to 6. The list order is the
            // order in which fields are returned.
            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Entry No_",
                     fieldAlias: "Entry number",
                     fieldType: FieldType.Int,
                     filterOnly: false)
                {
                    // Enum.GetName turns SummaryMethod.None into the string "None", because the
                    // metadata stores the summary method as text. Every Int field in this list
                    // gets this setting: entry number, transaction number, both reversal entry
                    // numbers and dimension set ID. These are identifiers, so totalling them would
                    // mean nothing. The remaining fields leave SummaryMethod at whatever
                    // FieldMetadata sets by default.
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Vendor No_",
                     fieldAlias: "Vendor number",
                     fieldType: FieldType.String,
                     filterOnly: false)
                {
                },
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Posting Date",
                     fieldAlias: "Posting date",
                     fieldType: FieldType.Date,
                     filterOnly: false)
                {
                },
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Document Type",
                     fieldAlias: "Document type",
                     fieldType: FieldType.List,
                     filterOnly: false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund"),
                    },
                },
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Document No_",
                     fieldAlias: "Document number",
                     fieldType: FieldType.String,
                     filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Description",
                fieldAlias: "Description",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                     tableAlias: "Ledger",
                     fieldName: "Currency Code",
                     fieldAlias: "Currency code",
                     fieldType: FieldType.String,
                     filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Purchase (LCY)",
                fieldAlias: "Purchase amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Inv_ Discount (LCY)",
                fieldAlias: "Inv. discount amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                tableAlias: "Ledger",
                fieldName: "Buy-from Vendor No_",
                fieldAlias: "Buy from vendor number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                tableAlias: "Ledger",
                fieldName: "Vendor Posting Group",
                fieldAlias: "Vendor posting group",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Global Dimension 1 Code",
                fieldAlias: "Global dimension code 1",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Global Dimension 2 Code",
                fieldAlias: "Global dimension code 2",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Purchaser Code",
                fieldAlias: "Purchaser code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "User ID",
                fieldAlias: "User ID",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Source Code",
                fieldAlias: "Source code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "On Hold",
                    fieldAlias: "On hold",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Applies-to Doc_ Type",
                    fieldAlias: "Applies to document type",
                    fieldType: FieldType.List,
                    filterOnly: false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund"),
                    },
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Applies-to Doc_ No_",
                    fieldAlias: "Applies to document number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Open",
                    fieldAlias: "Open",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Due Date",
                    fieldAlias: "Due date",
                    fieldType: FieldType.Date,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Pmt_ Discount Date",
                    fieldAlias: "Payment discount date",
                    fieldType: FieldType.Date,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Original Pmt_ Disc_ Possible",
                    fieldAlias: "Original payment discount possible",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Pmt_ Disc_ Rcd_(LCY)",
                    fieldAlias: "Payment discount received",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Positive",
                    fieldAlias: "Positive",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Closed by Entry No_",
                    fieldAlias: "Closed by entry number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Closed at Date",
                    fieldAlias: "Closed at date",
                    fieldType: FieldType.Date,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Closed by Amount",
                    fieldAlias: "Closed by amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Applies-to ID",
                    fieldAlias: "Applies to ID",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Journal Batch Name",
                    fieldAlias: "Journal batch name",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Reason Code",
                    fieldAlias: "Reason code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Bal_ Account Type",
                    fieldAlias: "Bal. account type",
                    fieldType: FieldType.List,
                    filterOnly: false)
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
                    },
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Bal_ Account No_",
                    fieldAlias: "Balance account number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Transaction No_",
                    fieldAlias: "Transaction number",
                    fieldType: FieldType.Int,
                    filterOnly: false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Closed by Amount (LCY)",
                    fieldAlias: "Closed by amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Document Date",
                    fieldAlias: "Document date",
                    fieldType: FieldType.Date,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "External Document No_",
                    fieldAlias: "External document number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Closed by Currency Code",
                fieldAlias: "Closed by currency code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Closed by Currency Amount",
                fieldAlias: "Closed by currency amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Adjusted Currency Factor",
                fieldAlias: "Adjusted exchange rate",
                    fieldType: FieldType.Decimal,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Original Currency Factor",
                fieldAlias: "Original exchange rate",
                    fieldType: FieldType.Decimal,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Remaining Pmt_ Disc_ Possible",
                    fieldAlias: "Remaining payment discount possible",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Pmt_ Disc_ Tolerance Date",
                    fieldAlias: "Payment discount tolerance date",
                    fieldType: FieldType.Date,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Max_ Payment Tolerance",
                    fieldAlias: "Maximum payment tolerance",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Accepted Payment Tolerance",
                fieldAlias: "Accepted payment tolerance",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                fieldName: "Accepted Pmt_ Disc_ Tolerance",
                fieldAlias: "Accepted payment discount tolerance",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Pmt_ Tolerance (LCY)",
                    fieldAlias: "Payment tolerance",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Amount to Apply",
                    fieldAlias: "Amount to apply",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "IC Partner Code",
                    fieldAlias: "IC partner code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Applying Entry",
                    fieldAlias: "Applying entry",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Reversed",
                    fieldAlias: "Reversed",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Reversed by Entry No_",
                    fieldAlias: "Reversed by entry number",
                    fieldType: FieldType.Int,
                    filterOnly: false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Reversed Entry No_",
                    fieldAlias: "Reversed entry number",
                    fieldType: FieldType.Int,
                    filterOnly: false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Prepayment",
                    fieldAlias: "Prepayment",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Creditor No_",
                    fieldAlias: "Creditor number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Payment Reference",
                    fieldAlias: "Payment reference",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Payment Method Code",
                    fieldAlias: "Payment method code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Applies-to Ext_ Doc_ No_",
                    fieldAlias: "Applies to external document number",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Recipient Bank Account",
                    fieldAlias: "Recipient bank account",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Message to Recipient",
                    fieldAlias: "Message to recipient",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Exported to Payment File",
                    fieldAlias: "Exported to payment file",
                    fieldType: FieldType.Boolean,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "Dimension Set ID",
                    fieldAlias: "Dimension set ID",
                    fieldType: FieldType.Int,
                    filterOnly: false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "IRS 1099 Code",
                    fieldAlias: "1099 code",
                    fieldType: FieldType.String,
                    filterOnly: false)
                {
                },
                new FieldMetadata(
                    tableAlias: "Ledger",
                    fieldName: "IRS 1099 Amount",
                    fieldAlias: "1099 amount",
                    fieldType: FieldType.Currency,
                    filterOnly: false)
                {
                },
            };

            // Calls GetDimensions a second time with the same arguments as GetTables. The keys
            // must agree with that earlier call, or the fields added below would name aliases that
            // have no joined table.
            var dimensions = GetDimensions(company, service, credentials);

            // With no dimension pairs the loop adds nothing, and only the fixed ledger fields are
            // returned. Otherwise each pair appends exactly two fields, Code and then Name, so
            // dimension fields follow the fixed list in enumeration order.
            foreach (var d in dimensions)
            {
                // The Code column is read from the joined dimension table under the pair's key,
                // and its label is the pair's Value with " code" appended. For example, a pair
                // with key "D1" and value "Department" adds the field "Code" on alias "D1",
                // labelled "Department code". The SummaryMethod is left at the FieldMetadata
                // default.
                fields.Add(new FieldMetadata(
                     tableAlias: d.Key,
                     fieldName: "Code",
                    fieldAlias: d.Value + " code",
                     fieldType: FieldType.String,
                     filterOnly: false));

                // The Name column uses the same key as its table alias and the same Value-based
                // label scheme, so the "Department" pair from the example above adds the field
                // "Name" on alias "D1", labelled "Department name".
                fields.Add(new FieldMetadata(
                     tableAlias: d.Key,
                     fieldName: "Name",
                    fieldAlias: d.Value + " name",
                     fieldType: FieldType.String,
                     filterOnly: false));
            }

            // The returned list has the 64 fixed fields plus two per dimension. With three
            // dimension pairs that gives 70 fields, matching the four tables GetTables returns for
            // the same pairs.
            return fields;
        }
    }
}
