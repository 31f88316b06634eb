/*
 * Describes a reporting entity for posted sales credit memo lines stored in company-prefixed SQL
 * tables. It publishes the entity's metadata, builds a join graph rooted at the line table, and
 * lists the fields a caller may select from that graph. GetTables and GetFields must stay in step:
 * each field names a table alias, and the optional Job Task table and its fields depend on the
 * same existence check in both methods. GetFields reads the column sets of four tables and a
 * version number once per call. It then adds optional fields only when their column or version
 * test passes, so the field list matches the schema of the database being queried.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The class declares no fields and caches nothing. Each call to GetTables or GetFields therefore
/// runs its database lookups again and returns newly built lists, so a caller that needs both for
/// one company must pass the same company, service and credentials to each.
/// </summary>
[Entity("posted-sales-credit-memo-line")]
public class SalesCreditMemoLine : BaseEntity
{
    /// <summary>
    /// The entity name passed here must match the route string in the Entity attribute on the
    /// class.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        => Task.FromResult(new EntityMetadata("posted-sales-credit-memo-line", "Posted sales credit memo lines", true, false));

    /// <summary>
    /// Builds the join graph for one company. "Lines" is the root table. Every other alias hangs
    /// off "Lines", "Header", "Item" or "Resource", and a parent alias must appear in the list
    /// before any table that joins to it. Each joinFields pair reads as the target column first,
    /// then the parent column.
    /// </summary>
    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Item, G/L account, fixed asset and resource all join on the same line "No_" and on the
        // Type value each carries as [Join Type]. So for any one line, only the master that
        // matches its Type has a row, and the others come back empty. The two vendor tables share a table name and differ only by alias. The
        // aliases must stay unique, and they are the names GetFields uses.
        var tables = new List<TableMetadata>
        {
            // Posted sales credit memo lines — main table
            new TableMetadata("{Company}$Sales Cr_Memo Line") { Alias = "Lines" },

            // Posted sales credit memo header — document header
            new TableMetadata("{Company}$Sales Cr_Memo Header", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "Document No_"]) { Alias = "Header" },

            // Item master
            new TableMetadata("{Company}$Item", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "No_", "Join Type", "Type"]) { Alias = "Item", Script = "select *, 2 as [Join Type] from [{Company}$Item]" },

            // Item → preferred vendor
            new TableMetadata("{Company}$Vendor", "Item", join: JoinMethod.WithCompany,
                joinFields: ["No_", "Vendor No_"]) { Alias = "ItemVendor" },

            // G/L account
            new TableMetadata("{Company}$G_L Account", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "No_", "Join Type", "Type"]) { Alias = "GLAccount", Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]" },

            // Fixed asset master
            new TableMetadata("{Company}$Fixed Asset", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "No_", "Join Type", "Type"]) { Alias = "FixedAsset", Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]" },

            // Resource master
            new TableMetadata("{Company}$Resource", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "No_", "Join Type", "Type"]) { Alias = "Resource", Script = "select *, 3 as [Join Type] from [{Company}$Resource]" },

            // Resource → preferred vendor
            new TableMetadata("{Company}$Vendor", "Resource", join: JoinMethod.WithCompany,
                joinFields: ["No_", "Vendor No_"]) { Alias = "ResourceVendor" },

            // Currency table — on document header so it covers all line types
            new TableMetadata("{Company}$Currency", "Header", join: JoinMethod.WithCompany,
                joinFields: ["Code", "Currency Code"]) { Alias = "Currency" },

            // Location master — on each line
            new TableMetadata("{Company}$Location", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["Code", "Location Code"]) { Alias = "Location" },

            // Transaction type
            new TableMetadata("{Company}$Transaction Type", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["Code", "Transaction Type"]) { Alias = "TransactionType" },

            // Job master
            new TableMetadata("{Company}$Job", "Lines", join: JoinMethod.WithCompany,
                joinFields: ["No_", "Job No_"]) { Alias = "Job" },
        };

        // Job Task — only when the table exists
        if (BaseEntity.CompanyTableExists(company, "Job Task", service, credentials))
        {
            // Job Task is keyed by the job and the task together. Both fields go into JoinFields,
            // so a line with a job number but no task number matches no task row.
            tables.Add(new TableMetadata("{Company}$Job Task", "Lines", join: JoinMethod.WithCompany)
            {
                Alias = "JobTask",
                JoinFields = new Dictionary<string, string>
                {
                    ["Job No_"]      = "Job No_",
                    ["Job Task No_"] = "Job Task No_"
                }
            });
        }

        // Dimension tables join to "Lines"; mainTableSuffix names the line table itself, so it must
        // match the table used in the main entry and in the GetColumnSet call in GetFields.
        BaseEntity.AddDimensionTables(tables, "Lines", company, service, credentials, mainTableSuffix: "Sales Cr_Memo Line");

        // A worked case for the master joins above: the scripts tag rows with 1, 2, 3 and 4, and
        // GetFields labels those codes as G/L account, Item, Resource and Fixed asset. A line with
        // Type 5 ("Charge (Item)") matches none of them, so all four master aliases are empty for
        // it. ItemVendor and ResourceVendor hang off Item and Resource, so they are empty as well.
        // The returned order is the fixed entries, then JobTask if added, then whatever
        // AddDimensionTables appended last.
        return tables;
    }

    /// <summary>
    /// Each field's first argument must be an alias returned by GetTables. Fields from the
    /// conditional tables and columns are added under the same conditions used there. Otherwise a
    /// field could point at a table or column that is absent from this database.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // The request values are copied into locals because every helper below takes them as
        // separate arguments. The same three values must reach GetTables for the aliases offered
        // here to be joined there.
        var      company    = request.Company;
        var      service    = request.Service;
        // The company string goes only to the column-set, table-existence and dimension helpers.
        // GetNavVersion takes only service and credentials, so the version gate is not tied to any
        // one company.
        var      credentials= request.Credentials;
        // The version gate is used only for the fields at the end of this method. All other
        // optional fields rely on column presence instead.
        int      navVersion = DatabaseHelper.GetNavVersion(service, credentials);
        // These column sets are read once. Every optional field below is then tested against the
        // set of its own table.
        // Using the wrong set would offer a column that the query can't find.
        var      lineColumns = BaseEntity.GetColumnSet(company, "Sales Cr_Memo Line", service, credentials);
        // headerColumns gates only Header-alias fields: campaign number, the two contact numbers,
        // payment discount percent and payment method code. Testing those names against
        // lineColumns instead would give answers about the wrong table.
        var      headerColumns = BaseEntity.GetColumnSet(company, "Sales Cr_Memo Header", service, credentials);
        // currencyColumns is read for a single test, the Symbol column. The Currency table joins
        // through the header's Currency Code, so its columns are unrelated to the line's columns.
        var      currencyColumns = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
        // jobColumns serves only the "Complete" test further down. The fixed Job fields
        // (description, status, blocked) are offered with no check at all.
        var      jobColumns = BaseEntity.GetColumnSet(company, "Job", service, credentials);

        // Every field in this list is offered without any column test. Each column named here must
        // therefore exist in its table for the query to run, and every alias used is one that
        // GetTables always adds, never the conditional JobTask or dimension tables. ListItems turn
        // stored integer codes into labels. For example, a stored Type of 2 shows as "Item", and
        // the same 2 is the [Join Type] the Item script emits, which is why only that master
        // matches. Job Status and Blocked carry no ListItems, so their raw integer codes are
        // shown.
        var fields = new List<FieldMetadata>
        {
            // ── Posted sales credit memo lines ──────────────────────────────
            new FieldMetadata("Lines", "Document No_",                 "Credit memo number",                        FieldType.Text,     true),
            new FieldMetadata("Lines", "Line No_",                     "Line",                                      FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Sell-to Customer No_",         "Sell to customer number",                   FieldType.Text,     true),
            new FieldMetadata("Lines", "Type",                         "Type",                                      FieldType.List,     true)
            {
                ListItems =
                [
                    new(1, "G/L account"),
                    new(2, "Item"),
                    new(3, "Resource"),
                    new(4, "Fixed asset"),
                    new(5, "Charge (Item)")
                ]
            },
            new FieldMetadata("Lines", "No_",                          "Number",                                    FieldType.Text,     true),
            new FieldMetadata("Lines", "Location Code",                "Location code",                             FieldType.Text,     false),
            new FieldMetadata("Lines", "Posting Group",                "Posting group",                             FieldType.Text,     false),
            new FieldMetadata("Lines", "Shipment Date",                "Shipment date",                             FieldType.Date,     false),
            new FieldMetadata("Lines", "Description",                  "Description",                               FieldType.Text,     true),
            new FieldMetadata("Lines", "Description 2",                "Description 2",                             FieldType.Text,     false),
            new FieldMetadata("Lines", "Unit of Measure",              "Unit of measure",                           FieldType.Text,     false),
            new FieldMetadata("Lines", "Quantity",                     "Quantity",                                  FieldType.Double,   true),
            new FieldMetadata("Lines", "Unit Price",                   "Unit price",                                FieldType.Currency, true),
            new FieldMetadata("Lines", "Unit Cost (LCY)",              "Unit cost",                                 FieldType.Currency, false),
            new FieldMetadata("Lines", "Line Discount Amount",         "Line discount amount",                      FieldType.Currency, false),
            new FieldMetadata("Lines", "Amount",                       "Amount",                                    FieldType.Currency, true),
            new FieldMetadata("Lines", "Amount Including VAT",         "Amount including tax",                      FieldType.Currency, true),
            new FieldMetadata("Lines", "Allow Invoice Disc_",          "Allow invoice discounts",                   FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Gross Weight",                 "Gross weight",                                          FieldType.Double,   false),
            new FieldMetadata("Lines", "Net Weight",                   "Net weight",                                            FieldType.Double,   false),
            new FieldMetadata("Lines", "Units per Parcel",              "Units per parcel",      FieldType.Double,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Unit Volume",                  "Unit volume",                                           FieldType.Double,   false),
            new FieldMetadata("Lines", "Appl_-to Item Entry",           "Applied to item entry",   FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Shortcut Dimension 1 Code",    "Shortcut dimension code 1",                 FieldType.Text,     false),
            new FieldMetadata("Lines", "Shortcut Dimension 2 Code",    "Shortcut dimension code 2",                 FieldType.Text,     false),
            new FieldMetadata("Lines", "Customer Price Group",         "Customer price group",                      FieldType.Text,     false),
            new FieldMetadata("Lines", "Job No_",                      "Job number",                                FieldType.Text,     false),
            new FieldMetadata("Lines", "Work Type Code",               "Work type code",                            FieldType.Text,     false),
            new FieldMetadata("Lines", "Bill-to Customer No_",         "Bill to customer number",                   FieldType.Text,     false),
            new FieldMetadata("Lines", "Inv_ Discount Amount",         "Invoice discount amount",                   FieldType.Currency, false),
            new FieldMetadata("Lines", "Gen_ Bus_ Posting Group",      "General business posting group",            FieldType.Text,     false),
            new FieldMetadata("Lines", "Gen_ Prod_ Posting Group",     "General product posting group",             FieldType.Text,     false),
            new FieldMetadata("Lines", "VAT Calculation Type",         "Tax calculation type",                      FieldType.List,     false)
            {
                ListItems =
                [
                    new(0, "Normal"),
                    new(1, "Reverse charge"),
                    new(2, "Full"),
                    new(3, "Sales tax")
                ]
            },
            new FieldMetadata("Lines", "Transaction Type",             "Transaction type",                          FieldType.Text,     false),
            new FieldMetadata("Lines", "Transport Method",             "Transport method",                          FieldType.Text,     false),
            new FieldMetadata("Lines", "Attached to Line No_",         "Attached to line number",   FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Exit Point",                   "Exit point",                                FieldType.Text,     false),
            new FieldMetadata("Lines", "Area",                         "Area",                                      FieldType.Text,     false),
            new FieldMetadata("Lines", "Transaction Specification",    "Transaction specification",                 FieldType.Text,     false),
            new FieldMetadata("Lines", "Tax Area Code",                "Tax area code",                             FieldType.Text,     false),
            new FieldMetadata("Lines", "Tax Liable",                   "Tax liable",                                FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Tax Group Code",               "Tax group code",                            FieldType.Text,     false),
            new FieldMetadata("Lines", "VAT Bus_ Posting Group",        "Tax business posting group",               FieldType.Text,     false),
            new FieldMetadata("Lines", "VAT Prod_ Posting Group",       "Tax product posting group",                FieldType.Text,     false),
            new FieldMetadata("Lines", "Blanket Order No_",            "Blanket order number",                      FieldType.Text,     false),
            new FieldMetadata("Lines", "Blanket Order Line No_",       "Blanket order line number", FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "VAT Base Amount",              "Tax base amount",                           FieldType.Currency, false),
            new FieldMetadata("Lines", "Unit Cost",                    "Unit cost",                                 FieldType.Currency, false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "System-Created Entry",         "System created entry",                      FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Line Amount",                  "Line amount",                               FieldType.Currency, false),
            new FieldMetadata("Lines", "VAT Difference",               "Tax difference",                            FieldType.Currency, false),
            new FieldMetadata("Lines", "VAT Identifier",               "Tax identifier",                            FieldType.Text,     false),
            new FieldMetadata("Lines", "Variant Code",                 "Variant code",                              FieldType.Text,     false),
            new FieldMetadata("Lines", "Bin Code",                     "Bin code",                                  FieldType.Text,     false),
            new FieldMetadata("Lines", "Qty_ per Unit of Measure",     "Quantity per unit of measure", FieldType.Double,   false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Unit of Measure Code",         "Unit of measure code",                      FieldType.Text,     false),
            new FieldMetadata("Lines", "Quantity (Base)",              "Quantity (base)",                            FieldType.Double,   false),
            new FieldMetadata("Lines", "FA Posting Date",              "FA posting date",                           FieldType.Date,     false),
            new FieldMetadata("Lines", "Depreciation Book Code",       "Depreciation book code",                    FieldType.Text,     false),
            new FieldMetadata("Lines", "Depr_ until FA Posting Date",  "Depreciate until FA posting date",          FieldType.Date,     false),
            new FieldMetadata("Lines", "Duplicate in Depreciation Book","Duplicate in depreciation book",           FieldType.Text,     false),
            new FieldMetadata("Lines", "Use Duplication List",         "Use duplication list",                      FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Responsibility Center",        "Responsibility center",                     FieldType.Text,     false),
            new FieldMetadata("Lines", "Cross-Reference No_",          "Cross reference number",    FieldType.Text,     false),
            new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)",        FieldType.Text,     false),
            new FieldMetadata("Lines", "Cross-Reference Type",         "Cross reference type",                      FieldType.List,     false)
            {
                ListItems =
                [
                    new(1, "Customer"),
                    new(2, "Vendor"),
                    new(3, "Barcode")
                ]
            },
            new FieldMetadata("Lines", "Cross-Reference Type No_",     "Cross reference type number",               FieldType.Text,     false),
            new FieldMetadata("Lines", "Item Category Code",           "Item category code",                        FieldType.Text,     false),
            new FieldMetadata("Lines", "Nonstock",                     "Nonstock",                                  FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Purchasing Code",              "Purchasing code",                           FieldType.Text,     false),
            new FieldMetadata("Lines", "Product Group Code",           "Product group code",                        FieldType.Text,     false),
            new FieldMetadata("Lines", "Appl_-from Item Entry",        "Applied from item entry",   FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Return Receipt No_",           "Return receipt number",                     FieldType.Text,     false),
            new FieldMetadata("Lines", "Return Receipt Line No_",      "Return receipt line number", FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Lines", "Return Reason Code",           "Return reason code",                        FieldType.Text,     false),
            new FieldMetadata("Lines", "Allow Line Disc_",             "Allow line discounts",                      FieldType.Boolean,  false),
            new FieldMetadata("Lines", "Customer Disc_ Group",         "Customer discount group",                   FieldType.Text,     false),
            new FieldMetadata("Lines", "Package Tracking No_",         "Package tracking number",                   FieldType.Text,     false),

            // ── Header (Sales Cr_Memo Header) ───────────────────────────────
            new FieldMetadata("Header", "Bill-to Name",                "Bill to name",                              FieldType.Text,     false),
            new FieldMetadata("Header", "Bill-to Name 2",              "Bill to name 2",                            FieldType.Text,     false),
            new FieldMetadata("Header", "Bill-to Address",             "Bill to address",                           FieldType.Text,     false),
            new FieldMetadata("Header", "Bill-to Address 2",           "Bill to address 2",                         FieldType.Text,     false),
            new FieldMetadata("Header", "Bill-to City",                "Bill to city",                              FieldType.Text,     false),
            new FieldMetadata("Header", "Bill-to Contact",             "Bill to contact",                            FieldType.Text,     false),
            new FieldMetadata("Header", "Your Reference",              "Your reference",                            FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Code",                "Ship to code",                              FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Name",                "Ship to name",                              FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Name 2",              "Ship to name 2",                            FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Address",             "Ship to address",                           FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Address 2",           "Ship to address 2",                         FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to City",                "Ship to city",                              FieldType.Text,     false),
            new FieldMetadata("Header", "Ship-to Contact",             "Ship to contact",                            FieldType.Text,     false),
            new FieldMetadata("Header", "Payment Terms Code",          "Payment terms code (header)",               FieldType.Text,     false),
            new FieldMetadata("Header", "Due Date",                    "Due date",                                  FieldType.Date,     false),
            new FieldMetadata("Header", "Pmt_ Discount Date",          "Payment discount date",                     FieldType.Date,     false),
            new FieldMetadata("Header", "Shipment Method Code",        "Shipment method code",                      FieldType.Text,     false),
            new FieldMetadata("Header", "Currency Code",               "Currency code",                             FieldType.Text,     false),
            new FieldMetadata("Header", "Currency Factor",             "Exchange rate",                             FieldType.Double,   false),
            new FieldMetadata("Header", "Salesperson Code",            "Salesperson code",                          FieldType.Text,     false),
            new FieldMetadata("Header", "On Hold",                     "On hold",                                   FieldType.Boolean,  false),
            new FieldMetadata("Header", "Document Date",               "Document date",                             FieldType.Date,     false),
            new FieldMetadata("Header", "External Document No_",       "External document number",                  FieldType.Text,     false),

            // ── Item (master) ────────────────────────────────────────────────
            new FieldMetadata("Item", "Description",                   "Item description",                          FieldType.Text,     false),
            new FieldMetadata("Item", "Description 2",                "Item description 2",                        FieldType.Text,     false),
            new FieldMetadata("Item", "Standard Cost",                 "Item standard cost",                        FieldType.Currency, false),
            new FieldMetadata("Item", "Blocked",                       "Item blocked",                              FieldType.Boolean,  false),
            new FieldMetadata("Item", "Vendor No_",                    "Item vendor number",                        FieldType.Text,     false),
            new FieldMetadata("Item", "Vendor Item No_",               "Item vendor item number",                   FieldType.Text,     false),

            // ── Item → preferred vendor ──────────────────────────────────────
            new FieldMetadata("ItemVendor", "Name",                    "Item vendor name",                          FieldType.Text,     false),
            new FieldMetadata("ItemVendor", "Contact",                 "Item vendor contact",                       FieldType.Text,     false),
            new FieldMetadata("ItemVendor", "Phone No_",               "Item vendor phone",                         FieldType.Text,     false),
            new FieldMetadata("ItemVendor", "E-Mail",                  "Item vendor email",                         FieldType.Text,     false),
            new FieldMetadata("ItemVendor", "Home Page",               "Item vendor home page",                     FieldType.Text,     false),

            // ── G/L account ──────────────────────────────────────────────────
            new FieldMetadata("GLAccount", "Name",                     "G/L account name",                          FieldType.Text,     false),
            new FieldMetadata("GLAccount", "Blocked",                  "G/L account blocked",                       FieldType.Boolean,  false),

            // ── Fixed asset ──────────────────────────────────────────────────
            new FieldMetadata("FixedAsset", "Description",             "Fixed asset description",                   FieldType.Text,     false),
            new FieldMetadata("FixedAsset", "Description 2",           "Fixed asset description 2",                 FieldType.Text,     false),

            // ── Resource ─────────────────────────────────────────────────────
            new FieldMetadata("Resource", "Name",                      "Resource name",                             FieldType.Text,     false),
            new FieldMetadata("Resource", "Name 2",                    "Resource name 2",                           FieldType.Text,     false),
            new FieldMetadata("Resource", "Blocked",                   "Resource blocked",                          FieldType.Boolean,  false),
            new FieldMetadata("Resource", "Type",                      "Resource type",                             FieldType.List,     false)
            {
                ListItems =
                [
                    new(0, "Person"),
                    new(1, "Machine")
                ]
            },
            new FieldMetadata("Resource", "Vendor No_",                "Resource vendor number",                    FieldType.Text,     false),

            // ── Resource → preferred vendor ───────────────────────────────────
            new FieldMetadata("ResourceVendor", "Name",                "Resource vendor name",                      FieldType.Text,     false),
            new FieldMetadata("ResourceVendor", "Contact",             "Resource vendor contact",                   FieldType.Text,     false),
            new FieldMetadata("ResourceVendor", "Phone No_",           "Resource vendor phone",                     FieldType.Text,     false),
            new FieldMetadata("ResourceVendor", "E-Mail",              "Resource vendor email",                     FieldType.Text,     false),
            new FieldMetadata("ResourceVendor", "Home Page",           "Resource vendor home page",                 FieldType.Text,     false),

            // ── Currency ─────────────────────────────────────────────────────
            new FieldMetadata("Currency", "Description",               "Currency description",                      FieldType.Text,     false),

            // ── Location ─────────────────────────────────────────────────────
            new FieldMetadata("Location", "Name",                      "Location name",                             FieldType.Text,     false),
            new FieldMetadata("Location", "Name 2",                    "Location name 2",                           FieldType.Text,     false),
            new FieldMetadata("Location", "Contact",                   "Location contact",                          FieldType.Text,     false),
            new FieldMetadata("Location", "Phone No_",                 "Location phone",                            FieldType.Text,     false),
            new FieldMetadata("Location", "E-Mail",                    "Location email",                            FieldType.Text,     false),

            // ── Transaction type ─────────────────────────────────────────────
            new FieldMetadata("TransactionType", "Description",        "Transaction type description",              FieldType.Text,     false),

            // ── Job ──────────────────────────────────────────────────────────
            new FieldMetadata("Job", "Description",                    "Job description",                           FieldType.Text,     false),
            new FieldMetadata("Job", "Description 2",                  "Job description 2",                         FieldType.Text,     false),
            new FieldMetadata("Job", "Status",                         "Job status",                                FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
            new FieldMetadata("Job", "Blocked",                        "Job blocked",                               FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) },
        };

        // Job Task — only when the table exists
        if (BaseEntity.CompanyTableExists(company, "Job Task", service, credentials))
        {
            // This block repeats the exact existence check from GetTables. "JobTask" fields are
            // offered only when the "JobTask" alias is also joined.
            fields.Add(new FieldMetadata("JobTask", "Description",     "Job task description",                      FieldType.Text,     false));
            // Job Task Type is offered as a plain grouped integer with no list labels, so its raw
            // codes appear as they are stored. Both JobTask fields sit inside the same existence
            // test, so either both are offered or neither is.
            fields.Add(new FieldMetadata("JobTask", "Job Task Type",   "Job task type",              FieldType.Integer,  false) { SummaryMethod = nameof(SummaryMethod.Group) });
        }

        // --- Optional fields present only in certain NAV versions ---

        if (lineColumns.Contains("Line Discount _"))
            fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent, false) { SummaryMethod = nameof(SummaryMethod.Group) });

        // The field is added only when this column exists in the line table. If the column is
        // absent, it is left out of the metadata.
        if (lineColumns.Contains("VAT Clause Code"))
            fields.Add(new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text, false));

        // These codes skip 3 and 4. Only the values listed here receive a label.
        if (lineColumns.Contains("IC Partner Ref_ Type"))
            fields.Add(new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.List, false)
            {
                ListItems =
                [
                    new(1, "G/L account"),
                    new(2, "Item"),
                    new(5, "Charge (Item)"),
                    new(6, "Cross reference"),
                    new(7, "Common item number"),
                    new(8, "Vendor item number"),
                ]
            });

        // Each optional column is tested on its own, even where columns belong together. IC
        // Partner Reference can be offered without IC Partner Ref_ Type, and the reverse,
        // depending on which columns the line table has.
        if (lineColumns.Contains("IC Partner Reference"))
            fields.Add(new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.Text, false));

        // Prepayment Line is a Boolean column on the line table. It is offered only when
        // lineColumns contains the exact column name, with the underscore-and-space spelling these
        // tables use.
        if (lineColumns.Contains("Prepayment Line"))
            fields.Add(new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.Boolean, false));

        // IC Partner Code is tested separately from the two IC partner reference columns above, so
        // the three IC fields can appear in any combination.
        if (lineColumns.Contains("IC Partner Code"))
            fields.Add(new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.Text, false));

        // Posting Date is offered here only from the line table. The header date fields in the
        // fixed list (document, due and payment discount dates) are not gated this way.
        if (lineColumns.Contains("Posting Date"))
            fields.Add(new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false));

        // This tests the line's own Job Task No_ column, not the Job Task table checked earlier.
        // So the line field can be offered while the JobTask alias is absent, or the JobTask alias
        // can be joined while this field is not listed.
        if (lineColumns.Contains("Job Task No_"))
            fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, false));

        // Job Contract Entry No_ is offered as Text and gated only on lineColumns. It has no
        // grouped summary method, unlike the other entry-number fields in the fixed list.
        if (lineColumns.Contains("Job Contract Entry No_"))
            fields.Add(new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.Text, false));

        // This checks the header column set because the field belongs to the "Header" alias.
        if (headerColumns.Contains("Campaign No_"))
            fields.Add(new FieldMetadata("Header", "Campaign No_", "Campaign number", FieldType.Text, false));

        // Sell-to Contact No_ lives on the header, so it is tested against headerColumns. The line
        // has its own Sell-to Customer No_ in the fixed list, but there is no line contact field.
        if (headerColumns.Contains("Sell-to Contact No_"))
            fields.Add(new FieldMetadata("Header", "Sell-to Contact No_", "Sell to contact number", FieldType.Text, false));

        // Bill-to Contact No_ is tested independently of Sell-to Contact No_. A header may have
        // one contact column without the other, and each field follows only its own column.
        if (headerColumns.Contains("Bill-to Contact No_"))
            fields.Add(new FieldMetadata("Header", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, false));

        // This checks the job column set, so "Complete" is offered only when the Job table has the
        // column.
        if (jobColumns.Contains("Complete"))
            fields.Add(new FieldMetadata("Job", "Complete", "Job complete", FieldType.Boolean, false));

        // VAT _ is a percent field on the line, grouped like Line Discount _ above, and gated on
        // lineColumns rather than on the version number.
        if (lineColumns.Contains("VAT _"))
            fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percent, false) { SummaryMethod = nameof(SummaryMethod.Group) });

        // This is grouped rather than summed, because it is an ID, not a quantity.
        if (lineColumns.Contains("Dimension Set ID"))
            fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = nameof(SummaryMethod.Group) });

        // This is a percentage and is grouped, like the other rate fields, rather than summed.
        if (headerColumns.Contains("Payment Discount _"))
            fields.Add(new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Percent, false) { SummaryMethod = nameof(SummaryMethod.Group) });

        // Payment Method Code is the last header-gated field. Payment Terms Code, by contrast, is
        // in the fixed list and is offered with no column test.
        if (headerColumns.Contains("Payment Method Code"))
            fields.Add(new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.Text, false));

        // This checks the currency column set. The "Currency" alias is joined through the header,
        // not the line.
        if (currencyColumns.Contains("Symbol"))
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, false));

        // Dimension fields
        BaseEntity.AddDimensionFields(fields, company, service, credentials, lineColumns);

        // Tax category and deferral code on newer versions
        if (navVersion >= 80190)
        {
            // These two fields are added on the version number alone, not on a check of the line
            // column set.
            fields.Add(new FieldMetadata("Lines", "Tax Category",    "Tax category",    FieldType.Text, false));
            // The version gates compare plain integers. With a version value of 80189 neither
            // field here is added. With 80190 both are added. The later gate needs 91481 or more,
            // which is higher than 80190, so any version that gets Line Discount Calculation also
            // gets Tax Category and Deferral Code. Unlike the column-gated fields, these three are
            // offered without checking lineColumns.
            fields.Add(new FieldMetadata("Lines", "Deferral Code",   "Deferral code",   FieldType.Text, false));
        }

        // Line discount calculation on newer versions
        if (navVersion >= 91481)
            fields.Add(new FieldMetadata("Lines", "Line Discount Calculation", "Line discount calculation", FieldType.List, false)
            {
                ListItems =
                [
                    new(0, "None"),
                    new(1, "Percentage"),
                    new(2, "Amount"),
                ]
            });

        // The field order follows insertion: the fixed fields come first, then the Job Task
        // fields, the column-gated fields, the dimension fields, and finally the version-gated
        // fields.
        return Task.FromResult(fields);
    }
}
