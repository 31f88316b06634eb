/*
 * Describes one reporting entity, service transaction lines, as metadata: an entity key and label,
 * a tree of joined tables rooted at the company's Service Line table, and a list of selectable
 * fields. GetTables names each joined table by an alias, and GetFields refers to those same alias
 * strings as its first argument, so renaming an alias in one method means renaming it in the
 * other. GetTables first checks that the company has a Service Line table and returns no tables
 * when it lacks one. GetFields reads the Service Line column set once and uses it to decide which
 * optional fields to offer. Both methods hand the same company, service and credentials values on
 * to the base class helpers that add dimension tables and fields.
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
    /// The entity key here must match the one passed to EntityMetadata in GetEntityMetadata, since
    /// both name the same entity.
    /// </summary>
    [Entity("service-transaction-line")]
    public class ServiceTransactionLine : BaseEntity
    {
        /// <summary>
        /// Returns only the key and display name. Tables and fields come from GetTables and
        /// GetFields.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // No database call is made here and the request argument is not read, so the task is
            // already complete when it is returned. The first string must stay equal to the key in
            // the Entity attribute above.
            return Task.FromResult(new EntityMetadata("service-transaction-line", "Service transaction lines"));
        }

        /// <summary>
        /// Table names carry the literal {Company} placeholder rather than the company value. The
        /// company argument is used only for the existence check and for the dimension helper. In
        /// each TableMetadata constructor the second argument is the parent alias, then the join
        /// method, then a column on the joined table and the matching column on the parent. An
        /// optional second pair follows the same order.
        /// </summary>
        public override List<TableMetadata> GetTables(String company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // A company without a Service Line table gets an empty table list, so no joins are
            // described for it.
            if (!CompanyTableExists(company, "Service Line", service, credentials))
                return new List<TableMetadata>();

            // Order matters because a table's parent alias must already be in the list. For
            // example, ItemVendor names Item as its parent and ResourceVendor names Resource, so
            // moving either vendor entry above its parent would leave it pointing at an alias not
            // yet defined. The Header entry uses JoinFields instead of the positional pair. Its
            // keys are header columns and its values are line columns, following the same
            // joined-then-parent order as the other joins.
            List<TableMetadata> tables = new();

            // Lines is the root table. Every other table joins to it directly or through an alias
            // added earlier in this list, such as Item, Resource or Header.
            tables.Add(new TableMetadata("{Company}$Service Line")
            {
                Alias = "Lines"
            });

            // The header is matched on both document number and document type. A line joins only
            // the header whose number and type both agree with its own.
            tables.Add(new TableMetadata("{Company}$Service Header", "Lines", JoinMethod.Left)
            {
                JoinFields = new Dictionary<string, string>() { { "No_", "Document No_" }, { "Document Type", "Document Type" } },
                Alias = "Header"
            });

            // Item, G/L Account and Resource all join on the line's No_ and on the Type value each
            // table carries as [Join Type], so only the alias that the line's Type names is filled.
            // The aliases that do not match stay null.
            tables.Add(new TableMetadata("{Company}$Item", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Item",
                Script = "select *, 1 as [Join Type] from [{Company}$Item]"
            });

            // Vendor is joined twice under two aliases, once through Item and once through
            // Resource. Each alias needs its own name so their fields stay apart.
            tables.Add(new TableMetadata("{Company}$Vendor", "Item", JoinMethod.LeftOuter, "No_", "Vendor No_")
            {
                Alias = "ItemVendor"
            });

            // The constant 4 pairs with the G/L Account entry (value 4) in the Type list of
            // GetFields, in the same way that Item uses 1 and Resource uses 2. Worked case: a line
            // with Type 4 and No_ 1000 matches the G/L Account row with No_ 1000, since that row's
            // Join Type is 4. An Item row that also has No_ 1000 carries Join Type 1, so it does
            // not match. A line of Type 3 (Cost) matches none of the three scripts, which leaves
            // Item, GLAccount and Resource all empty. The two vendor aliases are then empty too,
            // because they hang off Item and Resource.
            tables.Add(new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "GLAccount",
                Script = "select *, 4 as [Join Type] from [{Company}$G_L Account]"
            });

            // The Resource alias must be added before ResourceVendor, which names Resource as its
            // parent. Its script constant 2 must stay equal to the Resource value in the Type list
            // of GetFields, or resource lines will stop finding their resource row.
            tables.Add(new TableMetadata("{Company}$Resource", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Resource",
                Script = "select *, 2 as [Join Type] from [{Company}$Resource]"
            });

            // This joins through the Resource alias, so it only yields values when the Resource
            // join matched.
            tables.Add(new TableMetadata("{Company}$Vendor", "Resource", JoinMethod.LeftOuter, "No_", "Vendor No_")
            {
                Alias = "ResourceVendor"
            });

            // Customer, Currency and Salesperson are taken from the header, not the line. A line
            // with no matching header leaves all three empty.
            tables.Add(new TableMetadata("{Company}$Customer", "Header", JoinMethod.LeftOuter, "No_", "Customer No_")
            {
                Alias = "Customer"
            });

            // The currency comes from the header's Currency Code, not the line's. The line's own
            // Currency Code column is offered separately as a Lines field in GetFields, so the two
            // can be shown side by side.
            tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.LeftOuter, "Code", "Currency Code")
            {
                Alias = "Currency"
            });

            // The underlying table is Salesperson_Purchaser, but the alias is Salesperson. The
            // Salesperson fields in GetFields refer to the alias, not the table name.
            tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LeftOuter, "Code", "Salesperson Code")
            {
                Alias = "Salesperson"
            });

            // This joins on the line's own responsibility center column, not the header's.
            tables.Add(new TableMetadata("{Company}$Responsibility Center", "Lines", JoinMethod.LeftOuter, "Code", "Responsibility Center")
            {
                Alias = "ResponsibilityCenter"
            });

            // Dimension tables hang off Lines and are keyed by the Service Line table name.
            AddDimensionTables(tables, "Lines", company, service, credentials, "Service Line");

            // Before the dimension helper runs, the list holds eleven fixed entries: Lines,
            // Header, Item, ItemVendor, GLAccount, Resource, ResourceVendor, Customer, Currency,
            // Salesperson and ResponsibilityCenter. Whatever the helper adds follows these, so the
            // join order above stays unchanged.
            return tables;
        }

        /// <summary>
        /// This method does not call CompanyTableExists. For a company without a Service Line
        /// table, the fixed field list below is still returned even though GetTables returns no
        /// tables. Each field's first argument must be one of the aliases defined in GetTables. The
        /// second argument is the exact column name in that table, and the third is the label shown
        /// to users.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Company, service and credentials are passed on unchanged to the column lookup and
            // the dimension helper.
            string company = request.Company;
            // The service dictionary is passed on to GetColumnSet and to the dimension helper,
            // just as GetTables passes it to its own helpers.
            var service = request.Service;
            // The credentials dictionary travels with service on the same two calls and is not
            // read in this method.
            var credentials = request.Credentials;
            // The column set is read once and used only to decide which optional fields below are
            // offered.
            var columns = GetColumnSet(company, "Service Line", service, credentials);

            // Column names stay exactly as stored, with underscores, for example "Qty_ to Invoice"
            // or "VAT _". Only the third argument is reworded, so a search by label will not find
            // the column. The same column name appears under several aliases, such as Name under
            // ItemVendor, ResourceVendor, GLAccount, Resource, Customer, Salesperson and
            // ResponsibilityCenter; the alias keeps them apart. In the Type list, values 1, 2 and
            // 4 line up with the Join Type constants in GetTables. Value 3 (Cost) has no joined
            // table, and no entry for 0 is given. Only the first eight Lines fields pass true as
            // the fifth argument; every other field passes false.
            List<FieldMetadata> fields = new()
            {
                new FieldMetadata("Lines", "Document Type", "Document type", FieldType.ListItem, true)
                {
                    // The numbers are the integer values stored in the column. Each label must
                    // stay paired with its stored number, or existing data will show the wrong
                    // text.
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Quote"),
                        new FieldListItemMetadata(1, "Order"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit Memo")
                    }
                },
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text, true),
                new FieldMetadata("Lines", "Customer No_", "Customer number", FieldType.Text, true),
                new FieldMetadata("Lines", "Type", "Line type", FieldType.ListItem, true)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1, "Item"),
                        new FieldListItemMetadata(2, "Resource"),
                        new FieldListItemMetadata(3, "Cost"),
                        new FieldListItemMetadata(4, "G/L Account")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.Text, true),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Numeric, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Numeric, true),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Numeric, false),
                new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.Text, false),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, false),
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, false),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text, false),
                new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Quantity Shipped", "Quantity shipped", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.Text, false),
                new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Normal"),
                        new FieldListItemMetadata(1, "Reverse charge"),
                        new FieldListItemMetadata(2, "Full"),
                        new FieldListItemMetadata(3, "Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.Text, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount (local currency)", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced (local currency)", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Never"),
                        new FieldListItemMetadata(1, "Optional"),
                        new FieldListItemMetadata(2, "Always")
                    }
                },
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost (foreign currency)", FieldType.Numeric, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Numeric, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Numeric, false),
                new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Numeric, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, false),
                new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Service Item No_", "Service item number", FieldType.Text, false),
                new FieldMetadata("Lines", "Service Item Line No_", "Service item line number", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Planned", "Planned", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Contract No_", "Contract number", FieldType.Text, false),
                new FieldMetadata("Lines", "Contract Disc_ _", "Contract discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Warranty Disc_ _", "Warranty discount %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("Lines", "Warranty", "Warranty", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Fault Area Code", "Fault area code", FieldType.Text, false),
                new FieldMetadata("Lines", "Symptom Code", "Symptom code", FieldType.Text, false),
                new FieldMetadata("Lines", "Fault Code", "Fault code", FieldType.Text, false),
                new FieldMetadata("Lines", "Fault Reason Code", "Fault reason code", FieldType.Text, false),
                new FieldMetadata("Lines", "Resolution Code", "Resolution code", FieldType.Text, false),
                new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "Order Date", "Order date", FieldType.Date, false),
                new FieldMetadata("Lines", "Needed by Date", "Needed by date", FieldType.Date, false),
                new FieldMetadata("Lines", "Qty_ to Consume", "Quantity to consume", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Quantity Consumed", "Quantity consumed", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Completely Shipped", "Completely shipped", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text, false),
                new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
                new FieldMetadata("Item", "Description", "Item description", FieldType.Text, false),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.Text, false),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Numeric, false),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, false),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.Text, false),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.Phone, false),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, false),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.Text, false),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, false),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.Text, false),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.Text, false),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, false),
                new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.Phone, false),
                new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.Email, false),
                new FieldMetadata("Customer", "Name", "Customer name", FieldType.Text, false),
                new FieldMetadata("Customer", "Name 2", "Customer name 2", FieldType.Text, false),
                new FieldMetadata("Customer", "Contact", "Customer contact", FieldType.Text, false),
                new FieldMetadata("Customer", "Phone No_", "Customer phone", FieldType.Phone, false),
                new FieldMetadata("Customer", "E-Mail", "Customer email", FieldType.Email, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, false),
                new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, false),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, false),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.Phone, false),
                new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percentage, false) { SummaryMethod = nameof(SummaryMethod.None) },
                new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.Text, false),
                new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.Phone, false),
                new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Email, false)
            };

            // Dimension fields go after the fixed list and before the optional columns, which sets
            // the order in which fields are listed.
            AddDimensionFields(fields, company, service, credentials, columns);

            // Each of these fields is added only when its column exists in this company's Service
            // Line table, so the field list names no column the table lacks.
            if (columns.Contains("Reserved Quantity"))
                fields.Add(new FieldMetadata("Lines", "Reserved Quantity", "Reserved quantity", FieldType.Decimal, false));
            // When the column is missing, the field is simply not added, and no placeholder takes
            // its place. The same request against two companies can therefore return field lists
            // of different lengths.
            if (columns.Contains("Pmt_ Discount Amount"))
                fields.Add(new FieldMetadata("Lines", "Pmt_ Discount Amount", "Payment discount amount", FieldType.Numeric, false));
            // This is a separate column from Responsibility Center, which GetTables uses to join
            // the ResponsibilityCenter alias. Offering or removing this optional field does not
            // affect that join.
            if (columns.Contains("Responsibility Center Code"))
                fields.Add(new FieldMetadata("Lines", "Responsibility Center Code", "Responsibility center code", FieldType.Text, false));

            // Identifier, line-number and percentage fields carry SummaryMethod None above,
            // because adding up such values gives no meaningful total.
            return Task.FromResult(fields);
        }
    }
}
