/*
 * Describes posted sales credit memo data as a set of joinable tables and the fields a caller can
 * read from them. GetTables starts from the credit memo header table, aliased CreditMemos. It adds
 * a per-document total of the memo lines joined on the document number, then one table per
 * dimension joined on Dimension Set ID. GetFields lists the header columns, the four totalled line
 * columns, and a Code and Name field for each dimension. Both methods call GetDimensions with the
 * same arguments, so their aliases line up only while it returns the same keys for both calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

/// <summary>
/// Holds no state of its own; every call rebuilds its lists from the arguments and from whatever
/// GetDimensions returns, so the class can be shared freely between calls for different companies.
/// </summary>
public class SalesCreditMemo : BaseEntity
{
    /// <summary>
    /// Builds a fresh list on each call with the header table first, then Lines, then one table per
    /// dimension in the order the dictionary enumerates them. Every later table names CreditMemos
    /// as its parent, so the header entry is the root they all join to.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        List<TableMetadata> tables = new List<TableMetadata>();
        // The table name keeps the literal "{Company}" placeholder rather than the company
        // argument. The alias CreditMemos is the name the other tables use as their parent and the
        // table name used by every header field in GetFields, so renaming it means changing all of
        // those together.
        tables.Add(new TableMetadata("{Company}$Sales Cr_Memo Header") { Alias = "CreditMemos" });
        // The Lines table is not a raw table but the grouped query from GetLineScript, aliased
        // Lines and joined to CreditMemos by pairing the query's DocumentNumber column with the
        // header's No_ column. Because the query groups by document, each header row meets at most
        // one Lines row, so the join does not repeat header rows once per line.
        tables.Add(new TableMetadata(GetLineScript(), "Lines", "CreditMemos", JoinMethod.FULL, new string[2] { "DocumentNumber", "No_" }));
        
        // Fetched again here and again in GetFields, so a dimension source that is slow or changes
        // between calls affects both lists. Each key becomes a table alias, and each value is used
        // only as a label in GetFields.
        var dimensions = GetDimensions(company, service, credentials);

        // With an empty dictionary the method returns just the header and Lines tables.
        if (dimensions.Count > 0)
        {
            foreach (var dim in dimensions)
            {
                // Each dimension table gets its SQL from GetDimensionSql for that key and uses the
                // key itself as its alias. It joins to CreditMemos with Dimension Set ID on both
                // sides, so two dimension keys that are equal would produce two tables with the
                // same alias.
                tables.Add(new TableMetadata(GetDimensionSql(dim.Key), dim.Key, "CreditMemos", JoinMethod.FULL, new string[2] { "Dimension Set ID", "Dimension Set ID" }));
            }
        }

        // The caller receives the list in the order built above, header first.
        return tables; 
    }
    /// <summary>
    /// Totals the memo lines per document: quantity, amount, amount including VAT and line discount
    /// amount are each summed over all lines sharing a Document No_. For example, lines with Amount
    /// 100 and 50 on one memo give a single row with Amount 150. Line columns not listed here
    /// cannot be reached through the Lines table.
    /// </summary>
    private static string GetLineScript()
    {
        // The output column names DocumentNumber, Quantity, Amount, AmountIncludingVat and
        // LineDiscountAmount must stay as they are. DocumentNumber is the join key in GetTables,
        // and the other four are the column names of the Lines fields in GetFields. The table name
        // uses the same "{Company}" placeholder as the header.
        return "select [Document No_] as DocumentNumber, sum([Quantity]) as Quantity, sum([Amount]) as Amount, sum([Amount Including VAT]) as AmountIncludingVat, sum([Line Discount Amount]) as LineDiscountAmount from [{Company}$Sales Cr_Memo Line] group by [Document No_]";
    }
    /// <summary>
    /// The first argument of each FieldMetadata is a table alias from GetTables, the second a
    /// column of that table, the third the label shown to users and the fourth the field type. A
    /// field whose alias has no matching table in GetTables would point at nothing.
    /// </summary>
    public override List<FieldMetadata>  GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Column names are written exactly as they are stored, for example "Payment Discount _",
        // whose label shows a percent sign. SummaryMethod is set to the name of SummaryMethod.NONE
        // on the numeric fields that are identifiers, counts or rates, such as Dimension Set ID,
        // Cust_ Ledger Entry No_ and No_ Printed; every other field keeps whatever FieldMetadata
        // sets by default. The ListSelection fields carry their numeric codes with labels:
        // Applies-to Doc_ Type uses 1 to 6 and Bal_ Account Type uses 0 to 6. Electronic Document
        // Status is a ListSelection given no items here. The four Lines fields at the end name the
        // aliased totals from GetLineScript, not the raw line columns.
        List<FieldMetadata> fields = new List<FieldMetadata>
        { 
            new FieldMetadata("CreditMemos", "No_", "Credit memo number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Customer No_", "Sell to customer number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Name", "Bill to name", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Name 2", "Bill to name 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Address", "Bill to address line 1", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Address 2", "Bill to address line 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to City", "Bill to city", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Contact", "Bill to contact", FieldType.Text),
            new FieldMetadata("CreditMemos", "Your Reference", "Your reference", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Code", "Ship to code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Name", "Ship to name", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Name 2", "Ship to name 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Address", "Ship to address line 1", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Address 2", "Ship to address line 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to City", "Ship to city", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Contact", "Ship to contact", FieldType.Text),
            new FieldMetadata("CreditMemos", "Posting Date", "Posting date", FieldType.Date),
            new FieldMetadata("CreditMemos", "Shipment Date", "Shipment date", FieldType.Date),
            new FieldMetadata("CreditMemos", "Posting Description", "Posting description", FieldType.Text),
            new FieldMetadata("CreditMemos", "Payment Terms Code", "Payment terms code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Due Date", "Due date", FieldType.Date),
            new FieldMetadata("CreditMemos", "Payment Discount _", "Payment discount %", FieldType.Percentage) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.NONE) },
            new FieldMetadata("CreditMemos", "Pmt_ Discount Date", "Payment discount date", FieldType.Date),
            new FieldMetadata("CreditMemos", "Shipment Method Code", "Shipment method code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Location Code", "Location", FieldType.Text),
            new FieldMetadata("CreditMemos", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
            new FieldMetadata("CreditMemos", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Customer Posting Group", "Customer posting group", FieldType.Text),
            new FieldMetadata("CreditMemos", "Currency Code", "Currency code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Currency Factor", "Exchange rate", FieldType.Decimal),
            new FieldMetadata("CreditMemos", "Customer Price Group", "Customer price group", FieldType.Text),
            new FieldMetadata("CreditMemos", "Prices Including VAT", "Prices include tax", FieldType.Amount),
            new FieldMetadata("CreditMemos", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Customer Disc_ Group", "Customer discount group", FieldType.Text),
            new FieldMetadata("CreditMemos", "Language Code", "Language code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Salesperson Code", "Salesperson code", FieldType.Text),
            new FieldMetadata("CreditMemos", "No_ Printed", "Number of times printed", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.NONE) },
            new FieldMetadata("CreditMemos", "On Hold", "On hold", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "Applies-to Doc_ Type", "Applies to document type", FieldType.ListSelection) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"), new FieldListItemMetadata(6, "Refund") } },
            new FieldMetadata("CreditMemos", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bal_ Account No_", "Balance account number", FieldType.Text),
            new FieldMetadata("CreditMemos", "VAT Registration No_", "Tax registration number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Reason Code", "Reason code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
            new FieldMetadata("CreditMemos", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "Transaction Type", "Transaction type", FieldType.Text),
            new FieldMetadata("CreditMemos", "Transport Method", "Transport method", FieldType.Text),
            new FieldMetadata("CreditMemos", "VAT Country_Region Code", "Tax country/region code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Customer Name", "Sell to customer name", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Customer Name 2", "Sell to customer name 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Address", "Sell to address line 1", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Address 2", "Sell to address line 2", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to City", "Sell to city", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Contact", "Sell to contact", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Post Code", "Bill to postal code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to County", "Bill to state", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Post Code", "Sell to postal code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to County", "Sell to state", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Country_Region Code", "Sell to country/region code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Post Code", "Ship to postal code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to County", "Ship to state", FieldType.Text),
            new FieldMetadata("CreditMemos", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bal_ Account Type", "Balance account type", FieldType.ListSelection) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Customer"), new FieldListItemMetadata(2, "Vendor"), new FieldListItemMetadata(3, "Bank account"), new FieldListItemMetadata(4, "Fixed asset"), new FieldListItemMetadata(5, "IC partner"), new FieldListItemMetadata(6, "Employee") } },
            new FieldMetadata("CreditMemos", "Exit Point", "Exit point", FieldType.Text),
            new FieldMetadata("CreditMemos", "Correction", "Correction", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "Document Date", "Document date", FieldType.Date),
            new FieldMetadata("CreditMemos", "External Document No_", "External document number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Area", "Area", FieldType.Text),
            new FieldMetadata("CreditMemos", "Transaction Specification", "Transaction specification", FieldType.Text),
            new FieldMetadata("CreditMemos", "Payment Method Code", "Payment method code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Pre-Assigned No_", "Pre-assigned number", FieldType.Text),
            new FieldMetadata("CreditMemos", "User ID", "User ID", FieldType.Text),
            new FieldMetadata("CreditMemos", "Source Code", "Source code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Tax Area Code", "Tax area code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Tax Liable", "Tax liable", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
            new FieldMetadata("CreditMemos", "VAT Base Discount _", "Tax base discount %", FieldType.Percentage),
            new FieldMetadata("CreditMemos", "Prepayment Credit Memo", "Prepayment credit memo", FieldType.Text),
            new FieldMetadata("CreditMemos", "Prepayment Order No_", "Prepayment order number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Dimension Set ID", "Dimension set ID", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.NONE) },
            new FieldMetadata("CreditMemos", "Document Exchange Identifier", "Document exchange identifier", FieldType.Text),
            new FieldMetadata("CreditMemos", "Document Exchange Status", "Document exchange status", FieldType.Text),
            new FieldMetadata("CreditMemos", "Doc_ Exch_ Original Identifier", "Document exchange original identifier", FieldType.Text),
            new FieldMetadata("CreditMemos", "Cust_ Ledger Entry No_", "Customer ledger entry number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.NONE) },
            new FieldMetadata("CreditMemos", "Campaign No_", "Campaign number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Sell-to Contact No_", "Sell to contact number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Bill-to Contact No_", "Bill to contact number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Opportunity No_", "Opportunity number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Responsibility Center", "Responsibility center", FieldType.Text),
            new FieldMetadata("CreditMemos", "Return Order No_", "Return order number", FieldType.Text),
            new FieldMetadata("CreditMemos", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "Get Return Receipt Used", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Id", "ID", FieldType.Guid),
            new FieldMetadata("CreditMemos", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.Text),
            new FieldMetadata("CreditMemos", "Tax Exemption No_", "Tax exemption number", FieldType.Text),
            new FieldMetadata("CreditMemos", "STE Transaction ID", "STE transaction ID", FieldType.Text),
            new FieldMetadata("CreditMemos", "Electronic Document Sent", "Electronic document sent", FieldType.Boolean),
            new FieldMetadata("CreditMemos", "No_ of E-Documents Sent", "Number of e-documents sent", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.NONE) },
            new FieldMetadata("CreditMemos", "Original String", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Digital Stamp SAT", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Certificate Serial No_", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Signed Document XML", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Digital Stamp PAC", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Electronic Document Status", "", FieldType.ListSelection),
            new FieldMetadata("CreditMemos", "Date_Time Stamped", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Date_Time Sent", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Date_Time Canceled", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Error Code", "Error code", FieldType.Text),
            new FieldMetadata("CreditMemos", "Error Description", "Error description", FieldType.Text),
            new FieldMetadata("CreditMemos", "PAC Web Service Name", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Fiscal Invoice Number PAC", "", FieldType.Text),
            new FieldMetadata("CreditMemos", "Date_Time First Req_ Sent", "", FieldType.Text),
            new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal),
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Amount),
            new FieldMetadata("Lines", "AmountIncludingVat", "Amount including tax", FieldType.Amount),
            new FieldMetadata("Lines", "LineDiscountAmount", "Discount amount", FieldType.Amount)
        };
        
        //add all dimensions
        var dimensions = GetDimensions(company, service, credentials);

        // Adds two fields for each dimension on the table aliased by the dimension key, labelled
        // from the dictionary value. For example, a key DEPT with value Department yields
        // "Department code" and "Department name", both read from the table aliased DEPT in
        // GetTables.
        foreach (var dim in dimensions)
        {
            // The column names Code and Name are the same for every dimension, so the field's
            // table alias is what keeps one dimension's values apart from another's.
            fields.Add(new FieldMetadata(dim.Key, "Code", dim.Value + " code", FieldType.Text));
            fields.Add(new FieldMetadata(dim.Key, "Name", dim.Value + " name", FieldType.Text));
        }
        
        // The list holds the header fields first, then the four Lines fields, then two fields per
        // dimension. With no dimensions it holds only the fixed header and Lines entries.
        return fields;
    }
}
