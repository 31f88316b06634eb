/*
 * Describes posted purchase credit memo lines as a reportable entity: an identifier and label, the
 * joined database tables, and the fields a caller can select. GetTables builds a join tree rooted
 * at the line table under the alias "Lines" and hangs header, currency, purchaser and location
 * tables off it with left joins. It then lets the base class append dimension tables. GetFields
 * returns definitions that name those same aliases, so renaming an alias in one method means
 * renaming it in the other. The field list is a fixed core plus columns added only when the column
 * set fetched for their table, or the NAV version, shows they exist.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The identifier string here is repeated as a literal in GetEntityMetadata below. If one copy
    /// is changed without the other, the attribute and the returned metadata no longer name the
    /// same entity.
    /// </summary>
    [Entity("posted-purchase-credit-memo-line", false, false)]
    public class PurchaseCreditMemoLine : BaseEntity
    {
        /// <summary>
        /// Nothing is looked up here and the request argument is not read. The metadata is built
        /// synchronously and handed back as an already completed task, so awaiting it never waits
        /// on I/O.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // Task.FromResult wraps the fixed EntityMetadata because the override must return a
            // Task even though there is no asynchronous work. The display label here is separate
            // from the identifier, so it can change without touching the attribute.
            return Task.FromResult(new EntityMetadata("posted-purchase-credit-memo-line", "Posted purchase credit memo lines", true, false));
        }

        /// <summary>
        /// Builds the list of tables a query for this entity joins, in join order. The first entry
        /// has no parent and is the root. Each later entry names an alias already in the list as
        /// its parent, plus a pair of key columns. company, service and credentials are not used by
        /// the fixed joins; they are only passed on to AddDimensionTables.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // A new list is built on every call, so the caller owns the result and may append to
            // it without affecting later calls.
            var tables = new List<TableMetadata>();

            // The root table carries no parent, join method or key pair, and its alias "Lines" is
            // the one every field definition with that first argument refers to. Table and column
            // names are written exactly as the code and database use them, underscores included,
            // so any renamed column must match character for character.
            tables.Add(new TableMetadata("{Company}$Purch_ Cr_ Memo Line") { Alias = "Lines" });
            // In every key pair in this method, the first name is a column of the table being
            // added and the second a column of its parent. Here that gives Header.No_ =
            // Lines.Document No_. The LEFT join keeps a line even if no header row matches; its
            // header fields then come back empty rather than the line being dropped.
            tables.Add(new TableMetadata("{Company}$Purch_ Cr_ Memo Hdr_", "Lines", Microservice.Shared.Enums.JoinMethod.LEFT, new[] { "No_", "Document No_" }) { Alias = "Header" });
            // Currency hangs off Header rather than Lines, matching Currency.Code to the header's
            // Currency Code. Header is added earlier in the list, so the parent alias already
            // exists when this entry names it.
            tables.Add(new TableMetadata("{Company}$Currency", "Header", Microservice.Shared.Enums.JoinMethod.LEFT, new[] { "Code", "Currency Code" }) { Alias = "Currency" });
            // The purchaser is reached through the header's Purchaser Code, the same column
            // GetFields exposes as "Purchaser code (header)". A header with an empty or unknown
            // code still yields its lines because the join is LEFT.
            tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", Microservice.Shared.Enums.JoinMethod.LEFT, new[] { "Code", "Purchaser Code" }) { Alias = "Purchaser" });
            // Location joins straight to the line, not the header, because the key is the line's
            // own Location Code. Different lines of one credit memo can therefore pick up
            // different locations.
            tables.Add(new TableMetadata("{Company}$Location", "Lines", Microservice.Shared.Enums.JoinMethod.LEFT, new[] { "Code", "Location Code" }) { Alias = "Location" });

            // Runs after the five fixed tables, so any tables the base class appends follow them
            // in the list. It receives the root alias and the bare line table name without the
            // {Company}$ prefix, plus the connection details the fixed joins did not need.
            AddDimensionTables(tables, "Lines", company, service, credentials, "Purch_ Cr_ Memo Line");

            return tables;
        }

        /// <summary>
        /// Builds the field list in three stages: a fixed core, then columns added only when the
        /// schema reports them, then base-class dimension fields and a version-gated field. The
        /// column sets are fetched once at the top and reused by every check, so each of the four
        /// tables is looked up once per call.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The request supplies the company and connection details. They are copied into locals
            // because every schema lookup below, and AddDimensionFields, takes them as separate
            // arguments.
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // The version is fetched up front but read only once, in the Deferral Code check at
            // the end. Unlike the other optional fields, that field is gated on the version rather
            // than on a column lookup.
            var currentVersion = DatabaseHelper.GetNavVersion(service, credentials);

            // The set of columns actually present in the line table. Almost all optional Lines
            // fields below, and AddDimensionFields, are decided by membership in this set.
            var lineColumns = GetColumnSet(company, "Purch_ Cr_ Memo Line", service, credentials);
            // Fetched only for the Symbol check near the end. The name is passed without the
            // {Company}$ prefix used in GetTables; GetColumnSet receives the company separately.
            var currencyColumns = GetColumnSet(company, "Currency", service, credentials);
            // Used only to decide whether the location Country_Region Code field is offered.
            var locationColumns = GetColumnSet(company, "Location", service, credentials);
            // Used only for the three header country/region code checks. The header's fixed fields
            // in the list below are added without any lookup.
            var headerColumns = GetColumnSet(company, "Purch_ Cr_ Memo Hdr_", service, credentials);

            // The core list is added without consulting any column set, so every schema this
            // entity is used against must have these columns. Where SummaryMethod is set,
            // Enum.GetName turns SummaryMethod.Avg into the string "Avg", so that property holds a
            // name, not an enum value. Fields without it keep FieldMetadata's default. The List
            // fields carry their own numeric codes. Stored values with no matching item, such as a
            // Type of 0, get no label from these lists.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Document No_", "Document number", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("Lines", "Line No_", "Line number", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Buy-from Vendor No_", "Buy from vendor number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Type", "Type", Microservice.Shared.Enums.FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "G/L account"),
                        new FieldListItemMetadata(2, "Item"),
                        new FieldListItemMetadata(3, "Resource"),
                        new FieldListItemMetadata(4, "Fixed asset"),
                        new FieldListItemMetadata(5, "Charge (Item)")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("Lines", "Location Code", "Location code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Expected Receipt Date", "Expected receipt date", Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("Lines", "Description", "Description", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", Microservice.Shared.Enums.FieldType.Decimal, true),
                new FieldMetadata("Lines", "Direct Unit Cost", "Direct unit cost", Microservice.Shared.Enums.FieldType.Currency, true),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "Amount", "Amount", Microservice.Shared.Enums.FieldType.Currency, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", Microservice.Shared.Enums.FieldType.Currency, true),
                new FieldMetadata("Lines", "Unit Price (LCY)", "Unit price", Microservice.Shared.Enums.FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", Microservice.Shared.Enums.FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Net Weight", "Net weight", Microservice.Shared.Enums.FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", Microservice.Shared.Enums.FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", Microservice.Shared.Enums.FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Job No_", "Job number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "Vendor Item No_", "Vendor item number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Normal"),
                        new FieldListItemMetadata(1, "Reverse charge"),
                        new FieldListItemMetadata(2, "Full"),
                        new FieldListItemMetadata(3, "Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Entry Point", "Entry point", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Area", "Area", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Use Tax", "Use tax", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Prod_ Order No_", "Production order number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Bin Code", "Bin code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", Microservice.Shared.Enums.FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) },
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", Microservice.Shared.Enums.FieldType.Decimal, false),
                new FieldMetadata("Lines", "FA Posting Date", "FA posting date", Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("Lines", "FA Posting Type", "FA posting type", Microservice.Shared.Enums.FieldType.List, false),
                new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Salvage Value", "Salvage value", Microservice.Shared.Enums.FieldType.Currency, false),
                new FieldMetadata("Lines", "Depr_ until FA Posting Date", "Depreciate until FA posting date", Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("Lines", "Depr_ Acquisition Cost", "Depreciate acquisition cost", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Maintenance Code", "Maintenance code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Insurance No_", "Insurance code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Budgeted FA No_", "Budgeted fixed asset number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Customer"),
                        new FieldListItemMetadata(2, "Vendor"),
                        new FieldListItemMetadata(3, "Barcode")
                    }
                },
                new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", Microservice.Shared.Enums.FieldType.Bit, false),
                new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Lines", "Product Group Code", "Product group code", Microservice.Shared.Enums.FieldType.Text, false),

                new FieldMetadata("Header", "Document Date", "Document date", Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("Header", "Pay-to Name", "Pay to name", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to Name 2", "Pay to name 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to Address", "Pay to address", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to Address 2", "Pay to address 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to City", "Pay to city", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to Contact", "Pay to contact", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Your Reference", "Your reference", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Code", "Ship to code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Name", "Ship to name", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Address", "Ship to address", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Address 2", "Ship to address 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to City", "Ship to city", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Vendor Name", "Buy from vendor name", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Vendor Name 2", "Buy from vendor name 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Address", "Buy from address", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Address 2", "Buy from address 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from City", "Buy from city", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Contact", "Buy from contact", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to Post Code", "Pay to post code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Pay-to County", "Pay to county", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from Post Code", "Buy from post code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Buy-from County", "Buy from county", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to Post Code", "Ship to post code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Ship-to County", "Ship to county", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Header", "Purchaser Code", "Purchaser code (header)", Microservice.Shared.Enums.FieldType.Text, false),

                new FieldMetadata("Currency", "Description", "Currency description", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Purchaser", "Name", "Purchaser name", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Name", "Location name", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Name 2", "Location name 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Address", "Location address", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Address 2", "Location address 2", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "City", "Location city", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "County", "Location county", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Post Code", "Location post code", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Contact", "Location contact", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "E-Mail", "Location email", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Phone No_", "Location phone", Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("Location", "Phone No_ 2", "Location phone 2", Microservice.Shared.Enums.FieldType.Text, false)
            };

            // Each block from here adds a field only when its exact column name is in the fetched
            // set. A schema without the column therefore never gets a field that would reference a
            // missing column. Adding a new optional column means repeating this pattern with the
            // name spelled as in the table.
            if (lineColumns.Contains("Line Discount _"))
            {
                // Marked as a percentage and averaged, like the other percentage fields in this
                // method. Summing percentages across lines would not give a meaningful total.
                fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", Microservice.Shared.Enums.FieldType.Percentage, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }

            // Same check and summary as the line discount percentage above, but against its own
            // column name. Either can be present without the other.
            if (lineColumns.Contains("Indirect Cost _"))
            {
                fields.Add(new FieldMetadata("Lines", "Indirect Cost _", "Indirect cost %", Microservice.Shared.Enums.FieldType.Percentage, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }

            // A plain text field with no summary method, added only if the line table carries this
            // column. The fixed core already includes the buy-from vendor number unconditionally.
            if (lineColumns.Contains("Pay-to Vendor No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Pay-to Vendor No_", "Pay to vendor number", Microservice.Shared.Enums.FieldType.Text, false));
            }

            // The codes in this list jump from 2 to 5. A stored 3 or 4 therefore has no label
            // here, while 5 to 8 do.
            if (lineColumns.Contains("IC Partner Ref_ Type"))
            {
                fields.Add(new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "G/L account"),
                        new FieldListItemMetadata(2, "Item"),
                        new FieldListItemMetadata(5, "Charge (Item)"),
                        new FieldListItemMetadata(6, "Cross reference"),
                        new FieldListItemMetadata(7, "Common item number"),
                        new FieldListItemMetadata(8, "Vendor item number")
                    }
                });
            }
            // Checked independently of the reference type above. Either field can appear alone if
            // the schema has one column but not the other.
            if (lineColumns.Contains("IC Partner Reference"))
            {
                fields.Add(new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // Exposed as a Bit, so it is presented as a yes/no flag rather than a number.
            if (lineColumns.Contains("Prepayment Line"))
            {
                fields.Add(new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", Microservice.Shared.Enums.FieldType.Bit, false));
            }
            // Another independent probe. Its presence is not tied to the other IC Partner columns
            // checked nearby.
            if (lineColumns.Contains("IC Partner Code"))
            {
                fields.Add(new FieldMetadata("Lines", "IC Partner Code", "IC partner code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // Posting Date is optional on the line table, unlike the header's Document Date, which
            // is in the fixed core.
            if (lineColumns.Contains("Posting Date"))
            {
                fields.Add(new FieldMetadata("Lines", "Posting Date", "Posting date", Microservice.Shared.Enums.FieldType.Date, false));
            }
            // The job task number is optional, while the fixed core always includes the line's Job
            // No_. A schema lacking this column still offers the job number alone.
            if (lineColumns.Contains("Job Task No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Task No_", "Job task number", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // The codes start at 1, so a line stored with 0 in this column shows no label from
            // this list.
            if (lineColumns.Contains("Job Line Type"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Type", "Job line type", Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Budget"),
                        new FieldListItemMetadata(2, "Billable"),
                        new FieldListItemMetadata(3, "Both budget and billable")
                    }
                });
            }
            // The unit price is averaged, while the job total, line amount and discount amount
            // fields that follow leave SummaryMethod unset. Per-unit values get Avg here; totals
            // keep the default.
            if (lineColumns.Contains("Job Unit Price"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Unit Price", "Job unit price", Microservice.Shared.Enums.FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }
            if (lineColumns.Contains("Job Total Price"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Total Price", "Job total price", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            if (lineColumns.Contains("Job Line Amount"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Amount", "Job line amount", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            if (lineColumns.Contains("Job Line Discount Amount"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Discount Amount", "Job line discount amount", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            // A percentage column, so it takes the same Avg summary as the other percentage fields
            // in this method.
            if (lineColumns.Contains("Job Line Discount _"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Discount _", "Job line discount %", Microservice.Shared.Enums.FieldType.Percentage, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }
            // The four (LCY) job columns each get their own probe. Finding the plain Job Unit
            // Price column does not imply this one exists, and vice versa.
            if (lineColumns.Contains("Job Unit Price (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Unit Price (LCY)", "Job unit price (local currency)", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            if (lineColumns.Contains("Job Total Price (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Total Price (LCY)", "Job total price (local currency)", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            if (lineColumns.Contains("Job Line Amount (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Amount (LCY)", "Job line amount (local currency)", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            if (lineColumns.Contains("Job Line Disc_ Amount (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Line Disc_ Amount (LCY)", "Job line discount amount (local currency)", Microservice.Shared.Enums.FieldType.Currency, false));
            }
            // Typed Decimal rather than Currency because it holds a factor, not an amount. It has
            // no summary method set.
            if (lineColumns.Contains("Job Currency Factor"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Currency Factor", "Job exchange rate", Microservice.Shared.Enums.FieldType.Decimal, false));
            }
            // Text field for the job currency, checked independently of the job currency factor
            // just above it.
            if (lineColumns.Contains("Job Currency Code"))
            {
                fields.Add(new FieldMetadata("Lines", "Job Currency Code", "Job currency code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // The shipment number and the shipment line number below are probed separately. A
            // schema could expose one without the other.
            if (lineColumns.Contains("Return Shipment No_"))
            {
                fields.Add(new FieldMetadata("Lines", "Return Shipment No_", "Return shipment number", Microservice.Shared.Enums.FieldType.Text, false));
            }
            if (lineColumns.Contains("Return Shipment Line No_"))
            {
                // Typed Number and averaged, the same treatment this method gives the other
                // line-number columns such as Line No_ and Attached to Line No_.
                fields.Add(new FieldMetadata("Lines", "Return Shipment Line No_", "Return shipment line number", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }
            // A plain text code, added only when the line table reports this column.
            if (lineColumns.Contains("Return Reason Code"))
            {
                fields.Add(new FieldMetadata("Lines", "Return Reason Code", "Return reason code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // A text code checked like the rest. Its presence depends only on the line table's
            // column set.
            if (lineColumns.Contains("Provincial Tax Area Code"))
            {
                fields.Add(new FieldMetadata("Lines", "Provincial Tax Area Code", "Provincial tax area code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // Exposed as a Bit flag with a shortened label, shown only when the column is found.
            if (lineColumns.Contains("IRS 1099 Liable"))
            {
                fields.Add(new FieldMetadata("Lines", "IRS 1099 Liable", "1099 liable", Microservice.Shared.Enums.FieldType.Bit, false));
            }

            // The first of three checks that use headerColumns rather than lineColumns. The fields
            // are added under the "Header" alias, which must match the alias given to the header
            // join in GetTables.
            if (headerColumns.Contains("Pay-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Pay-to Country_Region Code", "Pay to country/region code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // Checked separately from the pay-to code above. Each country/region column stands
            // alone.
            if (headerColumns.Contains("Buy-from Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Buy-from Country_Region Code", "Buy from country/region code", Microservice.Shared.Enums.FieldType.Text, false));
            }
            // Completes the header set. Schemas without these three columns keep only the fixed
            // header address fields.
            if (headerColumns.Contains("Ship-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", Microservice.Shared.Enums.FieldType.Text, false));
            }

            // The tax rate is averaged like the other percentages and comes from the line table,
            // not the header.
            if (lineColumns.Contains("VAT _"))
            {
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax percentage", Microservice.Shared.Enums.FieldType.Percentage, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }

            // This is probed before AddDimensionFields is called. The field is typed Number and
            // averaged like the other ID-style number columns here.
            if (lineColumns.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", Microservice.Shared.Enums.FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(Microservice.Shared.Enums.SummaryMethod), Microservice.Shared.Enums.SummaryMethod.Avg) });
            }

            // Currency.Description is always offered, but Symbol only when the currency table has
            // that column. The field uses the "Currency" alias joined through Header in GetTables.
            if (currencyColumns.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", Microservice.Shared.Enums.FieldType.Text, false));
            }

            // Checked against the location table's own column set, not the header's, because it
            // belongs to the "Location" alias joined directly to the line.
            if (locationColumns.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Location", "Country_Region Code", "Location country/region code", Microservice.Shared.Enums.FieldType.Text, false));
            }

            // Receives the already fetched line column set, so the base class can decide its
            // fields from the same schema snapshot without another lookup. Its fields are appended
            // after every field above.
            AddDimensionFields(fields, company, service, credentials, lineColumns);

            // A plain integer comparison against the fetched version. A version of 80190 or higher
            // adds the field; 80189 or lower does not. No column check is made for Deferral Code,
            // so it is offered whenever the version passes.
            if (currentVersion >= 80190)
            {
                fields.Add(new FieldMetadata("Lines", "Deferral Code", "Deferral code", Microservice.Shared.Enums.FieldType.Text, false));
            }

            // The list is returned as a completed task even though the column and version lookups
            // above ran synchronously. Field order is the order of the additions above, with the
            // fixed core first.
            return Task.FromResult(fields);
        }
    }
}
