/*
 * Describes sales transaction lines to a generic connector. The class declares a join graph of
 * company-prefixed tables rooted at the sales line table, plus a catalog of readable fields over
 * those joins. GetTables and GetFields both query the target database as they run: they test
 * whether tables and columns exist and read a version number, so their output differs from one
 * database to another. The two methods are tied by alias strings, because every field names the
 * alias of the table it is read from. An alias used in GetFields must therefore be declared by
 * GetTables under the same condition. GetEntityMetadata returns fixed values and touches no
 * database.
 */
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The entity key given here is the same string GetEntityMetadata returns, so a rename has to
    /// change both places to keep them identical.
    /// </summary>
    [EntityAttribute("sales-transaction-line", false, false)]
    public class SalesTransactionLine : BaseEntity
    {
        /// <summary>
        /// Ignores the request entirely and wraps a fixed metadata object in an already completed
        /// task, so no connection or credential is needed and the call never blocks.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("sales-transaction-line", "Sales transaction lines", true, false));
        }

        /// <summary>
        /// Builds the list of tables to join, each named with the literal "{Company}" token, which
        /// this method leaves in place; company, service and credentials are used only for the Job
        /// Task existence check and the dimension call. Apart from the root, every entry names a
        /// parent alias as its second argument and gives its join columns either as a flat array of
        /// (own column, parent column) pairs or, when that array is empty, through JoinFields. A
        /// new list is built on every call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each parent alias appears earlier in the list than the entries that join to it:
            // Lines first, Header before Salesperson, Item before ItemVendor and Resource before
            // ResourceVendor.
            List<TableMetadata> tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Sales Line")
                {
                    // Lines is the root: it has no parent, and every chain of parents in this list
                    // leads back to it. The same alias string is the first argument of most fields
                    // in GetFields.
                    Alias = "Lines"
                },
                new TableMetadata("{Company}$Sales Header", "Lines", JoinMethod.JOIN, new string[] { })
                {
                    // Joined with JOIN rather than LEFTOUTERJOIN, unlike the other entries listed
                    // here, so a line with no matching header row drops out of the results instead
                    // of appearing with empty header columns. The header is matched on both
                    // document number and document type, so a header whose number equals the
                    // line's but whose type differs is not paired with it; with two key pairs the
                    // columns go in JoinFields and the array stays empty.
                    Alias = "Header",
                    JoinFields = new Dictionary<string, string>() { { "No_", "Document No_" }, { "Document Type", "Document Type" } }
                },
                new TableMetadata("{Company}$Item", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "No_", "Join Type", "Type" })
                {
                    // The script adds a constant Join Type of 2 to every item row, and the array
                    // pairs it with the line's Type column alongside the number, so an item
                    // attaches only to lines of type 2, which GetFields labels Item. Example: a
                    // line with Type 1 and No_ "1000" finds no item even if item "1000" exists; it
                    // can only match the G/L account entry, whose constant is 1.
                    Alias = "Item",
                    Script = "select *, 2 as [Join Type] from [{Company}$Item]"
                },
                new TableMetadata("{Company}$Vendor", "Item", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "Vendor No_" })
                {
                    // Joins to Item rather than Lines, reading the vendor number from the item
                    // row; when the line has no item, Item's columns are null and this vendor join
                    // finds nothing either. The vendor table appears twice in this list, so each
                    // copy needs its own alias to keep ItemVendor and ResourceVendor columns
                    // apart.
                    Alias = "ItemVendor"
                },
                new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Constant 1 ties G/L accounts to lines whose Type is 1, the G/L account entry
                    // in the Type list; the pattern is the same as for the Item join.
                    Alias = "GLAccount",
                    Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]"
                },
                new TableMetadata("{Company}$Fixed Asset", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Constant 4 ties fixed assets to lines of Type 4. None of the four scripted
                    // lookups carries the constant 5, so for Type 5 (Charge (Item)) lines the
                    // Item, GLAccount, FixedAsset and Resource columns all come back null.
                    Alias = "FixedAsset",
                    Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]"
                },
                new TableMetadata("{Company}$Resource", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "No_", "Join Type", "Type" })
                {
                    // Constant 3 ties resources to lines of Type 3; this alias is also the parent
                    // of ResourceVendor below.
                    Alias = "Resource",
                    Script = "select *, 3 as [Join Type] from [{Company}$Resource]"
                },
                new TableMetadata("{Company}$Vendor", "Resource", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "Vendor No_" })
                {
                    // Second copy of the vendor table, reached through the resource's Vendor No_
                    // rather than the item's; it yields nulls whenever the line is not a resource
                    // line or the resource has no vendor.
                    Alias = "ResourceVendor"
                },
                new TableMetadata("{Company}$Currency", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "Code", "Currency Code" })
                {
                    // Matched on the line's own Currency Code, not the header's; GetFields exposes
                    // both codes as separate fields.
                    Alias = "Currency"
                },
                new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.LEFTOUTERJOIN, new string[] { "Code", "Salesperson Code" })
                {
                    // Hangs off Header, since the salesperson code is read from the header row;
                    // because Header is an inner join, this lookup only applies to lines that kept
                    // their header.
                    Alias = "Salesperson"
                },
                new TableMetadata("{Company}$Location", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "Code", "Location Code" })
                {
                    // Location, transaction type, shipping agent and job all use the single-pair
                    // array form, matching the lookup's key column to a code or number column on
                    // the line.
                    Alias = "Location"
                },
                new TableMetadata("{Company}$Transaction Type", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "Code", "Transaction Type" })
                {
                    Alias = "TransactionType"
                },
                new TableMetadata("{Company}$Shipping Agent", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "Code", "Shipping Agent Code" })
                {
                    Alias = "ShippingAgent"
                },
                new TableMetadata("{Company}$Job", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { "No_", "Job No_" })
                {
                    // Job is always joined; the Job Task lookup below, also parented on Lines, is
                    // added only when that table exists.
                    Alias = "Job"
                }
            };

            // Added only when the company has a Job Task table. GetFields repeats this exact check
            // before adding the JobTask fields, so the alias and its fields appear or disappear
            // together; the two checks must change together, or fields would name an alias that is
            // not joined. A task is matched on job number and job task number together, so the
            // pairs go in JoinFields.
            if (BaseEntity.CompanyTableExists(company, "Job Task", service, credentials))
            {
                tables.Add(new TableMetadata("{Company}$Job Task", "Lines", JoinMethod.LEFTOUTERJOIN, new string[] { })
                {
                    Alias = "JobTask",
                    JoinFields = new Dictionary<string, string>() { { "Job No_", "Job No_" }, { "Job Task No_", "Job Task No_" } }
                });
            }

            // Dimension tables are appended last, after the fixed and optional entries, under the
            // Lines alias and for the "Sales Line" base table; GetFields makes the matching
            // AddDimensionFields call.
            BaseEntity.AddDimensionTables(tables, "Lines", company, service, credentials, "Sales Line");

            // The returned order is the literal entries, then the optional Job Task entry, then
            // whatever the dimension helper appended.
            return tables;
        }

        /// <summary>
        /// Builds the field catalog in two stages: a fixed list that is always returned, then
        /// optional fields added group by group when a database probe shows the column, table or
        /// version they need. Each field's first argument is a table alias from GetTables, its
        /// second the raw column name and its third a display label. A call makes one version read,
        /// five column-set reads, a table check and the dimension helper's work, and nothing here
        /// is cached between calls.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Service and credentials are taken from the request once and reused for every probe
            // below.
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // The company is used only to name tables for the probes below and the dimension call;
            // the fields themselves carry aliases, not company-prefixed names.
            string company = request.Company;

            // Read once and compared near the end against three integer thresholds; each
            // comparison uses >=, so a higher version gets every block that a lower one gets.
            int navVersion = DatabaseHelper.GetNavVersion(service, credentials);

            // Each set holds the column names of one company table and is tested with Contains
            // before an optional field is added, so such a field is offered only when its column
            // exists. Fields on Item, the vendor aliases, Location and the other lookups have no
            // such test and are always listed.
            HashSet<string> lineColumns = BaseEntity.GetColumnSet(company, "Sales Line", service, credentials);
            HashSet<string> headerColumns = BaseEntity.GetColumnSet(company, "Sales Header", service, credentials);
            HashSet<string> currencyColumns = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
            HashSet<string> salespersonColumns = BaseEntity.GetColumnSet(company, "Salesperson_Purchaser", service, credentials);
            HashSet<string> jobColumns = BaseEntity.GetColumnSet(company, "Job", service, credentials);

            // These fields are always present. For EXTRALIST fields, ListItems pairs stored
            // integers with labels: a Document Type of 2 reads as Invoice and a Type of 3 as
            // Resource. Some fields set SummaryMethod to the enum's name, the string "SUM", rather
            // than to the enum value itself. The same column name can appear under several
            // aliases, such as Description on Lines, Item and FixedAsset, because the alias tells
            // them apart.
            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Document Type", "Document type", FieldType.EXTRALIST, true) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit_Memo"), new FieldListItemMetadata(4, "Blanket_Order"), new FieldListItemMetadata(5, "Return_Order")}},
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.VARCHAR, true),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.INT32),
                new FieldMetadata("Lines", "Sell-to Customer No_", "Sell to customer number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Type", "Line type", FieldType.EXTRALIST, true) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(1, "G/L account"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(3, "Resource"), new FieldListItemMetadata(4, "Fixed asset"), new FieldListItemMetadata(5, "Charge (Item)")}},
                new FieldMetadata("Lines", "No_", "Number", FieldType.VARCHAR, true),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Shipment Date", "Shipment date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Description", "Description", FieldType.VARCHAR, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.VARCHAR, true),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.DECIMAL, true),
                new FieldMetadata("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ to Ship", "Quantity to ship", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.CURRENCY, true),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.CURRENCY, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.CURRENCY, true),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.DECIMAL) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.DECIMAL) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.DECIMAL) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invoiced", "Quantity shipped not invoiced", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Shipped Not Invoiced", "Shipped not invoiced", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Quantity Shipped", "Quantity shipped", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Shipment Line No_", "Shipment line number", FieldType.INT32),
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Purchase Order No_", "Purchase number order", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Purch_ Order Line No_", "Purchase number line order", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Drop Shipment", "Drop shipment", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax")}},
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Area", "Area", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount (local currency)", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Shipped Not Invoiced (LCY)", "Shipped not invoiced (local currency)", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.CURRENCY),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.CURRENCY),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.CURRENCY),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.DECIMAL) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Planned", "Planned", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Outstanding Qty_ (Base)", "Outstanding quantity (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ to Invoice (Base)", "Quantity to invoice (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ to Ship (Base)", "Quantity to ship (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ Shipped Not Invd_ (Base)", "Quantity shipped not invoiced (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ Shipped (Base)", "Quantity shipped (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Qty_ Invoiced (Base)", "Quantity invoiced (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "Depreciate until FA posting date", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Out-of-Stock Substitution", "Out-of-stock substitution", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Originally Ordered No_", "Originally ordered number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Originally Ordered Var_ Code", "Originally ordered variant code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(1, "Customer"), new FieldListItemMetadata(2, "Vendor"), new FieldListItemMetadata(3, "Barcode")}},
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Special Order", "Special order", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Special Order Purchase No_", "Special order purchase number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Special Order Purch_ Line No_", "Special order purchase line number", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Completely Shipped", "Completely shipped", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Requested Delivery Date", "Requested delivery date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Promised Delivery Date", "Promised delivery date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Shipping Time", "Shipping time", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Planned Shipment Date", "Planned shipment date", FieldType.DATETIME),
                new FieldMetadata("Lines", "Shipping Agent Code", "Shipping agent code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Shipping Agent Service Code", "Shipping agent service code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Allow Item Charge Assignment", "Allow item charge assignment", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Return Qty_ to Receive", "Return quantity to receive", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Return Qty_ to Receive (Base)", "Return quantity to receive (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Return Qty_ Rcd_ Not Invd_", "Return quantity received not invoiced", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Ret_ Qty_ Rcd_ Not Invd_(Base)", "Return quantity received not invoiced (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_", "Return received not invoiced", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Return Rcd_ Not Invd_ (LCY)", "Return received not invoiced (local currency)", FieldType.CURRENCY),
                new FieldMetadata("Lines", "Return Qty_ Received", "Return quantity received", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Return Qty_ Received (Base)", "Return quantity received (base)", FieldType.DECIMAL),
                new FieldMetadata("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "BOM Item No_", "BOM item number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Return Receipt No_", "Return receipt number", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Return Receipt Line No_", "Return receipt line number", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Lines", "Return Reason Code", "Return readon code", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.BOOLEAN),
                new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.VARCHAR),
                new FieldMetadata("Lines", "Package Tracking No_", "Package tracking number", FieldType.VARCHAR),
                new FieldMetadata("Item", "Description", "Item description", FieldType.VARCHAR),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.VARCHAR),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.CURRENCY),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.BOOLEAN),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.VARCHAR),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.VARCHAR),
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.VARCHAR),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.VARCHAR),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.PHONE_NUMBER),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.EMAIL),
                new FieldMetadata("ItemVendor", "Home Page", "Item vendor home page", FieldType.URL),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.VARCHAR),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.BOOLEAN),
                new FieldMetadata("FixedAsset", "Description", "Fixed asset description", FieldType.VARCHAR),
                new FieldMetadata("FixedAsset", "Description 2", "Fixed asset description 2", FieldType.VARCHAR),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.VARCHAR),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.VARCHAR),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.BOOLEAN),
                new FieldMetadata("Resource", "Type", "Resource type", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Person"), new FieldListItemMetadata(1, "Machine")}},
                new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.VARCHAR),
                new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.VARCHAR),
                new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.VARCHAR),
                new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.PHONE_NUMBER),
                new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.EMAIL),
                new FieldMetadata("ResourceVendor", "Home Page", "Resource vendor home page", FieldType.URL),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.VARCHAR),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.VARCHAR),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.EMAIL),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.PHONE_NUMBER),
                new FieldMetadata("Location", "Name", "Location name", FieldType.VARCHAR),
                new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.VARCHAR),
                new FieldMetadata("Location", "Contact", "Location contact", FieldType.VARCHAR),
                new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.PHONE_NUMBER),
                new FieldMetadata("Location", "E-Mail", "Location email", FieldType.EMAIL),
                new FieldMetadata("TransactionType", "Description", "Transaction type description", FieldType.VARCHAR),
                new FieldMetadata("ShippingAgent", "Name", "Shipping agent name", FieldType.VARCHAR),
                new FieldMetadata("ShippingAgent", "Account No_", "Shipping agent account number", FieldType.VARCHAR),
                new FieldMetadata("ShippingAgent", "Internet Address", "Shipping agent internet address", FieldType.URL),
                new FieldMetadata("Job", "Description", "Job description", FieldType.VARCHAR),
                new FieldMetadata("Job", "Description 2", "Job description 2", FieldType.VARCHAR),
                new FieldMetadata("Job", "Status", "Job status", FieldType.INT32),
                new FieldMetadata("Job", "Blocked", "Job blocked", FieldType.INT32),
                new FieldMetadata("Header", "Document Date", "Document date", FieldType.DATETIME),
                new FieldMetadata("Header", "Bill-to Customer No_", "Header bill to customer number", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Name", "Header bill to name", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Name 2", "Header bill to name 2", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Address", "Header bill to address", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Address 2", "Header bill to address 2", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to City", "Header bill to city", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Contact", "Header bill to contact", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to Post Code", "Header bill to postal code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Bill-to County", "Header bill to state", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Customer No_", "Header sell to customer number", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Customer Name", "Header sell to customer name", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Address", "Header sell to address", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Address 2", "Header sell to address 2", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to City", "Header sell to city", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Contact", "Header sell to contact", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to Post Code", "Header sell to postal code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Sell-to County", "Header sell to state", FieldType.VARCHAR),
                new FieldMetadata("Header", "Order Date", "Header order date", FieldType.DATETIME),
                new FieldMetadata("Header", "Posting Date", "Header posting date", FieldType.DATETIME),
                new FieldMetadata("Header", "Shipment Date", "Header shipment date", FieldType.DATETIME),
                new FieldMetadata("Header", "Posting Description", "Header posting description", FieldType.VARCHAR),
                new FieldMetadata("Header", "Due Date", "Header due date", FieldType.DATETIME),
                new FieldMetadata("Header", "Customer Posting Group", "Header customer posting group", FieldType.VARCHAR),
                new FieldMetadata("Header", "Currency Factor", "Header exchange rate", FieldType.DECIMAL) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)},
                new FieldMetadata("Header", "Prices Including VAT", "Header prices include tax", FieldType.BOOLEAN),
                new FieldMetadata("Header", "On Hold", "Header on hold", FieldType.VARCHAR),
                new FieldMetadata("Header", "Salesperson Code", "Header salesperson code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Currency Code", "Header currency code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Payment Terms Code", "Header payment terms code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Location Code", "Header location code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Reason Code", "Header reason code", FieldType.VARCHAR),
                new FieldMetadata("Header", "Responsibility Center", "Header responsibility center", FieldType.VARCHAR),
                new FieldMetadata("Header", "Status", "Header status", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Open"), new FieldListItemMetadata(1, "Released"), new FieldListItemMetadata(2, "Pending Approval"), new FieldListItemMetadata(3, "Pending Prepayment")}},
                new FieldMetadata("Header", "External Document No_", "Header external document number", FieldType.VARCHAR),
                new FieldMetadata("Header", "Correction", "Header correction", FieldType.BOOLEAN)
            };

            // From here on, each block runs only if the probed table has the column; a missing
            // column simply leaves the field out and raises no error. The same string is tested
            // and then passed to FieldMetadata, so an edit must change both.
            if (lineColumns.Contains("VAT _"))
            {
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            // Gets SUM as its summary method, like several integer fields in the fixed list.
            // lineColumns is also handed to AddDimensionFields later, so the dimension helper sees
            // the same column snapshot.
            if (lineColumns.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            // Header fields are tested against headerColumns; each test has to use the set taken
            // from the table its alias joins.
            if (headerColumns.Contains("Payment Discount _"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Discount _", "Header payment discount %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            // Like every optional test here, this only adds a field and never removes one from the
            // fixed list.
            if (headerColumns.Contains("Payment Method Code"))
            {
                fields.Add(new FieldMetadata("Header", "Payment Method Code", "Header payment method code", FieldType.VARCHAR));
            }

            // Currency columns come from their own probe of the Currency table, the one the
            // Currency alias joins.
            if (currencyColumns.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.VARCHAR));
            }

            // Same condition as the Job Task join in GetTables; both fields read from the JobTask
            // alias, which exists only when this test passes. Job Task Type is exposed as a raw
            // INT32 with no label list.
            if (BaseEntity.CompanyTableExists(company, "Job Task", service, credentials))
            {
                fields.Add(new FieldMetadata("JobTask", "Description", "Job task description", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("JobTask", "Job Task Type", "Job task type", FieldType.INT32));
            }

            // Percentage columns such as this one use FINANCIAL_PERCENTAGE with a SUM summary
            // method.
            if (lineColumns.Contains("Line Discount _"))
            {
                fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            if (lineColumns.Contains("Profit _"))
            {
                fields.Add(new FieldMetadata("Lines", "Profit _", "Profit %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            if (lineColumns.Contains("VAT Clause Code"))
            {
                fields.Add(new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.VARCHAR));
            }

            // One column test gates two fields. The reference-type list labels only 1, 2 and 5 to
            // 8, so a stored 3 or 4 has no label here.
            if (lineColumns.Contains("IC Partner Ref_ Type"))
            {
                fields.Add(new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(1, "G/L account"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(5, "Charge (Item)"), new FieldListItemMetadata(6, "Cross reference"), new FieldListItemMetadata(7, "Common item number"), new FieldListItemMetadata(8, "Vendor item number")}});
                fields.Add(new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.VARCHAR));
            }

            // The Prepayment _ column gates twenty-two fields at once, IC Partner Code among them.
            // A field placed in this block is tied to the Prepayment _ test, not to a test of its
            // own column.
            if (lineColumns.Contains("Prepayment _"))
            {
                fields.Add(new FieldMetadata("Lines", "Prepayment _", "Prepayment %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Line Amount", "Prepayment line amount", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amt_ Inv_", "Prepayment amount invoiced", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amt_ Incl_ VAT", "Prepayment amount including tax", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepayment Amount", "Prepayment amount", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Base Amt_", "Prepayment tax base amount", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT _", "Prepayment tax %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
                // Uses the same four labels, 0 to 3, as VAT Calculation Type in the fixed list.
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Calc_ Type", "Prepayment tax calculation type", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "Normal"), new FieldListItemMetadata(1, "Reverse charge"), new FieldListItemMetadata(2, "Full"), new FieldListItemMetadata(3, "Sales tax")}});
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT Identifier", "Prepayment tax identifier", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Area Code", "Prepayment tax area code", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Liable", "Prepayment tax liable", FieldType.BOOLEAN));
                fields.Add(new FieldMetadata("Lines", "Prepayment Tax Group Code", "Prepayment tax group code", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Prepmt Amt to Deduct", "Prepayment amount to deduct", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt Amt Deducted", "Prepayment amount deducted", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.BOOLEAN));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amount Inv_ Incl_ VAT", "Prepayment amount invoiced including tax", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ Amount Inv_ (LCY)", "Prepayment amount invoiced (local currency)", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Prepmt_ VAT Amount Inv_ (LCY)", "Prepayment tax amount invoiced (local currency)", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepayment VAT Difference", "Prepayment tax difference", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt VAT Diff_ to Deduct", "Prepayment tax difference to deduct", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Prepmt VAT Diff_ Deducted", "Prepayment tax difference deducted", FieldType.CURRENCY));
            }

            // Both assemble-to-order quantities depend on the test of the first column only.
            if (lineColumns.Contains("Qty_ to Assemble to Order"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ to Assemble to Order", "Quantity to assemble to order", FieldType.DECIMAL));
                fields.Add(new FieldMetadata("Lines", "Qty_ to Asm_ to Order (Base)", "Quantity to assemble to order (base)", FieldType.DECIMAL));
            }

            // This test looks only at Lines columns and is separate from the Job Task table check
            // above, so Job Task No_ can be listed even when the JobTask alias is not joined.
            if (lineColumns.Contains("Job Task No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.INT32) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            // Commission _ is tested against the Salesperson table's own column set and is summed
            // like the line percentages.
            if (salespersonColumns.Contains("Commission _"))
            {
                fields.Add(new FieldMetadata("Salesperson", "Commission _", "Salesperson commission %", FieldType.FINANCIAL_PERCENTAGE) {SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM)});
            }

            // Job Complete is a BOOLEAN, whereas the fixed Job Status and Blocked fields are plain
            // INT32 values.
            if (jobColumns.Contains("Complete"))
            {
                fields.Add(new FieldMetadata("Job", "Complete", "Job complete", FieldType.BOOLEAN));
            }

            // Each remaining header test adds one field gated on its own column, so any subset of
            // these header fields can be present.
            if (headerColumns.Contains("Bill-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Bill-to Country_Region Code", "Header bill to country/region code", FieldType.VARCHAR));
            }

            if (headerColumns.Contains("Sell-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Sell-to Country_Region Code", "Header sell to country/region code", FieldType.VARCHAR));
            }

            if (headerColumns.Contains("Sell-to Contact No_"))
            {
                fields.Add(new FieldMetadata("Header", "Sell-to Contact No_", "Header sell to contact number", FieldType.VARCHAR));
            }

            if (headerColumns.Contains("Campaign No_"))
            {
                fields.Add(new FieldMetadata("Header", "Campaign No_", "Header campaign number", FieldType.VARCHAR));
            }

            if (headerColumns.Contains("Opportunity No_"))
            {
                fields.Add(new FieldMetadata("Header", "Opportunity No_", "Header opportunity number", FieldType.VARCHAR));
            }

            if (headerColumns.Contains("Assigned User ID"))
            {
                fields.Add(new FieldMetadata("Header", "Assigned User ID", "Header assigned user ID", FieldType.VARCHAR));
            }

            // Dimension fields are appended after all column-based fields and before the
            // version-based ones.
            BaseEntity.AddDimensionFields(fields, company, service, credentials, lineColumns);

            // The version blocks are tested independently with >=, so they stack. Example: a
            // navVersion of 80500 passes 71040 and 80190 but not 91481, giving Recalculate Invoice
            // Disc_ plus Tax Category, Deferral Code and Returns Deferral Start Date, but none of
            // the four fields in the last block. Fields in these blocks depend on the version
            // alone, with no column check.
            if (navVersion >= 71040)
            {
                fields.Add(new FieldMetadata("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.BOOLEAN));
            }

            // Three fields share this threshold and are added or left out together.
            if (navVersion >= 80190)
            {
                fields.Add(new FieldMetadata("Lines", "Tax Category", "Tax category", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.DATETIME));
            }

            // Line Discount Calculation labels stored values 0, 1 and 2; Subtype and Price
            // description are plain VARCHAR values.
            if (navVersion >= 91481)
            {
                fields.Add(new FieldMetadata("Lines", "Shipped Not Inv_ (LCY) No VAT", "Shipped not invoiced (local currency) no tax", FieldType.CURRENCY));
                fields.Add(new FieldMetadata("Lines", "Line Discount Calculation", "Line discount calculation", FieldType.EXTRALIST) {ListItems = new List<FieldListItemMetadata>{ new FieldListItemMetadata(0, "None"), new FieldListItemMetadata(1, "Percentage"), new FieldListItemMetadata(2, "Amount")}});
                fields.Add(new FieldMetadata("Lines", "Subtype", "Subtype", FieldType.VARCHAR));
                fields.Add(new FieldMetadata("Lines", "Price description", "Price description", FieldType.VARCHAR));
            }

            // All database work above runs synchronously on the calling thread, so the returned
            // task is already complete and awaiting it does no further I/O.
            return Task.FromResult(fields);
        }
    }
}
