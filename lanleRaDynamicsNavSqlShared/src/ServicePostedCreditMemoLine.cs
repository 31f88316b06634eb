/*
 * Describes posted service credit memo lines to the connector as metadata: an entity key and
 * display name, a tree of joined tables named by alias, and a list of fields that point into those
 * aliases. GetTables and GetFields share no state. They are tied only by alias strings that must
 * agree between them, and by the company, service and credential values each one forwards to
 * inherited helpers. GetTables checks that the line table exists and GetFields reads column sets
 * before building its fixed lists. GetFields then adds optional entries only where a column
 * exists, and each method ends by passing its list to a dimension helper.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The entity key in this attribute also appears as the identifier in GetEntityMetadata. Both
    /// literals carry the same value, so changing one without the other leaves them out of step.
    /// </summary>
    [Entity("service-posted-credit-memo-line")]
    public class ServicePostedCreditMemoLine : BaseEntity
    {
        /// <summary>
        /// This does no database work and returns a completed task, so metadata for this entity is
        /// available even for a company without the line table.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
            => Task.FromResult(new EntityMetadata("service-posted-credit-memo-line", "Service posted credit memo lines", true));

        /// <summary>
        /// Describes the join tree for this entity in one company. The service and credentials
        /// dictionaries may be null; they are only passed through to the existence check and the
        /// dimension helper.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string>? service,
            Dictionary<string, string>? credentials)
        {
            // If the line table is missing for this company, the method returns an empty list. No
            // joins and no dimension tables are described, because every other table here is
            // reached through Lines.
            if (!CompanyTableExists(company, "Service Cr_Memo Line", service, credentials))
            {
                // An empty list is returned rather than null, so callers can always enumerate the
                // result.
                return [];
            }

            // Each entry after the first joins one table to an alias declared earlier in this
            // list. The key pair names the joined table's column first and the parent's column
            // second, so the Header entry matches Header."No_" to Lines."Document No_". Each
            // parent alias appears before the tables that join to it: Lines before Header, Item
            // before ItemVendor, Resource before ResourceVendor. Keep that order if entries are
            // added or moved.
            List<TableMetadata> result =
            [
                new TableMetadata("{Company}$Service Cr_Memo Line")
                {
                    // GetFields and the joins above refer to this base table by the alias "Lines",
                    // and AddDimensionTables receives the same alias. Renaming it means changing
                    // all of those places together.
                    Alias = "Lines"
                },
                new TableMetadata(
                    "{Company}$Service Cr_Memo Header",
                    "Lines",
                    JoinMethod.Inner,
                    ["No_", "Document No_"])
                {
                    Alias = "Header"
                },
                new TableMetadata(
                    "{Company}$Item",
                    "Lines",
                    JoinMethod.Left,
                    ["No_", "No_", "Join Type", "Type"])
                {
                    Alias = "Item",
                    Script = "select *, 1 as [Join Type] from [{Company}$Item]"
                },
                new TableMetadata(
                    "{Company}$Vendor",
                    "Item",
                    JoinMethod.Left,
                    ["No_", "Vendor No_"])
                {
                    Alias = "ItemVendor"
                },
                new TableMetadata(
                    "{Company}$G_L Account",
                    "Lines",
                    JoinMethod.Left,
                    ["No_", "No_", "Join Type", "Type"])
                {
                    Alias = "GLAccount",
                    Script = "select *, 4 as [Join Type] from [{Company}$G_L Account]"
                },
                new TableMetadata(
                    "{Company}$Resource",
                    "Lines",
                    JoinMethod.Left,
                    ["No_", "No_", "Join Type", "Type"])
                {
                    Alias = "Resource",
                    Script = "select *, 2 as [Join Type] from [{Company}$Resource]"
                },
                new TableMetadata(
                    "{Company}$Vendor",
                    "Resource",
                    JoinMethod.Left,
                    ["No_", "Vendor No_"])
                {
                    Alias = "ResourceVendor"
                },
                new TableMetadata(
                    "{Company}$Currency",
                    "Header",
                    JoinMethod.Left,
                    ["Code", "Currency Code"])
                {
                    Alias = "Currency"
                },
                new TableMetadata(
                    "{Company}$Salesperson_Purchaser",
                    "Header",
                    JoinMethod.Left,
                    ["Code", "Salesperson Code"])
                {
                    Alias = "Salesperson"
                },
                new TableMetadata(
                    "{Company}$Responsibility Center",
                    "Lines",
                    JoinMethod.Left,
                    ["Code", "Responsibility Center"])
                {
                    Alias = "ResponsibilityCenter"
                }
            ];

            // Dimension tables are added after the fixed joins and hang off "Lines". The line
            // table name is passed so the helper can look at that company's line table.
            AddDimensionTables(result, "Lines", company, service, credentials, "Service Cr_Memo Line");

            // The returned list holds the ten fixed entries in declaration order, followed by any
            // tables AddDimensionTables appended. The Vendor table appears twice, under ItemVendor
            // and ResourceVendor, so fields must pick the alias rather than the table name. Each
            // scripted entry (Item, Resource, GLAccount) adds a constant Join Type column, and its
            // key list pairs that column with the line's Type. A line with Type 2 therefore
            // matches only Resource, because Item carries 1 and GLAccount carries 4. A Cost line
            // with Type 3 matches none of them, and because these are left joins it is still
            // returned with those columns empty.
            return result;
        }

        /// <summary>
        /// Builds the field list from a fixed set that is always offered, plus optional fields that
        /// appear only when their columns exist in this company's tables. Unlike GetTables, this
        /// method does not first check that the line table exists.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The request is unpacked into three locals. They are forwarded unchanged to each
            // GetColumnSet call and to AddDimensionFields at the end. Company is a non-nullable
            // string and selects whose tables are read. The table names built in GetTables keep
            // the literal {Company} token and never embed this value, so this method only passes
            // the company on; it does not use it to build any names itself.
            string company = request.Company;
            // Service is nullable here, as it is in the GetTables parameter list. It is passed on
            // as it stands, with no null check in this method, so whether a null service is
            // accepted is settled by the helpers that receive it. This method never reads or
            // changes the dictionary's contents. It only forwards the same reference to all three
            // column reads and to the dimension helper, so all of them see the same service values
            // for this call.
            Dictionary<string, string>? service = request.Service;
            // Credentials follow the same pattern as service. The nullable dictionary is forwarded
            // as it stands to each column read and to AddDimensionFields, and this method never
            // inspects it. Since the fixed field list is built without touching any of these three
            // locals, the fixed part of the result is the same for every company. Only the
            // optional fields and the dimension fields can differ, depending on what the helpers
            // report for this company.
            Dictionary<string, string>? credentials = request.Credentials;
            // Three column sets are read on every call, for the line, header and currency tables.
            // They decide which optional fields are added below.
            HashSet<string> lineColumns = GetColumnSet(company, "Service Cr_Memo Line", service, credentials);
            // The header column set drives a single decision: whether Header gets a Country_Region
            // Code field. It is still read on every call, but the fixed Header fields in the list
            // do not depend on it, so they are offered whatever the header's columns are. Header
            // is reached through an inner join from Lines in GetTables. So Header fields, this
            // optional one included, only carry values for lines whose Document No_ has a matching
            // header row.
            HashSet<string> headerColumns = GetColumnSet(company, "Service Cr_Memo Header", service, credentials);
            // The Currency column set decides only whether the Symbol field is added. Currency is
            // joined from Header on Currency Code, not from Lines. This set therefore describes a
            // table two joins away from the base table, and it is read on its own rather than
            // derived from the line or header sets. The fixed Currency description field is
            // offered whether or not this set has any particular column.
            HashSet<string> currencyColumns = GetColumnSet(company, "Currency", service, credentials);

            // Each field names the alias it belongs to, so every alias used here must match one
            // declared in GetTables. For List fields, the numbers are the integer values stored in
            // the column and the text is the label shown for each. The numbering is not the same
            // for every field: Type starts at 1, while the other lists start at 0.
            List<FieldMetadata> fields =
            [
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.String, true),
                new FieldMetadata("Lines", "Customer No_", "Customer number", FieldType.String, true),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Number, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata(
                    "Lines",
                    "Type",
                    "Line type",
                    FieldType.List,
                    true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1L, "Item"),
                        new FieldListItemMetadata(2L, "Resource"),
                        new FieldListItemMetadata(3L, "Cost"),
                        new FieldListItemMetadata(4L, "G/L Account")
                    }
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.String, true),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.String, false),
                new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.String, true),
                new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.String, false),
                new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Money, false),
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Money, false),
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Money, false),
                new FieldMetadata("Lines", "Amount", "Amount", FieldType.Money, true),
                new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Money, true),
                new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.String, false),
                new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.String, false),
                new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.String, false),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.String, false),
                new FieldMetadata("Lines", "Shipment No_", "Shipment number", FieldType.String, false),
                new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.String, false),
                new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Money, false),
                new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
                new FieldMetadata(
                    "Lines",
                    "VAT Calculation Type",
                    "Tax calculation type",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Normal"),
                        new FieldListItemMetadata(1L, "Reverse charge"),
                        new FieldListItemMetadata(2L, "Full"),
                        new FieldListItemMetadata(3L, "Sales tax")
                    }
                },
                new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.String, false),
                new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.String, false),
                new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Number, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.String, false),
                new FieldMetadata("Lines", "Area", "Area", FieldType.String, false),
                new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.String, false),
                new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
                new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Money, false),
                new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Money, false),
                new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Money, false),
                new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.String, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.String, false),
                new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.String, false),
                new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.String, false),
                new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Service Item No_", "Service item number", FieldType.String, false),
                new FieldMetadata("Lines", "Appl_-to Service Entry", "Apply to service entry", FieldType.Number, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Service Item Serial No_", "Service item serial number", FieldType.String, false),
                new FieldMetadata("Lines", "Service Item Line Description", "Service item line description", FieldType.String, false),
                new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false),
                new FieldMetadata("Lines", "Needed by Date", "Needed by date", FieldType.Date, false),
                new FieldMetadata("Lines", "Ship-to Code", "Ship to code", FieldType.String, false),
                new FieldMetadata("Lines", "Service Price Group Code", "Service price group code", FieldType.String, false),
                new FieldMetadata("Lines", "Fault Area Code", "Fault area code", FieldType.String, false),
                new FieldMetadata("Lines", "Symptom Code", "Symptom code", FieldType.String, false),
                new FieldMetadata("Lines", "Resolution Code", "Resolution code", FieldType.String, false),
                new FieldMetadata("Lines", "Exclude Warranty", "Exclude warranty", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Warranty", "Warranty", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Contract No_", "Contract number", FieldType.String, false),
                new FieldMetadata("Lines", "Contract Disc_ _", "Contract discount %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Warranty Disc_ _", "Warranty discount %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Lines", "Component Line No_", "Component line number", FieldType.Number, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata(
                    "Lines",
                    "Spare Part Action",
                    "Spare part action",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Permanent"),
                        new FieldListItemMetadata(1L, "Temporary"),
                        new FieldListItemMetadata(2L, "Component Replaced"),
                        new FieldListItemMetadata(3L, "Component Installed")
                    }
                },
                new FieldMetadata("Lines", "Fault Reason Code", "Fault reason code", FieldType.String, false),
                new FieldMetadata("Lines", "Replaced Item No_", "Replaced item number", FieldType.String, false),
                new FieldMetadata("Lines", "Exclude Contract Discount", "Exclude contract discount", FieldType.Boolean, false),
                new FieldMetadata(
                    "Lines",
                    "Price Adjmt_ Status",
                    "Price adjustment status",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Adjusted"),
                        new FieldListItemMetadata(1L, "Modified")
                    }
                },
                new FieldMetadata(
                    "Lines",
                    "Line Discount Type",
                    "Line discount type",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Warranty Disc."),
                        new FieldListItemMetadata(1L, "Contract Disc."),
                        new FieldListItemMetadata(2L, "Line Disc."),
                        new FieldListItemMetadata(3L, "Manual")
                    }
                },
                new FieldMetadata(
                    "Lines",
                    "Copy Components From",
                    "Copy components from",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "None"),
                        new FieldListItemMetadata(1L, "Item BOM"),
                        new FieldListItemMetadata(2L, "Old Service Item"),
                        new FieldListItemMetadata(3L, "Old Serv.Item w/o Serial No.")
                    }
                },
                new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.String, false),
                new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Name", "Header bill to name", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Address", "Header bill to address line 1", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Address 2", "Header bill to address line 2", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to City", "Header bill to city", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Contact", "Header bill to contact", FieldType.String, false),
                new FieldMetadata("Header", "Your Reference", "Header your reference", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Name", "Header ship to name", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Name 2", "Header ship to name 2", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Address", "Header ship to address line 1", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Address 2", "Header ship to address line 2", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to City", "Header ship to city", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Contact", "Header ship to contact", FieldType.String, false),
                new FieldMetadata("Header", "Due Date", "Header due date", FieldType.Date, false),
                new FieldMetadata("Header", "Currency Code", "Header currency code", FieldType.String, false),
                new FieldMetadata("Header", "Currency Factor", "Header exchange rate", FieldType.Decimal, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("Header", "Salesperson Code", "Header salesperson code", FieldType.String, false),
                new FieldMetadata("Header", "Name", "Header name", FieldType.String, false),
                new FieldMetadata("Header", "Name 2", "Header name 2", FieldType.String, false),
                new FieldMetadata("Header", "Address", "Header address line 1", FieldType.String, false),
                new FieldMetadata("Header", "Address 2", "Header address line 2", FieldType.String, false),
                new FieldMetadata("Header", "City", "Header city", FieldType.String, false),
                new FieldMetadata("Header", "Contact Name", "Header contact name", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Post Code", "Header bill to postal code", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to County", "Header bill to state", FieldType.String, false),
                new FieldMetadata("Header", "Bill-to Country_Region Code", "Header bill to country/region code", FieldType.String, false),
                new FieldMetadata("Header", "Post Code", "Header postal code", FieldType.String, false),
                new FieldMetadata("Header", "County", "Header state", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Post Code", "Header ship to postal code", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to County", "Header ship to state", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Country_Region Code", "Header ship to country/region code", FieldType.String, false),
                new FieldMetadata("Header", "Correction", "Header correction", FieldType.Boolean, false),
                new FieldMetadata("Header", "Document Date", "Header document date", FieldType.Date, false),
                new FieldMetadata("Header", "Description", "Header description", FieldType.String, false),
                new FieldMetadata(
                    "Header",
                    "Priority",
                    "Header priority",
                    FieldType.List,
                    false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0L, "Low"),
                        new FieldListItemMetadata(1L, "Medium"),
                        new FieldListItemMetadata(2L, "High")
                    }
                },
                new FieldMetadata("Header", "Phone No_", "Header phone number", FieldType.Phone, false),
                new FieldMetadata("Header", "E-Mail", "Header email", FieldType.Email, false),
                new FieldMetadata("Header", "Phone No_ 2", "Header phone number 2", FieldType.Phone, false),
                new FieldMetadata("Header", "Fax No_", "Header fax number", FieldType.String, false),
                new FieldMetadata("Header", "Response Date", "Header response date", FieldType.Date, false),
                new FieldMetadata("Header", "Response Time", "Header response time", FieldType.Time, false),
                new FieldMetadata("Header", "Starting Date", "Header starting date", FieldType.Date, false),
                new FieldMetadata("Header", "Starting Time", "Header starting time", FieldType.Time, false),
                new FieldMetadata("Header", "Finishing Date", "Header finishing date", FieldType.Date, false),
                new FieldMetadata("Header", "Finishing Time", "Header finishing time", FieldType.Time, false),
                new FieldMetadata("Header", "Contract No_", "Header contract number", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to Fax No_", "Header ship to fax number", FieldType.String, false),
                new FieldMetadata("Header", "Ship-to E-Mail", "Header ship to email", FieldType.Email, false),
                new FieldMetadata("Header", "Ship-to Phone", "Header ship to phone", FieldType.Phone, false),
                new FieldMetadata("Header", "Ship-to Phone 2", "Header ship to phone 2", FieldType.Phone, false),
                new FieldMetadata("Item", "Description", "Item description", FieldType.String, false),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.String, false),
                new FieldMetadata("Item", "Standard Cost", "Item standard cost", FieldType.Money, false),
                new FieldMetadata("Item", "Blocked", "Item blocked", FieldType.Boolean, false),
                new FieldMetadata("Item", "Vendor No_", "Item vendor number", FieldType.String, false),
                new FieldMetadata("Item", "Vendor Item No_", "Item vendor item number", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Name", "Item vendor name", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Contact", "Item vendor contact", FieldType.String, false),
                new FieldMetadata("ItemVendor", "Phone No_", "Item vendor phone", FieldType.Phone, false),
                new FieldMetadata("ItemVendor", "E-Mail", "Item vendor email", FieldType.Email, false),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.String, false),
                new FieldMetadata("Resource", "Name 2", "Resource name 2", FieldType.String, false),
                new FieldMetadata("Resource", "Blocked", "Resource blocked", FieldType.Boolean, false),
                new FieldMetadata("Resource", "Vendor No_", "Resource vendor number", FieldType.String, false),
                new FieldMetadata("ResourceVendor", "Name", "Resource vendor name", FieldType.String, false),
                new FieldMetadata("ResourceVendor", "Contact", "Resource vendor contact", FieldType.String, false),
                new FieldMetadata("ResourceVendor", "Phone No_", "Resource vendor phone", FieldType.Phone, false),
                new FieldMetadata("ResourceVendor", "E-Mail", "Resource vendor email", FieldType.Email, false),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.String, false),
                new FieldMetadata("GLAccount", "Blocked", "G/L account blocked", FieldType.Boolean, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false),
                new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false),
                new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false),
                new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.Phone, false),
                new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                },
                new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.String, false),
                new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.String, false),
                new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.String, false),
                new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.Phone, false),
                new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Email, false)
            ];

            // Each optional field below is added only when its exact column name is in the
            // matching set. This way the field list never names a column that this company's table
            // lacks.
            if (lineColumns.Contains("Pmt_ Discount Amount"))
            {
                // Optional fields are appended after the fixed list, so their position in the
                // result follows the order of these checks. For example, suppose a company's line
                // table has VAT _ and Dimension Set ID but not Pmt_ Discount Amount or
                // Responsibility Center Code. The two fields present then come right after the
                // last fixed field, Responsibility center email, with VAT _ first and Dimension
                // Set ID second. Like the fixed Money fields, this Money field sets no
                // SummaryMethod.
                fields.Add(new FieldMetadata("Lines", "Pmt_ Discount Amount", "Payment discount amount", FieldType.Money, false));
            }

            // This column is checked separately from the "Responsibility Center" column that the
            // ResponsibilityCenter join uses. Its presence or absence does not affect that join.
            if (lineColumns.Contains("Responsibility Center Code"))
            {
                // This field belongs to the Lines alias and needs no table of its own, so adding
                // or removing it changes nothing in GetTables. It is typed as a plain string with
                // no SummaryMethod. The fixed ResponsibilityCenter name, contact, phone and email
                // fields do not come from this value. They are reached through the separate join
                // declared in GetTables, so they are listed whether or not this check passes.
                fields.Add(new FieldMetadata("Lines", "Responsibility Center Code", "Responsibility center code", FieldType.String, false));
            }

            // The tax percentage is offered only when the line table has this column.
            if (lineColumns.Contains("VAT _"))
            {
                // Column names in this file write the percent sign as an underscore, as the labels
                // show: VAT _ is labelled Tax %, just as Line Discount _ is labelled Line discount
                // %. The field is typed Percent and sets SummaryMethod to Sum. The fixed Line
                // Discount _, Contract Disc_ _ and Warranty Disc_ _ fields use the same pairing. A
                // new percentage field added here would keep this list consistent by following the
                // same pattern.
                fields.Add(new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percent, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                });
            }

            // The dimension set field is offered only when the line table has this column. The
            // dimension helper below also receives lineColumns.
            if (lineColumns.Contains("Dimension Set ID"))
            {
                // Dimension Set ID is a Number with SummaryMethod Sum, the same setup as Line No_
                // and the other numeric line-reference fields in the fixed list. Whether this
                // field appears, and what AddDimensionFields receives, both come from the same
                // lineColumns set read once at the start. So within one call the helper and this
                // check work from identical column information, and no second read of the line
                // table can disagree with it.
                fields.Add(new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Number, false)
                {
                    SummaryMethod = nameof(SummaryMethod.Sum)
                });
            }

            // The header has no fixed country/region field of its own. The bill-to and ship-to
            // variants are always listed, but this one depends on the header's column set.
            if (headerColumns.Contains("Country_Region Code"))
            {
                // This is the only optional Header field, and like the fixed ones it sits on the
                // Header alias, so no extra table entry is needed. For example, a header table
                // with Country_Region Code, Bill-to Country_Region Code and Ship-to Country_Region
                // Code yields all three fields. A header table lacking the first yields only the
                // two fixed variants, and the output then has no plain header country/region field
                // at all.
                fields.Add(new FieldMetadata("Header", "Country_Region Code", "Header country/region code", FieldType.String, false));
            }

            // The currency symbol depends on the Currency table's columns, which are read
            // separately from the line and header tables.
            if (currencyColumns.Contains("Symbol"))
            {
                // Currency is a left join from Header on Currency Code. A credit memo whose header
                // currency code is empty, or has no matching Currency row, still returns its line,
                // with Symbol and the fixed Currency description empty. This is the last optional
                // check, so when Symbol is present it is the final field before whatever dimension
                // fields AddDimensionFields appends.
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.String, false));
            }

            // Dimension fields are appended last, after all fixed and optional fields. The helper
            // gets the line columns already read instead of querying them again.
            AddDimensionFields(fields, company, service, credentials, lineColumns);

            // The list is built synchronously and wrapped in a completed task, matching the async
            // signature of the base method.
            return Task.FromResult(fields);
        }
    }
}
