/*
 * Describes a sales-line entity over a Dynamics NAV SQL database as three pieces of metadata: an
 * entity record, a join plan and a field catalogue. GetTables builds the join plan. Sales Line is
 * the root under the alias Lines, and the header, master-data and lookup tables hang off it or off
 * each other by alias. GetFields lists the selectable columns, each tagged with the alias of the
 * table it comes from. Both methods probe the live database through base-class helpers. They add
 * the Job Task join and many fields only when the matching table, column or version is present, so
 * the results differ from one database to the next.
 */
using System;
using System.Collections.Generic;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity registered under the key "sales-line", the same key GetEntityMetadata reports. It
    /// holds no fields of its own. Each call builds fresh lists from its arguments and from what
    /// the database probes return.
    /// </summary>
    [EntityAttribute("sales-line", false, false)]
    public class SalesLine : BaseEntity
    {
        /// <summary>
        /// Returns an already-completed task built from fixed values. It reads nothing from the
        /// request and does not touch the database.
        /// </summary>
        public override System.Threading.Tasks.Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
            => System.Threading.Tasks.Task.FromResult(new EntityMetadata("sales-line", "Sales lines", true, false));

        /// <summary>
        /// Builds the join plan anew on every call. Each TableMetadata names its table with the
        /// {Company}$ prefix token rather than a literal company. Every entry after the first names
        /// the alias it hangs from. Joins and fields refer to tables by alias, which is why Vendor,
        /// used twice, gets two distinct aliases. The company, service and credentials arguments
        /// are used only by the Job Task probe and the dimension tables.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // Entries are appended in a fixed order, and the returned list keeps that order.
            var tables = new List<TableMetadata>();

            // Root of the plan. Sales Line has no parent alias, and every other join leads back to
            // Lines, either directly or through Header, Item or Resource.
            tables.Add(new TableMetadata("{Company}$Sales Line")
            {
                Alias = "Lines"
            });

            // Pairing Document Type with the document number ties each line to the header of its
            // own type. A type-1 line numbered 1001 never joins a type-2 header that is also
            // numbered 1001. No join method is passed here, unlike the later joins, which all pass
            // JoinMethod.Left.
            tables.Add(new TableMetadata("{Company}$Sales Header", "Lines")
            {
                Alias = "Header",
                JoinFields = new Dictionary<string, string> { { "No_", "Document No_" }, { "Document Type", "Document Type" } }
            });

            // Item, G/L account, fixed asset and resource are all left-joined on the same
            // Lines.No_ column and on the line's Type, which each table carries as [Join Type], so
            // a number that exists in several of these tables matches only the one its Type names.
            tables.Add(new TableMetadata("{Company}$Item", "Lines", JoinMethod.Left, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Item",
                Script = "select *, 2 as [Join Type] from [{Company}$Item]"
            });

            // Second-level join. ItemVendor hangs from the Item alias rather than from Lines,
            // matching Vendor.No_ to the item's Vendor No_. A line that matched no item has an
            // empty Item row, so its ItemVendor columns are empty as well.
            tables.Add(new TableMetadata("{Company}$Vendor", "Item", JoinMethod.Left, "No_", "Vendor No_")
            {
                Alias = "ItemVendor"
            });

            // The constant 1 added by the script is the value Lines.Type must equal for this join
            // to match. The value 1 is the G/L account entry of the Type lookup declared in
            // GetFields. So a line of Type 1 numbered 4000 picks up G/L account 4000, but not an
            // item that is also numbered 4000.
            tables.Add(new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.Left, "No_", "No_", "Join Type", "Type")
            {
                Alias = "GLAccount",
                Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]"
            });

            // Fixed asset uses the constant 4, matching the Fixed asset entry of the Type lookup.
            // If either the constant or that list entry changes without the other, lines stop
            // matching and the FixedAsset columns come back empty without any error.
            tables.Add(new TableMetadata("{Company}$Fixed Asset", "Lines", JoinMethod.Left, "No_", "No_", "Join Type", "Type")
            {
                Alias = "FixedAsset",
                Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]"
            });

            // Resource uses the constant 3. Type 5, Charge (Item), has no script table carrying 5.
            // Charge lines therefore match none of the four type-keyed joins, and their Item,
            // GLAccount, FixedAsset and Resource columns are all empty.
            tables.Add(new TableMetadata("{Company}$Resource", "Lines", JoinMethod.Left, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Resource",
                Script = "select *, 3 as [Join Type] from [{Company}$Resource]"
            });

            // Vendor is joined a second time under its own alias, this time off Resource. A
            // resource's vendor and an item's vendor therefore stay separate field groups,
            // ResourceVendor and ItemVendor.
            tables.Add(new TableMetadata("{Company}$Vendor", "Resource", JoinMethod.Left, "No_", "Vendor No_")
            {
                Alias = "ResourceVendor"
            });

            // From here on, each lookup matches one code or number column on the line to the key
            // column of a master table, either Code or No_. Because these are left joins, a line
            // with a blank or unknown code is kept, and the joined columns are simply empty.
            tables.Add(new TableMetadata("{Company}$Currency", "Lines", JoinMethod.Left, "Code", "Currency Code")
            {
                Alias = "Currency"
            });

            // This is the only lookup hung from Header. The salesperson code is read from the
            // header's Salesperson Code, so every line of one document shows the same salesperson.
            tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.Left, "Code", "Salesperson Code")
            {
                Alias = "Salesperson"
            });

            // Location, Transaction Type and Shipping Agent below all follow the single-column
            // pattern keyed on Code. Each one matches a differently named column on the line.
            tables.Add(new TableMetadata("{Company}$Location", "Lines", JoinMethod.Left, "Code", "Location Code")
            {
                Alias = "Location"
            });

            // Here the line column and the joined table share the name Transaction Type, so the
            // field list tells them apart by alias: Lines versus TransactionType.
            tables.Add(new TableMetadata("{Company}$Transaction Type", "Lines", JoinMethod.Left, "Code", "Transaction Type")
            {
                Alias = "TransactionType"
            });

            // Shipping Agent is keyed on the line's Shipping Agent Code. The line's Shipping Agent
            // Service Code is not joined.
            tables.Add(new TableMetadata("{Company}$Shipping Agent", "Lines", JoinMethod.Left, "Code", "Shipping Agent Code")
            {
                Alias = "ShippingAgent"
            });

            // Job is joined unconditionally on the line's Job No_. Its child, Job Task, depends on
            // a table probe.
            tables.Add(new TableMetadata("{Company}$Job", "Lines", JoinMethod.Left, "No_", "Job No_")
            {
                Alias = "Job"
            });

            // Job Task is joined only when CompanyTableExists reports that table for this company.
            // GetFields makes the same probe before listing JobTask fields, so no field names the
            // JobTask alias when this join is absent. The two checks have to change together.
            if (CompanyTableExists(company, "Job Task", service, credentials))
            {
                // Matched on two column pairs: the task number together with its job number. Task
                // 100 of one job therefore never attaches to a line that belongs to another job.
                tables.Add(new TableMetadata("{Company}$Job Task", "Lines", JoinMethod.Left)
                {
                    Alias = "JobTask",
                    JoinFields = new Dictionary<string, string> { { "Job No_", "Job No_" }, { "Job Task No_", "Job Task No_" } }
                });
            }

            // Appends the dimension joins off the Lines alias, passing "Sales Line" as the table
            // name. This runs after all the fixed joins, so the dimension tables come last in the
            // returned list.
            AddDimensionTables(tables, "Lines", company, service, credentials, "Sales Line");

            // The list is returned as built, in the order of the Add calls above.
            return tables;
        }

        /// <summary>
        /// Builds the field catalogue in three stages. First comes a fixed list. Next, fields added
        /// only when a probed column or table exists. Last, fields added only at or above set
        /// version values. Each FieldMetadata gives the source alias, the column, a label and a
        /// type. The alias has to be one that GetTables defines. All probes run synchronously, and
        /// the finished list is wrapped in a completed task.
        /// </summary>
        public override System.Threading.Tasks.Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The request's company, service connection and credentials are copied to locals and
            // passed unchanged to every probe below.
            string company = request.Company;
            Dictionary<string, string> serviceConnection = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // Read once here and compared against three thresholds near the end of the method.
            var navVersion = DatabaseHelper.GetNavVersion(serviceConnection, credentials);
            // Column set of this company's Sales Line table. It drives most of the conditional
            // fields and is also handed to AddDimensionFields.
            var queryColumns = GetColumnSet(company, "Sales Line", serviceConnection, credentials);

            // The Currency and Salesperson_Purchaser column sets are each used for a single probe
            // further down: Symbol and Commission _ respectively.
            var currencyColumns = GetColumnSet(company, "Currency", serviceConnection, credentials);
            var salespersonColumns = GetColumnSet(company, "Salesperson_Purchaser", serviceConnection, credentials);

            // Used only to decide whether Job's Complete column is offered.
            var jobColumns = GetColumnSet(company, "Job", serviceConnection, credentials);

            // Fields in this initializer are listed with no column check, unlike those added after
            // it. Numeric fields that are identifiers, weights or rates set SummaryMethod to the
            // name of SummaryMethod.None, which is the string "None". Amounts and quantities leave
            // SummaryMethod unset.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Document Type", "Document type", FieldType.Lookup, true)
                {
                    // ListItems map a stored integer to a label. A line stored with Document Type
                    // 3 is shown as Credit_Memo. In the Type list further down, the values 1 to 4
                    // must stay in step with the constants that GetTables' join scripts add as
                    // [Join Type].
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit_Memo"),
                        new FieldListItemMetadata(4, "Blanket_Order"), new FieldListItemMetadata(5, "Return_Order")
                    }
                },
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text, true),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, false),
                new FieldMetadata("Lines", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, false),
                new FieldMetadata("Lines", "Type", "Line type", FieldType.Lookup, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "G/L account"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(3, "Resource"),
                        new FieldListItemMetadata(4, "Fixed asset"), new FieldListItemMetadata(5, "Charge (Item)")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.Text, true),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Shipment Date", "Shipment date", FieldType.Date, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text, true),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Quantity, true),
                new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Quantity, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Quantity, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Quantity, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.Text, false),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, false),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text, false),
                new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity Shipped", "Quantity shipped", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.Text, false),
                new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.Integer, false),
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Purchase Order No_", "Purchase number order", FieldType.Text, false),
                new FieldMetadata("Lines", "Purch_ Order Line No_", "Purchase number line order", FieldType.Text, false),
                new FieldMetadata("Lines", "Drop Shipment", "Drop shipment", FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.Text, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.Text, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
                new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount (local currency)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced (local currency)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.Text, false),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Decimal, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.Text, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Quantity, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Planned", "Planned", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Outstanding Qty_ (Base)", "Outstanding quantity (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ to Ship (Base)", "Quantity to ship (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invd_ (Base)", "Quantity shipped not invoiced (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ Shipped (Base)", "Quantity shipped (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.Text, false),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "Depreciate until FA posting date", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.Text, false),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text, false),
                new FieldMetadata("Lines", "Out-of-Stock Substitution", "Out-of-stock substitution", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Originally Ordered No_", "Originally ordered number", FieldType.Text, false),
                new FieldMetadata("Lines", "Originally Ordered Var_ Code", "Originally ordered variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1,"Customer"), new FieldListItemMetadata(2, "Vendor"), new FieldListItemMetadata(3, "Barcode")
                    }
                },
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.Text, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.Text, false),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.Text, false),
                new FieldMetadata("Lines", "Special Order", "Special order", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Special Order Purchase No_", "Special order purchase number", FieldType.Text, false),
                new FieldMetadata("Lines", "Special Order Purch_ Line No_", "Special order purchase line number", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Completely Shipped", "Completely shipped", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Requested Delivery Date", "Requested delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Promised Delivery Date", "Promised delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Shipping Time", "Shipping time", FieldType.Duration, false),
                new FieldMetadata("Lines", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.Text, false),
                new FieldMetadata("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.Date, false),
                new FieldMetadata("Lines", "Planned Shipment Date", "Planned shipment date", FieldType.Date, false),
                new FieldMetadata("Lines", "Shipping Agent Code", "Shipping agent code", FieldType.Text, false),
                new FieldMetadata("Lines", "Shipping Agent Service Code", "Shipping agent service code", FieldType.Text, false),
                new FieldMetadata("Lines", "Allow Item Charge Assignment", "Allow item charge assignment", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Return Qty_ to Receive", "Return quantity to receive", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Return Qty_ to Receive (Base)", "Return quantity to receive (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Return Qty_ Rcd_ Not Invd_", "Return quantity received not invoiced", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Ret_ Qty_ Rcd_ Not Invd_(Base)", "Return quantity received not invoiced (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_", "Return received not invoiced", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_ (LCY)", "Return received not invoiced (local currency)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Return Qty_ Received", "Return quantity received", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Return Qty_ Received (Base)", "Return quantity received (base)", FieldType.Quantity, false),
                new FieldMetadata("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "BOM Item No_", "BOM item number", FieldType.Text, false),
                new FieldMetadata("Lines", "Return Receipt No_", "Return receipt number", FieldType.Text, false),
                new FieldMetadata("Lines", "Return Receipt Line No_", "Return receipt line number", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
                new FieldMetadata("Lines", "Return Reason Code", "Return readon code", FieldType.Text, false),
                new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.YesNo, false),
                new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
                new FieldMetadata("Lines", "Package Tracking No_", "Package tracking number", FieldType.Text, false),
                new FieldMetadata("Item", "Description", "Item description", FieldType.Text, false),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.Text, false),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Decimal, false),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.YesNo, false),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.Text, false),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.Text, false),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.PhoneNumber, false),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, false),
                new FieldMetadata("ItemVendor", "Home Page", "Item vendor home page", FieldType.Url, false),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.Text, false),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.YesNo, false),
                new FieldMetadata("FixedAsset", "Description", "Fixed asset description", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Description 2", "Fixed asset description 2", FieldType.Text, false),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.Text, false),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.Text, false),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.YesNo, false),
                new FieldMetadata("Resource", "Type", "Resource type", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Person"), new FieldListItemMetadata(1, "Machine")
                    }
                },
                new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.Text, false),
                new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.PhoneNumber, false),
                new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.Email, false),
                new FieldMetadata("ResourceVendor", "Home Page", "Resource vendor home page", FieldType.Url, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, false),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, false),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.PhoneNumber, false),
                new FieldMetadata("Location", "Name", "Location name", FieldType.Text, false),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.Text, false),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.Text, false),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.PhoneNumber, false),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.Email, false),
                new FieldMetadata("TransactionType", "Description", "Transaction type description", FieldType.Text, false),
                new FieldMetadata("ShippingAgent", "Name", "Shipping agent name", FieldType.Text, false),
                new FieldMetadata("ShippingAgent", "Account No_", "Shipping agent account number", FieldType.Text, false),
                new FieldMetadata("ShippingAgent", "Internet Address", "Shipping agent internet address", FieldType.Url, false),
                new FieldMetadata("Job", "Description", "Job description", FieldType.Text, false),
                new FieldMetadata("Job", "Description 2", "Job description 2", FieldType.Text, false),
                new FieldMetadata("Job", "Status", "Job status", FieldType.Integer, false),
                new FieldMetadata("Job", "Blocked", "Job blocked", FieldType.Integer, false)
            };

            // Same probe as in GetTables, so the JobTask fields are listed exactly when the
            // JobTask join is added.
            if (CompanyTableExists(company, "Job Task", serviceConnection, credentials))
            {
                fields.Add(new FieldMetadata("JobTask", "Description", "Job task description", FieldType.Text, false));
                // Offered as a plain integer with no ListItems, so no labels are attached to its
                // values.
                fields.Add(new FieldMetadata("JobTask", "Job Task Type", "Job task type", FieldType.Integer, false));
            }

            // From here, each field is added only when the probed column exists in the company's
            // Sales Line table. No field is listed for a column that table lacks.
            if (queryColumns.Contains("VAT _"))
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});

            // An identifier, so like the other IDs it is marked with the "None" summary method.
            if (queryColumns.Contains("Dimension Set ID"))
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});

            // Probes the Currency column set, not Sales Line, because this field belongs to the
            // Currency alias.
            if (currencyColumns.Contains("Symbol"))
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, false));

            // A rate rather than an amount, so it carries the "None" summary method like the other
            // percentages.
            if (queryColumns.Contains("Line Discount _"))
                fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false){SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});

            // Same pattern as the other percentages: probed on its own column and marked with the
            // "None" summary method.
            if (queryColumns.Contains("Profit _"))
                fields.Add(new FieldMetadata("Lines", "Profit _", "Profit %", FieldType.Percentage, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});

            // A text code, so no summary method is set.
            if (queryColumns.Contains("VAT Clause Code"))
                fields.Add(new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text, false));

            // One probe gates two fields. When IC Partner Ref_ Type exists, IC Partner Reference
            // is added too, without a check of its own.
            if (queryColumns.Contains("IC Partner Ref_ Type"))
            {
                // The lookup has no entries for 3 or 4, so those stored values get no label from
                // this list.
                fields.Add(new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1,"G/L account"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(5, "Charge (Item)"),
                        new FieldListItemMetadata(6,"Cross reference"), new FieldListItemMetadata(7, "Common item number"), new FieldListItemMetadata(8, "Vendor item number")
                    }
                });
                // Added under the same check as the reference type above.
                fields.Add(new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.Text, false));
            }

            #region Prepayment fields

            // Every field in this region is gated on the single Prepayment _ column. That includes
            // IC Partner Code, which is not probed on its own.
            if (queryColumns.Contains("Prepayment _"))
            {
                // The prepayment percentage is the probed column itself, marked with the "None"
                // summary method like the other rates.
                fields.Add(new FieldMetadata("Lines", "Prepayment _", "Prepayment %", FieldType.Percentage, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Line Amount", "Prepayment line amount", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amt_ Inv_", "Prepayment amount invoiced", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amt_ Incl_ VAT", "Prepayment amount including tax", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment Amount", "Prepayment amount", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Base Amt_", "Prepayment tax base amount", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT _", "Prepayment tax %", FieldType.Percentage, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});
                // Uses the same four labels as VAT Calculation Type in the fixed list.
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Calc_ Type", "Prepayment tax calculation type", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax")
                    }
                });
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT Identifier", "Prepayment tax identifier", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Area Code", "Prepayment tax area code", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Liable", "Prepayment tax liable", FieldType.YesNo, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Group Code", "Prepayment tax group code", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt Amt to Deduct", "Prepayment amount to deduct", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt Amt Deducted", "Prepayment amount deducted", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.YesNo, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amount Inv_ Incl_ VAT", "Prepayment amount invoiced including tax", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amount Inv_ (LCY)", "Prepayment amount invoiced (local currency)", FieldType.Decimal, false));
                // Lists a Lines column under the prepayment gate, so it appears only when
                // Prepayment _ exists.
                fields.Add(new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Amount Inv_ (LCY)", "Prepayment tax amount invoiced (local currency)", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT Difference", "Prepayment tax difference", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt VAT Diff_ to Deduct", "Prepayment tax difference to deduct", FieldType.Decimal, false));
                fields.Add(new FieldMetadata("Lines", "Prepmt VAT Diff_ Deducted", "Prepayment tax difference deducted", FieldType.Decimal, false));
            }

            #endregion

            // The assemble-to-order pair shares a single probe on its first column.
            if (queryColumns.Contains("Qty_ to Assemble to Order"))
            {
                // Both quantities leave SummaryMethod unset, like the fixed quantity fields.
                fields.Add(new FieldMetadata("Lines", "Qty_ to Assemble to Order", "Quantity to assemble to order", FieldType.Quantity, false));
                fields.Add(new FieldMetadata("Lines", "Qty_ to Asm_ to Order (Base)", "Quantity to assemble to order (base)", FieldType.Quantity, false));
            }

            // Job Task No_ on the line is probed among the Sales Line columns, separately from the
            // Job Task table probe. A database can therefore list this field without the JobTask
            // join, or the join without this field.
            if (queryColumns.Contains("Job Task No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, false));
                // An entry number, so it is marked with the "None" summary method.
                fields.Add(new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.Integer, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});
            }

            // Probed among the salesperson columns. It belongs to the Salesperson alias, which
            // hangs from Header.
            if (salespersonColumns.Contains("Commission _"))
                fields.Add(new FieldMetadata("Salesperson", "Commission _", "Salesperson commission %", FieldType.Percentage, false){ SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)});

            // Probed among the Job columns and listed under the Job alias.
            if (jobColumns.Contains("Complete"))
                fields.Add(new FieldMetadata("Job", "Complete", "Job complete", FieldType.YesNo, false));

            // Dimension fields are appended after the column-checked fields and before the
            // version-gated ones. They receive the Sales Line column set.
            AddDimensionFields(fields, company, serviceConnection, credentials, queryColumns);

            // The version gates are cumulative. With navVersion 80190, the first two blocks apply
            // and the third does not. With 71039, none of them apply.
            if (navVersion >= 71040)
            {
                fields.Add(new FieldMetadata("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.YesNo, false));
            }

            // Three fields share this threshold: tax category and two deferral fields.
            if (navVersion >= 80190)
            {
                fields.Add(new FieldMetadata("Lines", "Tax Category", "Tax category", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.Date, false));
            }

            // The highest threshold, which adds four more Lines fields.
            if (navVersion >= 91481)
            {
                fields.Add(new FieldMetadata("Lines", "Shipped Not Inv_ (LCY) No VAT", "Shipped not invoiced (local currency) no tax", FieldType.Decimal, false));
                // Lookup labels for the stored values 0 to 2.
                fields.Add(new FieldMetadata("Lines", "Line Discount Calculation", "Line discount calculation", FieldType.Lookup, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "None"), new FieldListItemMetadata(1, "Percentage"), new FieldListItemMetadata(2, "Amount")
                    }
                });
                fields.Add(new FieldMetadata("Lines", "Subtype", "Subtype", FieldType.Text, false));
                fields.Add(new FieldMetadata("Lines", "Price description", "Price description", FieldType.Text, false));
            }

            // Wraps the finished list in a completed task. All the probing above has already run
            // synchronously on the caller's thread.
            return System.Threading.Tasks.Task.FromResult(fields);
        }
    }
}
