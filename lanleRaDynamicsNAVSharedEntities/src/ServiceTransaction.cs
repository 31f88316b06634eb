/*
 * Describes service documents as a reporting source by returning two lists of metadata: one names
 * the tables to read and how they join, the other names the columns that can be shown from them.
 * GetTables puts the service header first under the alias "Transactions", then a grouped query
 * over the service lines aliased "Lines", then one table per dimension entry, each joined back to
 * the header. GetFields refers to those same aliases, so a field resolves only when its table name
 * matches an alias GetTables produced. Neither method keeps state between calls, so they can be
 * called in either order.
 */
using lanleRa.Microservice.Shared.DB;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Inherits from BaseEntity and overrides its GetTables and GetFields. The class declares no
    /// fields of its own, and each call builds new lists from literals plus the result of
    /// GetDimensions. The company, service and credentials arguments are passed on only to
    /// GetDimensions. Every table name, SQL text and column name here is a fixed string. Adding a
    /// line total therefore means adding a sum with an alias to GetLineScript and a "Lines" field
    /// with that same alias to GetFields. Adding a header column needs only a "Transactions" field
    /// whose name matches the column.
    /// </summary>
    public class ServiceTransaction : BaseEntity
    {
        /// <summary>
        /// Builds the SQL for the "Lines" table, which is the service lines summed per document.
        /// </summary>
        private static string GetLineScript()
        {
            // Pre-aggregates the service lines to one row per document, grouped by [Document Type]
            // and [Document No_], so joining them to the header adds at most one row per header
            // and never multiplies the header fields. Every quantity and amount is summed across
            // the document's lines. For example, two lines with Amount 40 and 60 on order 1001
            // give one Lines row with Amount 100. The {Company} placeholder is left in the text
            // unreplaced, just like in the header table name.
            return "select [Document Type] as DocumentType, [Document No_] as DocumentNumber, sum([Quantity]) as Quantity, sum([Outstanding Quantity]) as OutstandingQuantity, sum([Qty_ to Invoice]) as QuantityToInvoice, sum([Qty_ to Ship]) as QuantityToShip, sum([Qty_ Shipped Not Invoiced]) as QuantityShippedNotInvoiced, sum([Quantity Shipped]) as QuantityShipped, sum([Quantity Invoiced]) as QuantityInvoiced, sum([Amount]) as Amount, sum([Amount Including VAT]) as AmountIncludingVat, sum([Outstanding Amount]) as OutstandingAmount, sum([Line Discount Amount]) as LineDiscountAmount from [{Company}$Service Line] group by [Document Type], [Document No_]";
        }

        /// <summary>
        /// Lists the sources to read. The service header comes first, aliased "Transactions". The
        /// summed service lines and one table per dimension are joined onto it.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The header entry is built with no parent alias, join method or join columns, unlike
            // every entry after it. The Lines entry passes SQL text in place of a table name. It
            // is joined LEFT, so a header with no service lines keeps its row and gets null sums.
            // The join array reads in pairs: the Lines column DocumentType matches the header's
            // Document Type, and DocumentNumber matches No_. Matching on both columns mirrors the
            // grouping in GetLineScript. Dropping the first pair would let a header pick up the
            // sums of a document of another type that has the same number.
            var values = new List<TableMetadata>()
            {
                new TableMetadata("{Company}$Service Header"){ Alias = "Transactions" },
                new TableMetadata(GetLineScript(), "Lines", "Transactions", JoinMethod.LEFT, new string[]{ "DocumentType", "Document Type", "DocumentNumber", "No_" })
            };

            // GetDimensions is called again in GetFields. The tables and fields describe the same
            // dimension set only as long as both calls return the same keys.
            var dimensions = GetDimensions(company, service, credentials);

            // When GetDimensions returns no entries, only the header and the aggregated lines are
            // read.
            if (dimensions.Count > 0)
            {
                // Each entry adds one table after the header and Lines, so the dimension tables
                // appear in the order this dictionary enumerates its entries. Only the key is used
                // here. The dictionary value is used solely by GetFields, to build labels, so
                // changing a value alters labels but not which tables are read or how they join.
                // Every dimension table joins to Transactions rather than to another dimension
                // table. Removing one dimension therefore leaves the joins of the others
                // unchanged.
                foreach (var dimension in dimensions)
                {
                    // Each dimension becomes its own table, aliased by the dimension's key and
                    // LEFT-joined to Transactions on "Dimension Set ID" on both sides. A header
                    // with no value for that dimension still appears, with that dimension's
                    // columns null. The key is used both as the SQL source (through
                    // GetDimensionSql) and as the alias, so GetFields must use the same key for
                    // that dimension's fields to resolve.
                    values.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Transactions", JoinMethod.LEFT, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // The list always holds the header and Lines entries, plus one more for each dimension
            // entry. For example, three entries from GetDimensions give five tables, and an empty
            // result gives two.
            return values;
        }

        /// <summary>
        /// Describes each column offered for reporting: its table alias, its source column or
        /// alias, its label, its data type and, where set, its summary method. The table names here
        /// must match the aliases set in GetTables. "Transactions" fields use the raw header column
        /// names, and "Lines" fields use the aliases from GetLineScript.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry gives the table alias, the column, the label and, when present, a
            // FieldType. Without a FieldType, the field keeps whatever the three-argument
            // constructor sets. List fields map each stored integer to a label, so a Document Type
            // of 1 shows as "Order". Applies-to Doc_ Type and Warning Status have no item for 0.
            // SummaryMethod is set, as the text of SummaryMethod.Sum, on six header fields only:
            // Payment Discount _, Currency Factor, No_ Printed, VAT Base Discount _, Dimension Set
            // ID and Priority. The eleven Lines fields read values that GetLineScript has already
            // summed per document.
            var values = new List<FieldMetadata>
            {
                new FieldMetadata("Transactions", "Document Type", "Document type", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo") } },
                new FieldMetadata("Transactions", "No_", "Document number"),
                new FieldMetadata("Transactions", "Customer No_", "Customer number"),
                new FieldMetadata("Transactions", "Bill-to Customer No_", "Bill to customer number"),
                new FieldMetadata("Transactions", "Bill-to Name", "Bill to name"),
                new FieldMetadata("Transactions", "Bill-to Name 2", "Bill to name 2" ),
                new FieldMetadata("Transactions", "Bill-to Address", "Bill to address line 1" ),
                new FieldMetadata("Transactions", "Bill-to Address 2", "Bill to address line 2" ),
                new FieldMetadata("Transactions", "Bill-to City", "Bill to city" ),
                new FieldMetadata("Transactions", "Bill-to Contact", "Bill to contact" ),
                new FieldMetadata("Transactions", "Your Reference", "Your reference" ),
                new FieldMetadata("Transactions", "Ship-to Code", "Ship to code" ),
                new FieldMetadata("Transactions", "Ship-to Name", "Ship to name" ),
                new FieldMetadata("Transactions", "Ship-to Name 2", "Ship to name 2" ),
                new FieldMetadata("Transactions", "Ship-to Address", "Ship to address line 1" ),
                new FieldMetadata("Transactions", "Ship-to Address 2", "Ship to address line 2" ),
                new FieldMetadata("Transactions", "Ship-to City", "Ship to city" ),
                new FieldMetadata("Transactions", "Ship-to Contact", "Ship to contact" ),
                new FieldMetadata("Transactions", "Order Date", "Order date", FieldType.Date ),
                new FieldMetadata("Transactions", "Posting Date", "Posting date", FieldType.Date ),
                new FieldMetadata("Transactions", "Posting Description", "Posting description" ),
                new FieldMetadata("Transactions", "Payment Terms Code", "Payment terms code" ),
                new FieldMetadata("Transactions", "Due Date", "Due date", FieldType.Date ),
                new FieldMetadata("Transactions", "Payment Discount _", "Payment discount %", FieldType.Decimal ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Pmt_ Discount Date", "Payment discount date", FieldType.Date ),
                new FieldMetadata("Transactions", "Shipment Method Code", "Shipment method code" ),
                new FieldMetadata("Transactions", "Location Code", "Location code" ),
                new FieldMetadata("Transactions", "Shortcut Dimension 1 Code", "Shortcut dimension code 1" ),
                new FieldMetadata("Transactions", "Shortcut Dimension 2 Code", "Shortcut dimension code 2" ),
                new FieldMetadata("Transactions", "Customer Posting Group", "Customer posting group" ),
                new FieldMetadata("Transactions", "Currency Code", "Currency code" ),
                new FieldMetadata("Transactions", "Currency Factor", "Exchange rate", FieldType.Currency ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Customer Price Group", "Customer price group" ),
                new FieldMetadata("Transactions", "Prices Including VAT", "Prices include tax", FieldType.Boolean ),
                new FieldMetadata("Transactions", "Invoice Disc_ Code", "Invoice discount code" ),
                new FieldMetadata("Transactions", "Customer Disc_ Group", "Customer discount group" ),
                new FieldMetadata("Transactions", "Language Code", "Language code" ),
                new FieldMetadata("Transactions", "Salesperson Code", "Salesperson code" ),
                new FieldMetadata("Transactions", "No_ Printed", "Number of times printed", FieldType.Integer ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Applies-to Doc_ Type", "Applies to document type", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"), new FieldListItemMetadata(6, "Refund") } },
                new FieldMetadata("Transactions", "Applies-to Doc_ No_", "Applies to document number" ),
                new FieldMetadata("Transactions", "Bal_ Account No_", "Balance account number" ),
                new FieldMetadata("Transactions", "Shipping No_", "Shipping number" ),
                new FieldMetadata("Transactions", "Posting No_", "Posting number" ),
                new FieldMetadata("Transactions", "Last Shipping No_", "Last shipping number" ),
                new FieldMetadata("Transactions", "Last Posting No_", "Last posting number" ),
                new FieldMetadata("Transactions", "VAT Registration No_", "Tax registration number" ),
                new FieldMetadata("Transactions", "Reason Code", "Reason code" ),
                new FieldMetadata("Transactions", "Gen_ Bus_ Posting Group", "General business posting group" ),
                new FieldMetadata("Transactions", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean ),
                new FieldMetadata("Transactions", "Transaction Type", "Transaction type" ),
                new FieldMetadata("Transactions", "Transport Method", "Transport method" ),
                new FieldMetadata("Transactions", "VAT Country_Region Code", "Tax country/region code" ),
                new FieldMetadata("Transactions", "Name", "Name" ),
                new FieldMetadata("Transactions", "Name 2", "Name 2" ),
                new FieldMetadata("Transactions", "Address", "Address line 1" ),
                new FieldMetadata("Transactions", "Address 2", "Address line 2" ),
                new FieldMetadata("Transactions", "City", "City" ),
                new FieldMetadata("Transactions", "Contact Name", "Contact name" ),
                new FieldMetadata("Transactions", "Bill-to Post Code", "Bill to postal code" ),
                new FieldMetadata("Transactions", "Bill-to County", "Bill to state" ),
                new FieldMetadata("Transactions", "Bill-to Country_Region Code", "Bill to country/region code" ),
                new FieldMetadata("Transactions", "Post Code", "Postal code" ),
                new FieldMetadata("Transactions", "County", "State" ),
                new FieldMetadata("Transactions", "Country_Region Code", "Country/region code" ),
                new FieldMetadata("Transactions", "Ship-to Post Code", "Ship to postal code" ),
                new FieldMetadata("Transactions", "Ship-to County", "Ship to state" ),
                new FieldMetadata("Transactions", "Ship-to Country_Region Code", "Ship to country/region code" ),
                new FieldMetadata("Transactions", "Bal_ Account Type", "Balance account type", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Customer"), new FieldListItemMetadata(2, "Vendor"), new FieldListItemMetadata(3, "Bank account"), new FieldListItemMetadata(4, "Fixed asset"), new FieldListItemMetadata(5, "IC partner"), new FieldListItemMetadata(6, "Employee") } },
                new FieldMetadata("Transactions", "Exit Point", "Exit point" ),
                new FieldMetadata("Transactions", "Correction", "Correction", FieldType.Boolean ),
                new FieldMetadata("Transactions", "Document Date", "Document date", FieldType.Date ),
                new FieldMetadata("Transactions", "Area", "Area" ),
                new FieldMetadata("Transactions", "Transaction Specification", "Transaction specification" ),
                new FieldMetadata("Transactions", "Payment Method Code", "Payment method code" ),
                new FieldMetadata("Transactions", "Shipping Agent Code", "Shipping agent code" ),
                new FieldMetadata("Transactions", "Tax Area Code", "Tax area code" ),
                new FieldMetadata("Transactions", "Tax Liable", "Tax liable", FieldType.Boolean ),
                new FieldMetadata("Transactions", "VAT Bus_ Posting Group", "Tax business posting group" ),
                new FieldMetadata("Transactions", "Reserve", "Reserve", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Never"), new FieldListItemMetadata(1, "Optional"), new FieldListItemMetadata(2, "Always") } },
                new FieldMetadata("Transactions", "Applies-to ID", "Applies to ID" ),
                new FieldMetadata("Transactions", "VAT Base Discount _", "Tax base discount %", FieldType.Decimal ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Status", "Status", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Pending"), new FieldListItemMetadata(1, "In process"), new FieldListItemMetadata(2, "Finished"), new FieldListItemMetadata(3, "On Hold") } },
                new FieldMetadata("Transactions", "Invoice Discount Calculation", "Invoice discount calculation", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "None"), new FieldListItemMetadata(1, "Percentage"), new FieldListItemMetadata(2, "Amount") } },
                new FieldMetadata("Transactions", "Invoice Discount Value", "Invoice discount amount", FieldType.Double ),
                new FieldMetadata("Transactions", "Release Status", "Release status", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Open"), new FieldListItemMetadata(1, "Released to ship") } },
                new FieldMetadata("Transactions", "Dimension Set ID", "Dimension set ID", FieldType.Integer ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Contact No_", "Contact number" ),
                new FieldMetadata("Transactions", "Bill-to Contact No_", "Bill to contact number" ),
                new FieldMetadata("Transactions", "Responsibility Center", "Responsibility center" ),
                new FieldMetadata("Transactions", "Shipping Advice", "Shipping advice", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Partial"), new FieldListItemMetadata(1, "Complete") } },
                new FieldMetadata("Transactions", "Shipping Time", "Shipping time" ),
                new FieldMetadata("Transactions", "Shipping Agent Service Code", "Shipping agent service code" ),
                new FieldMetadata("Transactions", "Description", "Description" ),
                new FieldMetadata("Transactions", "Service Order Type", "Service order type" ),
                new FieldMetadata("Transactions", "Link Service to Service Item", "Link service to service item", FieldType.Boolean ),
                new FieldMetadata("Transactions", "Priority", "Priority", FieldType.Integer ) { SummaryMethod = SummaryMethod.Sum.ToString() },
                new FieldMetadata("Transactions", "Phone No_", "Phone number", FieldType.PhoneNumber ),
                new FieldMetadata("Transactions", "E-Mail", "Email", FieldType.Email ),
                new FieldMetadata("Transactions", "Phone No_ 2", "Phone number 2", FieldType.PhoneNumber ),
                new FieldMetadata("Transactions", "Fax No_", "Fax number" ),
                new FieldMetadata("Transactions", "Order Time", "Order time", FieldType.Time ),
                new FieldMetadata("Transactions", "Default Response Time (Hours)", "Default response time (hours)", FieldType.Currency ),
                new FieldMetadata("Transactions", "Actual Response Time (Hours)", "Actual response time (hours)", FieldType.Currency ),
                new FieldMetadata("Transactions", "Service Time (Hours)", "Service time (hours)", FieldType.Currency ),
                new FieldMetadata("Transactions", "Response Date", "Response date", FieldType.Date ),
                new FieldMetadata("Transactions", "Response Time", "Response time", FieldType.Time ),
                new FieldMetadata("Transactions", "Starting Date", "Starting date", FieldType.Date ),
                new FieldMetadata("Transactions", "Starting Time", "Starting time", FieldType.Time ),
                new FieldMetadata("Transactions", "Finishing Date", "Finishing date", FieldType.Date ),
                new FieldMetadata("Transactions", "Finishing Time", "Finishing time", FieldType.Time ),
                new FieldMetadata("Transactions", "Notify Customer", "Notify customer", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "No"), new FieldListItemMetadata(1, "By phone 1"), new FieldListItemMetadata(2, "By phone 2"), new FieldListItemMetadata(3, "By fax"), new FieldListItemMetadata(4, "By email") } },
                new FieldMetadata("Transactions", "Max_ Labor Unit Price", "Maximum labor unit price" ),
                new FieldMetadata("Transactions", "Warning Status", "Warning status", FieldType.List) { ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(1, "First Warning"), new FieldListItemMetadata(2, "Second Warning"), new FieldListItemMetadata(3, "Third Warning") } },
                new FieldMetadata("Transactions", "Contract No_", "Contract number" ),
                new FieldMetadata("Transactions", "Ship-to Fax No_", "Ship to fax number" ),
                new FieldMetadata("Transactions", "Ship-to E-Mail", "Ship to email", FieldType.Email ),
                new FieldMetadata("Transactions", "Ship-to Phone", "Ship to phone", FieldType.PhoneNumber ),
                new FieldMetadata("Transactions", "Ship-to Phone 2", "Ship to phone 2", FieldType.PhoneNumber ),
                new FieldMetadata("Transactions", "Service Zone Code", "Service zone code" ),
                new FieldMetadata("Transactions", "Expected Finishing Date", "Expected finishing date", FieldType.Date ),
                new FieldMetadata("Transactions", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean ),
                new FieldMetadata("Transactions", "Assigned User ID", "Assigned user ID" ),
                new FieldMetadata("Transactions", "Quote No_", "Quote number" ),
                new FieldMetadata("Transactions", "Tax Exemption No_", "Tax exemption number" ),
                new FieldMetadata("Transactions", "STE Transaction ID", "STE transaction ID" ),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Currency ),
                new FieldMetadata("Lines", "OutstandingQuantity", "Outstanding quantity", FieldType.Currency ),
                new FieldMetadata("Lines", "QuantityToInvoice", "Quantity to invoice", FieldType.Currency ),
                new FieldMetadata("Lines", "QuantityToShip", "Quantity to ship", FieldType.Currency ),
                new FieldMetadata("Lines", "QuantityShippedNotInvoiced", "Quantity shipped not invoiced", FieldType.Currency ),
                new FieldMetadata("Lines", "QuantityShipped", "Quantity shipped", FieldType.Currency ),
                new FieldMetadata("Lines", "QuantityInvoiced", "Quantity invoiced", FieldType.Currency ),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Double ),
                new FieldMetadata("Lines", "AmountIncludingVat", "Amount including tax", FieldType.Double ),
                new FieldMetadata("Lines", "OutstandingAmount", "Outstanding amount", FieldType.Double ),
                new FieldMetadata("Lines", "LineDiscountAmount", "Discount amount", FieldType.Double ),
            };

            // Each dimension contributes a Code field and a Name field on its own joined table,
            // labelled from the dictionary value. For example, a value of "Department" gives the
            // labels "Department code" and "Department name". The result of GetDimensions is
            // queried again here rather than reused from GetTables.
            foreach (KeyValuePair<string, string> dimension in GetDimensions(company, service, credentials))
            {
                // Every dimension uses the same column names, "Code" and "Name", so its fields are
                // told apart only by the table alias, which is the dimension key. The table that
                // GetTables builds for that key through GetDimensionSql must expose columns with
                // exactly these names. Each dictionary entry adds two fields, so two dimensions
                // add four and an empty dictionary adds none. A dictionary value that is null or
                // empty still produces fields, with labels of just " code" and " name".
                values.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code"));
                // The Name field is added right after its Code field, so the two sit next to each
                // other in the returned list for every dimension. The pairs follow the order in
                // which this call's dictionary enumerates its entries. Because the key is also the
                // LEFT-joined table's alias, a header whose dimension set has no value for this
                // dimension gets null in both the Code and Name fields.
                values.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name"));
            }

            // The list holds the fixed header and Lines fields first, then the dimension pairs in
            // entry order. With no dimensions, only the fixed fields are returned. Fields are not
            // checked against the table list here. The caller gets a matching pair of lists only
            // when this GetDimensions call returns the same keys as the one made in GetTables.
            return values;
        }
    }
}
