/*
 * Describes a read-only reporting entity over purchase document lines held in per-company SQL
 * tables whose names carry a literal {Company} prefix; the doubled braces in each interpolated
 * string yield that placeholder text, so $"{{Company}}$Item" becomes "{Company}$Item". GetTables
 * returns the join graph rooted at the "Lines" alias. GetFields returns the fields a caller may
 * pick, each naming one of those aliases and a column. The two methods share no state, so they
 * agree only because they repeat the same per-company checks: the Job Task table test decides both
 * the JobTask join and its fields, and column-set lookups decide which optional columns are
 * offered.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Purchase transaction lines: one row per purchase document line, joined to
/// the matching header for document-level fields and to the item, G/L account,
/// fixed asset, resource, vendor, currency, purchaser, location, job and
/// dimension tables.
/// </summary>
[Entity("purchase-transaction-line")]
public class PurchaseTransactionLine : BaseEntity
{
    /// <summary>
    /// The metadata marks this entity as read-only; the Entity attribute has no flag for it.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        // The first argument repeats the key given in the Entity attribute above, so a rename has
        // to change both strings together or they will name different entities. The result is a
        // constant that takes nothing from the request, which is why it is built synchronously and
        // wrapped with Task.FromResult instead of awaiting anything; the request argument is never
        // read.
        return Task.FromResult(new EntityMetadata(
            "purchase-transaction-line",
            "Purchase transaction lines",
            visible: true,
            writable: false));
    }

    /// <summary>
    /// Builds the join graph for the line query. Every table hangs off "Lines" except the vendor
    /// joins (off Item and Resource) and the purchaser join (off Header), so an aliased table must
    /// be added after the alias it joins to.
    /// </summary>
    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // Only the header is an inner join: a line with no matching header row is dropped. All
        // other joins are left joins, so a missing item, account, currency or job leaves those
        // columns null and keeps the line.
        var tables = new List<TableMetadata>
        {
            new($"{{Company}}$Purchase Line") { Alias = "Lines" },
            new($"{{Company}}$Purchase Header", "Lines", JoinMethod.InnerJoin)
            {
                Alias = "Header",
                JoinFields = new Dictionary<string, string>
                {
                    ["No_"] = "Document No_",
                    ["Document Type"] = "Document Type"
                }
            },
            new($"{{Company}}$Item", "Lines", JoinMethod.LeftJoin, ["No_", "No_", "Join Type", "Type"])
            {
                Alias = "Item",
                Script = "select *, 2 as [Join Type] from [{Company}$Item]"
            },
            new($"{{Company}}$Vendor", "Item", JoinMethod.LeftJoin, ["No_", "Vendor No_"])
            {
                Alias = "ItemVendor"
            },
            new($"{{Company}}$G_L Account", "Lines", JoinMethod.LeftJoin, ["No_", "No_", "Join Type", "Type"])
            {
                Alias = "GLAccount",
                Script = "select *, 1 as [Join Type] from [{Company}$G_L Account]"
            },
            new($"{{Company}}$Fixed Asset", "Lines", JoinMethod.LeftJoin, ["No_", "No_", "Join Type", "Type"])
            {
                Alias = "FixedAsset",
                Script = "select *, 4 as [Join Type] from [{Company}$Fixed Asset]"
            },
            new($"{{Company}}$Resource", "Lines", JoinMethod.LeftJoin, ["No_", "No_", "Join Type", "Type"])
            {
                Alias = "Resource",
                Script = "select *, 3 as [Join Type] from [{Company}$Resource]"
            },
            new($"{{Company}}$Vendor", "Resource", JoinMethod.LeftJoin, ["No_", "Vendor No_"])
            {
                Alias = "ResourceVendor"
            },
            new($"{{Company}}$Currency", "Lines", JoinMethod.LeftJoin, ["Code", "Currency Code"])
            {
                Alias = "Currency"
            },
            new($"{{Company}}$Salesperson_Purchaser", "Header", JoinMethod.LeftJoin, ["Code", "Purchaser Code"])
            {
                Alias = "Purchaser"
            },
            new($"{{Company}}$Location", "Lines", JoinMethod.LeftJoin, ["Code", "Location Code"])
            {
                Alias = "Location"
            },
            new($"{{Company}}$Job", "Lines", JoinMethod.LeftJoin, ["No_", "Job No_"])
            {
                Alias = "Job"
            }
        };

        // The Job Task join is added only when that table exists for the company. GetFields checks
        // the same condition before it offers JobTask fields, so both checks must stay in step or
        // fields would point at an alias that was never joined.
        if (CompanyTableExists(company, "Job Task", service, credentials))
        {
            // The join uses two columns because a task number alone does not identify the task;
            // the job number must match as well.
            tables.Add(new TableMetadata($"{{Company}}$Job Task", "Lines", JoinMethod.LeftJoin)
            {
                Alias = "JobTask",
                JoinFields = new Dictionary<string, string>
                {
                    ["Job No_"] = "Job No_",
                    ["Job Task No_"] = "Job Task No_"
                }
            });
        }

        // Lines need dimensions; the Header does not.
        AddDimensionTables(tables, "Lines", company, service, credentials, "Purchase Line");

        // Each line-type join pairs a joined-table column with a parent column: Item.No_ =
        // Lines.No_ and Item.Join Type = Lines.Type. Because each Script stamps a constant Join
        // Type on every row, that constant filters on the line's Type. Example: a line with Type 2
        // and No_ "1000" can match only the Item row "1000"; a G/L account also numbered "1000"
        // carries Join Type 1 and is not joined. A Type 5 line, labelled Charge (Item) in
        // GetFields, matches none of the four, so their columns come back null. The list holds
        // twelve fixed tables, then the optional JobTask, then the dimension tables.
        return tables;
    }

    /// <summary>
    /// Lists the fields offered for this entity. The fixed fields come first, then fields for
    /// columns or tables that only some companies have, each added only when the column set or
    /// table check finds it. A missing optional column therefore never appears in the list rather
    /// than failing at query time.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // These three values are handed unchanged to every GetColumnSet, CompanyTableExists and
        // AddDimensionFields call below. GetTables receives the same three as separate arguments,
        // so the offered fields and the built joins describe the same company only when the caller
        // passes both methods the same company, service and credentials.
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // The column set of the company's Purchase Line table is read once here and reused by
        // every optional-column check below.
        var cols = GetColumnSet(company, "Purchase Line", service, credentials);

        // Each field is keyed by a table alias from GetTables plus a column name. The alias must
        // match exactly, or the field points at a table that is not in the query.
        var fields = new List<FieldMetadata>
        {
            new("Lines", "Document Type", "Document type", FieldType.Enum, visible: true)
            {
                // The integers are the option values stored in the column, and the text is the
                // label shown for each one. A stored value that is not in this list has no label.
                ListItems =
                [
                    new FieldListItemMetadata(0, "Quote"),
                    new FieldListItemMetadata(1, "Order"),
                    new FieldListItemMetadata(2, "Invoice"),
                    new FieldListItemMetadata(3, "Credit Memo"),
                    new FieldListItemMetadata(4, "Blanket Order"),
                    new FieldListItemMetadata(5, "Return Order")
                ]
            },
            new("Lines", "Document No_", "Document number", FieldType.Text, visible: true),
            new("Lines", "Line No_", "Line number", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Lines", "Buy-from Vendor No_", "Buy from vendor number", FieldType.Text, visible: false),
            new("Lines", "Type", "Line type", FieldType.Enum, visible: true)
            {
                ListItems =
                [
                    new FieldListItemMetadata(1, "G/L account"),
                    new FieldListItemMetadata(2, "Item"),
                    new FieldListItemMetadata(3, "Resource"),
                    new FieldListItemMetadata(4, "Fixed asset"),
                    new FieldListItemMetadata(5, "Charge (Item)")
                ]
            },
            new("Lines", "No_", "Number", FieldType.Text, visible: true),
            new("Lines", "Location Code", "Location code", FieldType.Text, visible: false),
            new("Lines", "Posting Group", "Posting group", FieldType.Text, visible: false),
            new("Lines", "Expected Receipt Date", "Expected receipt date", FieldType.Date, visible: false),
            new("Lines", "Description", "Description", FieldType.Text, visible: true),
            new("Lines", "Description 2", "Description 2", FieldType.Text, visible: false),
            new("Lines", "Unit of Measure", "Unit of measure", FieldType.Text, visible: false),
            new("Lines", "Quantity", "Quantity", FieldType.Decimal, visible: true),
            new("Lines", "Outstanding Quantity", "Outstanding quantity", FieldType.Decimal, visible: false),
            new("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal, visible: false),
            new("Lines", "Qty_ to Receive", "Quantity to receive", FieldType.Decimal, visible: false),
            new("Lines", "Direct Unit Cost", "Direct unit cost", FieldType.Money, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Money, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Lines", "Line Discount Amount", "Line discount amount", FieldType.Money, visible: false)
        };

        // These blocks are split only for readability. Within an alias the list order is the order
        // the fields are offered, so moving an entry changes what users see.
        fields.AddRange(
        [
            new FieldMetadata("Lines", "Amount", "Amount", FieldType.Money, visible: true),
            new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Money, visible: true),
            new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, visible: false)
        ]);

        // Receipt Line No_ and Attached to Line No_ get SummaryMethod None, like Line No_. Across
        // this method None is set on line numbers, per-unit costs, percentages and IDs, values
        // whose sum means nothing. Quantities and amounts such as Quantity Received or Outstanding
        // Amount keep the default, and a new field should follow the same split. The VAT
        // Calculation Type options run 0 to 3, so unlike the Type list a stored 0 has a label.
        // Labels say Tax wherever the column says VAT: "VAT Prod_ Posting Group" is offered as
        // "Tax product posting group".
        fields.AddRange(
        [
            new FieldMetadata("Lines", "Outstanding Amount", "Outstanding amount", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Qty_ Rcd_ Not Invoiced", "Quantity received not invoiced", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Amt_ Rcd_ Not Invoiced", "Amount received not invoiced", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Quantity Received", "Quantity received", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Quantity Invoiced", "Quantity invoiced", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Receipt No_", "Receipt number", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Receipt Line No_", "Receipt line number", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Vendor Item No_", "Vendor item number", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Drop Shipment", "Drop shipment", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.Enum, visible: false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Normal"),
                    new FieldListItemMetadata(1, "Reverse charge"),
                    new FieldListItemMetadata(2, "Full"),
                    new FieldListItemMetadata(3, "Sales tax")
                ]
            },
            new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Area", "Area", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, visible: false)
        ]);

        // The labels of the two unit-cost columns cross over. "Unit Cost (LCY)" in the first list
        // is labelled just "Unit cost", while the column "Unit Cost" here is labelled "Unit cost
        // (foreign currency)". Matching a label to a column by its wording would therefore pick
        // the wrong one. Amount pairs such as "Outstanding Amount" and "Outstanding Amount (LCY)"
        // are both offered, and the second always gets "(local currency)" in its label.
        fields.AddRange(
        [
            new FieldMetadata("Lines", "Currency Code", "Currency code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Outstanding Amount (LCY)", "Outstanding amount (local currency)", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Amt_ Rcd_ Not Invoiced (LCY)", "Amount received not invoiced (local currency)", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Unit Cost", "Unit cost (foreign currency)", FieldType.Money, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Inv_ Disc_ Amount to Invoice", "Invoice discount amount to invoice", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, visible: false),
            new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Completely Received", "Completely received", FieldType.Boolean, visible: false),
            new FieldMetadata("Lines", "Requested Receipt Date", "Requested receipt date", FieldType.Date, visible: false),
            new FieldMetadata("Lines", "Promised Receipt Date", "Promised receipt date", FieldType.Date, visible: false),
            new FieldMetadata("Lines", "Planned Receipt Date", "Planned receipt date", FieldType.Date, visible: false),
            new FieldMetadata("Lines", "Return Qty_ to Ship", "Return quantity to ship", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Return Qty_ Shipped Not Invd_", "Return quantity shipped not invoiced", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Return Shpd_ Not Invd_", "Return shipped not invoiced", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Return Shpd_ Not Invd_ (LCY)", "Return shipped not invoiced (local currency)", FieldType.Money, visible: false),
            new FieldMetadata("Lines", "Return Qty_ Shipped", "Return quantity shipped", FieldType.Decimal, visible: false),
            new FieldMetadata("Lines", "Return Shipment No_", "Return shipment number", FieldType.Text, visible: false),
            new FieldMetadata("Lines", "Return Shipment Line No_", "Return shipment line number", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text, visible: false)
        ]);

        // Header
        fields.AddRange(
        [
            new FieldMetadata("Header", "Document Date", "Header document date", FieldType.Date, visible: false),
            new FieldMetadata("Header", "Pay-to Name", "Header pay to name", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Pay-to Name 2", "Header pay to name 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Pay-to Address", "Header pay to address", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Pay-to Address 2", "Header pay to address 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Pay-to City", "Header pay to city", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Pay-to Contact", "Header pay to contact", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Your Reference", "Header your reference", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Code", "Header ship to code", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Name", "Header ship to name", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Name 2", "Header ship to name 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Address", "Header ship to address", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Address 2", "Header ship to address 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to City", "Header ship to city", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Ship-to Contact", "Header ship to contact", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from Vendor Name", "Header buy from vendor name", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from Vendor Name 2", "Header buy from vendor name 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from Address", "Header buy from address", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from Address 2", "Header buy from address 2", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from City", "Header buy from city", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Buy-from Contact", "Header buy from contact", FieldType.Text, visible: false),
            new FieldMetadata("Header", "Status", "Header status", FieldType.Enum, visible: false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Open"),
                    new FieldListItemMetadata(1, "Released"),
                    new FieldListItemMetadata(2, "Pending Approval"),
                    new FieldListItemMetadata(3, "Pending Prepayment")
                ]
            },
            new FieldMetadata("Header", "Purchaser Code", "Header purchaser code", FieldType.Text, visible: false)
        ]);

        // Item
        fields.AddRange(
        [
            new FieldMetadata("Item", "Description", "Item description", FieldType.Text, visible: false),
            new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.Text, visible: false),
            new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Money, visible: false),
            new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, visible: false),
            new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.Text, visible: false),
            new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.Text, visible: false),
            new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.Text, visible: false),
            new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.Text, visible: false),
            new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.Phone, visible: false),
            new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, visible: false),
            new FieldMetadata("ItemVendor", "Home Page", "Item vendor home page", FieldType.Url, visible: false)
        ]);

        // G/L Account
        fields.AddRange(
        [
            new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.Text, visible: false),
            new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, visible: false)
        ]);

        // Fixed Asset
        fields.AddRange(
        [
            new FieldMetadata("FixedAsset", "Description", "Fixed asset description", FieldType.Text, visible: false),
            new FieldMetadata("FixedAsset", "Description 2", "Fixed asset description 2", FieldType.Text, visible: false)
        ]);

        // Resource + Resource Vendor
        fields.AddRange(
        [
            new FieldMetadata("Resource", "Name", "Resource name", FieldType.Text, visible: false),
            new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.Text, visible: false),
            new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, visible: false),
            new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.Text, visible: false),
            new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.Text, visible: false),
            new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.Text, visible: false),
            new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.Phone, visible: false),
            new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.Email, visible: false)
        ]);

        // Currency
        fields.AddRange(
        [
            new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, visible: false),
        ]);

        // Purchaser / Salesperson-Purchaser
        fields.AddRange(
        [
            new FieldMetadata("Purchaser", "Name", "Purchaser name", FieldType.Text, visible: false),
            new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", FieldType.Email, visible: false),
            new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", FieldType.Phone, visible: false)
        ]);

        // Location
        fields.AddRange(
        [
            new FieldMetadata("Location", "Name", "Location name", FieldType.Text, visible: false),
            new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.Text, visible: false),
            new FieldMetadata("Location", "Contact", "Location contact", FieldType.Text, visible: false),
            new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.Phone, visible: false),
            new FieldMetadata("Location", "E-Mail", "Location email", FieldType.Email, visible: false)
        ]);

        // Job
        fields.AddRange(
        [
            new FieldMetadata("Job", "Description", "Job description", FieldType.Text, visible: false),
            new FieldMetadata("Job", "Description 2", "Job description 2", FieldType.Text, visible: false),
            new FieldMetadata("Job", "Status", "Job status", FieldType.Long, visible: false),
            new FieldMetadata("Job", "Blocked", "Job blocked", FieldType.Long, visible: false)
        ]);

        // From here on each field depends on a column that only some companies' Purchase Line
        // tables have. The name must match the stored column exactly, underscores included; the
        // label shows "Line Discount _" standing for "Line discount %". A misspelled name raises
        // no error: Contains just returns false and the field silently drops out. These optional
        // fields are appended after every fixed field, whatever the column's position in the
        // table.
        if (cols.Contains("Line Discount _"))
        {
            // A per-line percentage has no meaningful total, so the field is typed Percentage and
            // given SummaryMethod None, as are the other rates below.
            fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            });
        }

        // Checked against the same column set read at the top, so no extra lookup is made for this
        // column.
        if (cols.Contains("Indirect Cost _"))
        {
            // Like Line Discount _, the trailing underscore in the column name appears as % in the
            // label.
            fields.Add(new FieldMetadata("Lines", "Indirect Cost _", "Indirect cost %", FieldType.Percentage, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            });
        }

        // This tests the Purchase Line column, not the Job Task table. The field here reads
        // Lines.Job Task No_ directly and needs no JobTask join. The JobTask description and type
        // further down need the table check instead, because they read from that alias.
        if (cols.Contains("Job Task No_"))
        {
            // Typed Text like Job No_. Like every optional field added directly in this method, it
            // is not visible by default.
            fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, visible: false));
        }

        // The Job column set is read separately because "Complete" sits on the Job table, not on
        // Purchase Line.
        var jobCols = GetColumnSet(company, "Job", service, credentials);
        // Job is joined in GetTables for every company, so only the column has to exist and no
        // table check is made. Job Status and Blocked above are offered for every company and are
        // typed Long with no option list, unlike Header Status, so their stored numbers carry no
        // labels.
        if (jobCols.Contains("Complete"))
        {
            fields.Add(new FieldMetadata("Job", "Complete", "Job complete", FieldType.Boolean, visible: false));
        }

        // The column is named "VAT _" but offered as "Tax %", following the Tax-for-VAT wording
        // used throughout the labels.
        if (cols.Contains("VAT _"))
        {
            fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percentage, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            });
        }

        // This is added before AddDimensionFields runs, so within the field list it comes ahead of
        // whatever dimension fields are appended next. It identifies a set rather than measuring
        // anything, hence SummaryMethod None, as with the line numbers.
        if (cols.Contains("Dimension Set ID"))
        {
            fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Long, visible: false)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            });
        }

        // The same applies to "Symbol", which sits on the Currency table.
        var currencyCols = GetColumnSet(company, "Currency", service, credentials);
        if (currencyCols.Contains("Symbol"))
        {
            // The Currency alias is joined for every company, so, as with Job Complete, the column
            // check is the only condition needed here.
            fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, visible: false));
        }

        // Job Task
        if (CompanyTableExists(company, "Job Task", service, credentials))
        {
            // CompanyTableExists is called again with the same company and table name as in
            // GetTables rather than reading a saved result, since nothing is kept between the two
            // calls. When the table is missing, neither the join nor these two fields exist, so no
            // field names an absent JobTask alias. Job Task Type is typed Long with no option
            // list.
            fields.AddRange(
            [
                new FieldMetadata("JobTask", "Description", "Job task description", FieldType.Text, visible: false),
                new FieldMetadata("JobTask", "Job Task Type", "Job task type", FieldType.Long, visible: false)
            ]);
        }

        // Takes the Purchase Line column set so that it can base its choice of dimension fields on
        // which columns exist. These fields rely on the dimension tables that GetTables added
        // against "Lines".
        AddDimensionFields(fields, company, service, credentials, cols);

        // This field and the ones after it are appended after the dimension fields, so they follow
        // them in list order. Each check is independent, so a company may have any of these
        // columns without the others.
        if (cols.Contains("Exit Point"))
        {
            // Typed Text, like Transport Method and Area in the fixed lists.
            fields.Add(new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.Text, visible: false));
        }

        // Uses the same Purchase Line column set; the field is a Boolean flag per line.
        if (cols.Contains("Recalculate Invoice Disc_"))
        {
            fields.Add(new FieldMetadata("Lines", "Recalculate Invoice Disc_", "Recalculate invoice discount", FieldType.Boolean, visible: false));
        }

        // "Returns Deferral Start Date" is added together with "Deferral Code", judged only by the
        // presence of "Deferral Code".
        if (cols.Contains("Deferral Code"))
        {
            // Both fields go in through one AddRange, so they always sit next to each other in the
            // list.
            fields.AddRange(
            [
                new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.Text, visible: false),
                new FieldMetadata("Lines", "Returns Deferral Start Date", "Returns deferral start date", FieldType.Date, visible: false)
            ]);
        }

        // The Subtype option values start at 1, like the Type list; neither list defines a label
        // for 0.
        if (cols.Contains("Subtype"))
        {
            // The field is still offered when a row holds 0 or a value above 3. That row just has
            // no label, as with the other enum lists in this method.
            fields.Add(new FieldMetadata("Lines", "Subtype", "Subtype", FieldType.Enum, visible: false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(1, "Item - Inventory"),
                    new FieldListItemMetadata(2, "Item - Service"),
                    new FieldListItemMetadata(3, "Comment")
                ]
            });
        }

        // The list is built synchronously; Task.FromResult only wraps it in the expected return
        // type.
        return Task.FromResult(fields);
    }
}
