/*
 * Builds the query metadata for service document lines: a list of tables to join and a list of
 * fields that can be read from them. GetTables starts from the service line table, joins each line
 * to its service header and then left-joins one table per dimension returned by GetDimensions.
 * GetFields describes the columns on each of those tables and uses the same aliases: "Lines",
 * "Transactions" and each dimension key. A field is linked to its table only through that alias
 * string, so the two methods must keep their aliases in step. Both methods call GetDimensions on
 * their own with the same company, service and credentials.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>Service lines class.</summary>
    public class ServiceLine : BaseEntity
    {
        /// <summary>Returns the table metadata list.</summary>
        /// <param name="company">COmpany.</param>
        /// <param name="service">Service connection.</param>
        /// <param name="credentials">Service credentials.</param>
        /// <returns>Table metadata</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The first entry, aliased "Lines", is the root table, and every later entry joins
            // back to it. The header entry is inner-joined to "Lines" on two column pairs read in
            // order: Document Type with Document Type, and No_ with Document No_. Both the type
            // and the number must match, so a line with no matching header drops out of the
            // result. Both names keep the literal {Company} token, because this method never puts
            // the company argument into them.
            List<TableMetadata> result = new()
            {
                new("{Company}$Service Line") { Alias = "Lines" },
                new("{Company}$Service Header", "Lines", lanleRa.Microservice.Shared.Enums.JoinMethod.Inner, new[] { "Document Type", "Document Type", "No_", "Document No_" }) { Alias = "Transactions" }
            };

            // Each key in this dictionary becomes both the alias of a joined table and the
            // argument to GetDimensionSql. The values are not used in this method. GetFields uses
            // them to build the field labels.
            Dictionary<string, string> dimensions = GetDimensions(company, service, credentials);

            // When GetDimensions returns an empty dictionary, the loop is skipped and only the
            // line and header tables are returned.
            if (dimensions.Count > 0)
            {
                // One table is added per dimension, in the order the dictionary enumerates its
                // entries. Dictionary keys are unique, so no two dimension tables share an alias.
                foreach (KeyValuePair<string, string> dimension in dimensions)
                {
                    // The first argument here is the result of GetDimensionSql, where the other
                    // entries use a table name. The dimension key is the alias, and the table
                    // joins to "Lines" on Dimension Set ID matched with Dimension Set ID, not to
                    // the header. The join is left, so a line whose Dimension Set ID has no
                    // matching row is still kept and its dimension columns are empty. For example,
                    // a key "AREA" gives a table aliased "AREA" joined by Dimension Set ID.
                    result.Add(new(GetDimensionSql(dimension.Key), dimension.Key, "Lines", lanleRa.Microservice.Shared.Enums.JoinMethod.Left, new[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // The list holds the line table first and the header second, followed by one entry per
            // dimension.
            return result;
        }

        /// <summary>Returns the field metadata list.</summary>
        /// <param name="company">COmpany.</param>
        /// <param name="service">Service connection.</param>
        /// <param name="credentials">Service credentials.</param>
        /// <returns>Field metadata</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry takes its arguments in this order: table alias, column name spelled
            // exactly as it appears in the table (for example "No_" or "VAT _"), display label,
            // and field type. The alias must be "Lines" or "Transactions" to match a table from
            // GetTables. OptionList fields map a stored integer to a label: a Document Type of 2
            // shows as Invoice. Some lists start at 0 and others at 1, so a stored value outside a
            // list has no label here. Line numbers, IDs, percentages and per-unit figures set
            // SummaryMethod to the string "Count" through Enum.GetName, and the other fields leave
            // it unset.
            List<FieldMetadata> result = new()
            {
                new ("Lines", "Document Type", "Document type", FieldType.OptionList) { ListItems = new() { new(0, "Quote"), new(1, "Order"), new(2, "Invoice"), new(3, "Credit memo") } },
                new ("Lines", "Document No_", "Document number", FieldType.Text),
                new ("Lines", "Line No_", "Line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Customer No_", "Customer number", FieldType.Text),
                new ("Lines", "Type", "Type", FieldType.OptionList) { ListItems = new() { new(1, "Item"), new(2, "Resource"), new(3, "Cost"), new(4, "GL account") } },
                new ("Lines", "No_", "Number", FieldType.Text),
                new ("Lines", "Location Code", "Location code", FieldType.Text),
                new ("Lines", "Posting Group", "Posting group", FieldType.Text),
                new ("Lines", "Description", "Description", FieldType.Text),
                new ("Lines", "Description 2", "Description 2", FieldType.Text),
                new ("Lines", "Unit of Measure", "Unit of measure", FieldType.Text),
                new ("Lines", "Quantity", "Quantity", FieldType.Decimal),
                new ("Lines", "Outstanding Quantity", "Outstanting quantity", FieldType.Decimal),
                new ("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal),
                new ("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.Decimal),
                new ("Lines", "Unit Price", "Unit price", FieldType.Currency),
                new ("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency),
                new ("Lines", "VAT _", "Tax %", FieldType.Percent) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Line Discount _", "Line discount %", FieldType.Percent) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency),
                new ("Lines", "Amount", "Amount", FieldType.Currency),
                new ("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency),
                new ("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean),
                new ("Lines", "Gross Weight", "Gross weight", FieldType.Decimal),
                new ("Lines", "Net Weight", "Net weight", FieldType.Decimal),
                new ("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Unit Volume", "Unit volume", FieldType.Decimal) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
                new ("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),
                new ("Lines", "Customer Price Group", "Customer price group", FieldType.Text),
                new ("Lines", "Job No_", "Job number", FieldType.Text),
                new ("Lines", "Job Task No_", "Job task number", FieldType.Text),
                new ("Lines", "Job Line Type", "Job line type", FieldType.OptionList) { ListItems = new() { new(1, "Budget"), new(2, "Billable"), new(3, "Both budget and billable") } },
                new ("Lines", "Work Type Code", "Work type code", FieldType.Text),
                new ("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Currency),
                new ("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.Decimal),
                new ("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.Decimal),
                new ("Lines", "Quantity Shipped", "Quantity shipped", FieldType.Decimal),
                new ("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal),
                new ("Lines", "Shipment No_", "Shipment number", FieldType.Text),
                new ("Lines", "Shipment Line No_", "Shipment line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
                new ("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency),
                new ("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
                new ("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text),
                new ("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.OptionList) { ListItems = new() { new(0, "Normal"), new(1, "Reverse charge"), new(2, "Full"), new(3, "Sales tax") } },
                new ("Lines", "Transaction Type", "Transaction type", FieldType.Text),
                new ("Lines", "Transport Method", "Transport method", FieldType.Text),
                new ("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Exit Point", "Exit point", FieldType.Text),
                new ("Lines", "Area", "Area", FieldType.Text),
                new ("Lines", "Transaction Specification", "Transaction specification", FieldType.Text),
                new ("Lines", "Tax Area Code", "Tax area code", FieldType.Text),
                new ("Lines", "Tax Liable", "Tax liable", FieldType.Boolean),
                new ("Lines", "Tax Group Code", "Tax group code", FieldType.Text),
                new ("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text),
                new ("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
                new ("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text),
                new ("Lines", "Currency Code", "Currency code", FieldType.Text),
                new ("Lines", "Outstanding Amount (LCY)", "Outstanding amount", FieldType.Currency),
                new ("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced", FieldType.Currency),
                new ("Lines", "Reserve", "Reserve", FieldType.Text),
                new ("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency),
                new ("Lines", "Unit Cost", "Unit cost", FieldType.Currency),
                new ("Lines", "System-Created Entry", "System created entry", FieldType.Boolean),
                new ("Lines", "Line Amount", "Line amount", FieldType.Currency),
                new ("Lines", "VAT Difference", "Tax difference", FieldType.Currency),
                new ("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Currency),
                new ("Lines", "VAT Identifier", "Tax identifier", FieldType.Text),
                new ("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Time Sheet No_", "Time sheet number", FieldType.Text),
                new ("Lines", "Time Sheet Line No_", "Time sheet line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Time Sheet Date", "Time sheet date", FieldType.Date),
                new ("Lines", "Job Planning Line No_", "Job planning line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Job Remaining Qty_", "Job remaining quantity", FieldType.Decimal),
                new ("Lines", "Job Remaining Qty_ (Base)", "Job remaining quantity (base)", FieldType.Decimal),
                new ("Lines", "Job Remaining Total Cost", "Job remaining total code", FieldType.Currency),
                new ("Lines", "Job Remaining Total Cost (LCY)", "Job remaining total code (local currency)", FieldType.Currency),
                new ("Lines", "Job Remaining Line Amount", "Job remaining line amount", FieldType.Currency),
                new ("Lines", "Variant Code", "Variant code", FieldType.Text),
                new ("Lines", "Bin Code", "Bin code", FieldType.Text),
                new ("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Planned", "Planned", FieldType.Text),
                new ("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text),
                new ("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal),
                new ("Lines", "Outstanding Qty_ (Base)", "Outstanding quantity (base)", FieldType.Decimal),
                new ("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.Decimal),
                new ("Lines", "Qty_ to Ship (Base)", "Quantity to ship (base)", FieldType.Decimal),
                new ("Lines", "Qty_ Shipped Not Invd_ (Base)", "Quantity shipped not invoiced (base)", FieldType.Decimal),
                new ("Lines", "Qty_ Shipped (Base)", "Quantity shipped (base)", FieldType.Decimal),
                new ("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.Decimal),
                new ("Lines", "Responsibility Center", "Responsibility center", FieldType.Text),
                new ("Lines", "Item Category Code", "Item category code", FieldType.Text),
                new ("Lines", "Nonstock", "Nonstock", FieldType.Boolean),
                new ("Lines", "Product Group Code", "Product group code", FieldType.Text),
                new ("Lines", "Completely Shipped", "Completely shipped", FieldType.Boolean),
                new ("Lines", "Requested Delivery Date", "Requested delivery date", FieldType.Date),
                new ("Lines", "Promised Delivery Date", "Promised delivery date", FieldType.Date),
                new ("Lines", "Shipping Time", "Shipping time", FieldType.DateFormula),
                new ("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.Date),
                new ("Lines", "Shipping Agent Code", "Shipping agent code", FieldType.Text),
                new ("Lines", "Shipping Agent Service Code", "Shipping agent service code", FieldType.Text),
                new ("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Service Item No_", "Service item number", FieldType.Text),
                new ("Lines", "Appl_-to Service Entry", "Applied to service entry", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Service Item Line No_", "Serivce item line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Service Item Serial No_", "Service item serial number", FieldType.Text),
                new ("Lines", "Serv_ Price Adjmt_ Gr_ Code", "", FieldType.Text),
                new ("Lines", "Posting Date", "Posting date", FieldType.Date),
                new ("Lines", "Order Date", "Order date", FieldType.Date),
                new ("Lines", "Needed by Date", "Needed by date", FieldType.Date),
                new ("Lines", "Ship-to Code", "Ship to code", FieldType.Text),
                new ("Lines", "Qty_ to Consume", "Quantity to consume", FieldType.Decimal),
                new ("Lines", "Quantity Consumed", "Quantity consumed", FieldType.Decimal),
                new ("Lines", "Qty_ to Consume (Base)", "Quantity to consume (base)", FieldType.Decimal),
                new ("Lines", "Qty_ Consumed (Base)", "Quantity consumed (base)", FieldType.Decimal),
                new ("Lines", "Service Price Group Code", "Service price group code", FieldType.Text),
                new ("Lines", "Fault Area Code", "Fault area code", FieldType.Text),
                new ("Lines", "Symptom Code", "Symptom code", FieldType.Text),
                new ("Lines", "Fault Code", "Fault code", FieldType.Text),
                new ("Lines", "Resolution Code", "Resolution code", FieldType.Text),
                new ("Lines", "Exclude Warranty", "Exclude warranty", FieldType.Boolean),
                new ("Lines", "Warranty", "Warranty", FieldType.Text),
                new ("Lines", "Contract No_", "Contract number", FieldType.Text),
                new ("Lines", "Contract Disc_ _", "Contract discount %", FieldType.Percent) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Warranty Disc_ _", "Warranty discount %", FieldType.Percent) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Component Line No_", "Component line number", FieldType.Integer) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
                new ("Lines", "Spare Part Action", "Spare part action", FieldType.OptionList) { ListItems = new() { new(1, "Permanent"), new(2, "Temporary"), new(3, "Component replaced"), new(4, "Component installed") } },
                new ("Lines", "Fault Reason Code", "Fault reason code", FieldType.Text),
                new ("Lines", "Replaced Item No_", "Replaced item number", FieldType.Text),
                new ("Lines", "Exclude Contract Discount", "Exclude contract discount", FieldType.Boolean),
                new ("Lines", "Replaced Item Type", "Replaced item type", FieldType.OptionList) { ListItems = new() { new(1, "Service item"), new(2, "Item") } },
                new ("Lines", "Price Adjmt_ Status", "Price adjustment status", FieldType.OptionList) { ListItems = new() { new(1, "Adjusted"), new(2, "Modified") } },
                new ("Lines", "Line Discount Type", "Line discount type", FieldType.OptionList) { ListItems = new() { new(1, "Warranty discount"), new(2, "Contract discount"), new(3, "Line discount"), new(4, "Manual") } },
                new ("Lines", "Copy Components From", "Copy components from", FieldType.OptionList) { ListItems = new() { new(0, "None"), new(1, "Item BOM"), new(2, "Old service item"), new(3, "Old service item w/o serial number") } },
                new ("Lines", "Return Reason Code", "Return reason code", FieldType.Text),
                new ("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
                new ("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.Text),
                new ("Lines", "Qty_ Picked", "Quantity picked", FieldType.Decimal),
                new ("Lines", "Qty_ Picked (Base)", "Quantity picked (base)", FieldType.Decimal),
                new ("Lines", "Completely Picked", "Completely picked", FieldType.Boolean),
                new ("Lines", "Pick Qty_ (Base)", "Pick quantity (base)", FieldType.Decimal),
                new ("Transactions", "Customer No_", "Customer number", FieldType.Text),
                new ("Transactions", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
                new ("Transactions", "Bill-to Name", "Bill to name", FieldType.Text),
                new ("Transactions", "Bill-to Name 2", "Bill to name 2", FieldType.Text),
                new ("Transactions", "Bill-to Address", "Bill to address line 1", FieldType.Text),
                new ("Transactions", "Bill-to Address 2", "Bill to address line 2", FieldType.Text),
                new ("Transactions", "Bill-to City", "Bill to city", FieldType.Text),
                new ("Transactions", "Bill-to Contact", "Bill to contact", FieldType.Text),
                new ("Transactions", "Your Reference", "Your reference", FieldType.Text),
                new ("Transactions", "Ship-to Code", "Ship to code", FieldType.Text),
                new ("Transactions", "Ship-to Name", "Ship to name", FieldType.Text),
                new ("Transactions", "Ship-to Name 2", "Ship to name 2", FieldType.Text),
                new ("Transactions", "Ship-to Address", "Ship to address line 1", FieldType.Text),
                new ("Transactions", "Ship-to Address 2", "Ship to address line 2", FieldType.Text),
                new ("Transactions", "Ship-to City", "Ship to city", FieldType.Text),
                new ("Transactions", "Ship-to Contact", "Ship to contact", FieldType.Text),
                new ("Transactions", "Payment Terms Code", "Payment terms code", FieldType.Text),
                new ("Transactions", "Due Date", "Due date", FieldType.Date),
                new ("Transactions", "Salesperson Code", "Salesperson code", FieldType.Text),
                new ("Transactions", "Name", "Name", FieldType.Text),
                new ("Transactions", "Name 2", "Name 2", FieldType.Text),
                new ("Transactions", "Address", "Address line 1", FieldType.Text),
                new ("Transactions", "Address 2", "Address line 2", FieldType.Text),
                new ("Transactions", "City", "City", FieldType.Text),
                new ("Transactions", "Contact Name", "Contact name", FieldType.Text),
                new ("Transactions", "Bill-to Post Code", "Bill to postal code", FieldType.Text),
                new ("Transactions", "Bill-to County", "Bill to state", FieldType.Text),
                new ("Transactions", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text),
                new ("Transactions", "Post Code", "Postal code", FieldType.Text),
                new ("Transactions", "County", "State", FieldType.Text),
                new ("Transactions", "Country_Region Code", "Country/region code", FieldType.Text),
                new ("Transactions", "Ship-to Post Code", "Ship to postal code", FieldType.Text),
                new ("Transactions", "Ship-to County", "Ship to state", FieldType.Text),
                new ("Transactions", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text),
            };

            // GetDimensions is called again here, separately from the call in GetTables. Each key
            // is used as the table alias for the fields below. Those fields resolve only if this
            // call returns the same keys that GetTables turned into joined tables.
            foreach (KeyValuePair<string, string> dimension in GetDimensions(company, service, credentials))
            {
                // This adds the Code column of the dimension table, with a label made from the
                // dictionary value. For example, the entry ("AREA", "Area") gives the field
                // "AREA"."Code" labelled "Area code".
                result.Add(new(dimension.Key, "Code", $"{dimension.Value} code", FieldType.Text));
                // This adds the Name column of the same dimension table. For the entry ("AREA",
                // "Area"), that gives "AREA"."Name" labelled "Area name".
                result.Add(new(dimension.Key, "Name", $"{dimension.Value} name", FieldType.Text));
            }

            // The list holds all fixed line and header fields first, followed by exactly two
            // fields (Code, then Name) for each dimension. If there are no dimensions, only the
            // fixed fields are returned.
            return result;
        }
    }
}
