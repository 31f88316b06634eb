/*
 * Describes the posted purchase credit memo header for a query layer as table and field metadata,
 * with each dimension set up as its own joined table. GetTables returns the header table under the
 * alias "CreditMemos" plus one left-joined table per dimension. GetFields returns the header
 * columns tagged with that same alias plus a Code and a Name field for each dimension. Both
 * methods call the inherited GetDimensions on their own, so the dimension aliases on the tables
 * and on the fields only match while both calls see the same dimension set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Adds no state of its own: each override rebuilds its list on every call from the company,
    /// service and credentials passed in, so results are never cached between calls.
    /// </summary>
    public class PurchaseCreditMemo : BaseEntity
    {
        #region [ Override Methods ]

        /// <summary>
        /// Builds the header table first, then one entry per dimension returned by GetDimensions.
        /// The header's Alias is the name that every dimension join and every header field refers
        /// to.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // The table name is an ordinary string, not an interpolated one, so the {Company}
            // token stays in the text as written and the company argument is not placed into it
            // here.
            List<TableMetadata> tables = new()
            {
                new TableMetadata("{Company}$Purch_ Cr_ Memo Hdr_") {Alias = "CreditMemos"}
            };

            // Each dimension entry's Key serves both as the input to GetDimensionSql and as the
            // joined table's alias, and GetFields uses the same Key as the table name for that
            // dimension's fields.
            var dimensions = GetDimensions(company, service, credentials);

            // With no dimensions the result holds only the header table, and every field GetFields
            // builds then refers to "CreditMemos".
            if (dimensions.Count > 0)
            {
                foreach (var item in dimensions)
                {
                    // Each dimension table is tied to "CreditMemos" by a left join that pairs
                    // "Dimension Set ID" with "Dimension Set ID". Because the join is left, a
                    // credit memo still appears when its dimension set has no row for that
                    // dimension. For example, three dimensions give four tables in all: the header
                    // and three joins.
                    tables.Add(new TableMetadata(GetDimensionSql(item.Key), item.Key, "CreditMemos", JoinMethod.Left,
                        new[] {"Dimension Set ID", "Dimension Set ID"}));
                }
            }

            // Order matters to anyone reading by position: the header table always comes first,
            // and the dimension tables follow in the order GetDimensions enumerates them.
            return tables;
        }

        /// <summary>
        /// Returns a fixed list of header columns, then two columns for each dimension. In each
        /// entry the first argument is the table alias, the second the column name as stored, and
        /// the third the label shown to users.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // Every header field names "CreditMemos", so it must stay equal to the Alias set in
            // GetTables. Column names keep the stored spelling while labels carry the readable
            // form, e.g. "Payment Discount _" is labelled "Payment discount %". Numeric fields
            // marked Average store the enum member's name through nameof, so SummaryMethod holds
            // the string "Average". The two Enum fields map stored integers to labels: under
            // "Applies-to Doc_ Type" a stored 3 shows "Credit memo", and its list starts at 1 with
            // six items. "Bal_ Account Type" starts at 0 with seven items, so a stored 0 shows
            // "G/L account".
            List<FieldMetadata> fields = new()
            {
                new FieldMetadata("CreditMemos", "No_", "Credit memo number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Name", "Pay to name", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Name 2", "Pay to name 2", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Address", "Pay to address line 1", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Address 2", "Pay to address line 2", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to City", "Pay to city", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Contact", "Pay to contact", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Your Reference", "Your reference", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Code", "Ship to code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Name", "Ship to name", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Name 2", "Ship to name 2", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Address", "Ship to address line 1", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to City", "Ship to city", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Contact", "Ship to contact", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Posting Date", "Posting date", FieldType.Date, false),
                new FieldMetadata("CreditMemos", "Expected Receipt Date", "Expected receipt date", FieldType.Date,
                    false),
                new FieldMetadata("CreditMemos", "Posting Description", "Posting description", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Due Date", "Due date", FieldType.Date, false),
                new FieldMetadata("CreditMemos", "Payment Discount _", "Payment discount %", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Average)
                },
                new FieldMetadata("CreditMemos", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
                new FieldMetadata("CreditMemos", "Shipment Method Code", "Shipment method code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Shortcut Dimension 1 Code", "Shortcut dimension code 1",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Shortcut Dimension 2 Code", "Shortcut dimension code 2",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Vendor Posting Group", "Vendor posting group", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Currency Factor", "Exchange rate", FieldType.Number, false),
                new FieldMetadata("CreditMemos", "Prices Including VAT", "Prices include tax", FieldType.Boolean,
                    false),
                new FieldMetadata("CreditMemos", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Language Code", "Language code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Purchaser Code", "Purchaser code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "No_ Printed", "Number of times printed", FieldType.Integer, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Average)
                },
                new FieldMetadata("CreditMemos", "On Hold", "On hold", FieldType.Boolean, false),
                new FieldMetadata("CreditMemos", "Applies-to Doc_ Type", "Applies to document type", FieldType.Enum,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund")
                    }
                },
                new FieldMetadata("CreditMemos", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Bal_ Account No_", "Balance account number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Vendor Cr_ Memo No_", "Vendor credit memo number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "VAT Registration No_", "Tax registration number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Sell-to Customer No_", "Sell to customer", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Reason Code", "Reason code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Gen_ Bus_ Posting Group", "General business posting group",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "VAT Country_Region Code", "Tax country/region code", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from Vendor Name", "Buy from vendor name", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from Vendor Name 2", "Buy from vendor name 2", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from Address", "Buy from address line 1", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from Address 2", "Buy from address line 2", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from City", "Buy from city", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Buy-from Contact", "Buy from contact", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Post Code", "Pay to postal code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to County", "Pay to state", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pay-to Country_Region Code", "Pay to country/region code",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Buy-from Post Code", "Buy from postal code", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Buy-from County", "Buy from state", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Buy-from Country_Region Code", "Buy from country/region code",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Post Code", "Ship to postal code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to County", "Ship to state", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to Country_Region Code", "Ship to country/region code",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Bal_ Account Type", "Balance account type", FieldType.Enum, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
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
                new FieldMetadata("CreditMemos", "Order Address Code", "Order address code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Entry Point", "Entry point", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Correction", "Correction", FieldType.Boolean, false),
                new FieldMetadata("CreditMemos", "Document Date", "Document date", FieldType.Date, false),
                new FieldMetadata("CreditMemos", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Transaction Specification", "Transaction specification",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Payment Method Code", "Payment method code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Pre-Assigned No_", "Pre-assigned number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "User ID", "User ID", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Source Code", "Source code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("CreditMemos", "VAT Bus_ Posting Group", "Tax business posting group",
                    FieldType.Text, false),
                new FieldMetadata("CreditMemos", "VAT Base Discount _", "Tax base discount %", FieldType.Decimal,
                    false)
                {
                    SummaryMethod = nameof(SummaryMethod.Average)
                },
                new FieldMetadata("CreditMemos", "Prepayment Credit Memo", "Prepayment credit memo", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Prepayment Order No_", "Prepayment order number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Average)
                },
                new FieldMetadata("CreditMemos", "Vendor Ledger Entry No_", "Vendor ledger entry number",
                    FieldType.Integer, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Average)
                },
                new FieldMetadata("CreditMemos", "Campaign No_", "Campaign number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Buy-from Contact No_", "Buy from contact number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Pay-to Contact No_", "Pay to contact number", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Responsibility Center", "Responsibility center", FieldType.Text,
                    false),
                new FieldMetadata("CreditMemos", "Return Order No_", "Return order number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Tax Exemption No_", "Tax exemption number", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Provincial Tax Area Code", "", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "STE Transaction ID", "STE transaction ID", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "IRS 1099 Code", "1099 code", FieldType.Text, false),
                new FieldMetadata("CreditMemos", "Fiscal Invoice Number PAC", "", FieldType.Text, false)
            };

            // This is a second, separate call to GetDimensions. The fields below only line up with
            // the joined tables from GetTables if this call returns the same keys as the call made
            // there.
            var dimensions = GetDimensions(company, service, credentials);

            // An empty dimension set adds nothing here, leaving only the header fields. Each
            // dimension adds exactly two fields, so n dimensions add 2n entries after the header
            // list.
            foreach (var item in dimensions)
            {
                // The field's table is the dimension's Key, which is the alias its join got in
                // GetTables. The label is built from the entry's Value. For example, an entry with
                // Value "Department" yields the label "Department code" on column "Code".
                fields.Add(new FieldMetadata(item.Key, "Code", $"{item.Value} code", FieldType.Text, false));

                // This is the same Key with column "Name", so the example above also gets
                // "Department name". The Code and Name pair always appears in this order for each
                // dimension.
                fields.Add(new FieldMetadata(item.Key, "Name", $"{item.Value} name", FieldType.Text, false));
            }

            // The header columns come first in declaration order, and the dimension pairs follow
            // in enumeration order. Callers that pair fields with tables should match them by
            // table alias, not by position.
            return fields;
        }

        #endregion
    }
}
