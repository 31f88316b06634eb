/*
 * Describes the job ledger entry data source as metadata: which tables to read, how they join, and
 * which fields a caller can pick from them. GetTables names the ledger table under the alias
 * "Ledger", joins the job table to it, and adds one joined table for each dimension that
 * GetDimensions returns. GetFields lists the ledger columns with display labels, data types and,
 * for coded columns, their value lists, then adds a Code and a Name field for each dimension. Each
 * field names its table by alias, so the aliases set in GetTables and the first argument of each
 * field must stay in step.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities {
    /// <summary>
    /// Both overrides use the company, service and credentials arguments only to fetch dimensions.
    /// The two default table names carry a literal "{Company}" placeholder rather than the company
    /// argument itself.
    /// </summary>
    public class JobLedgerEntry: BaseEntity {
        
        /// <summary>
        /// Get all tables based on service
        /// </summary>
        /// <param name="service">object containing name of service</param>
        /// <returns>List of all tables related to the given service</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string,string> credentials) {
            // Default tables present in the Service
            var tableList = new List<TableMetadata>() {
                new("{Company}$Job Ledger Entry") { Alias = "Ledger" },
                new("{Company}$Job", "Ledger", JoinMethod.Right, new[] { "No_", "Job No_" }) { Alias = "Jobs" }
            };
            // Add dimensions
            var dimensions = GetDimensions(company,service,credentials);

            // With no dimension entries, the two default tables, Ledger and Jobs, are returned
            // unchanged.
            if (dimensions.Count > 0) {
                // Each dimension becomes its own table, in the order GetDimensions enumerates
                // them. A source with three dimensions therefore yields five tables: Ledger, Jobs
                // and three dimension tables.
                foreach (var dimension in dimensions) {
                    // The dimension key is passed next to the GetDimensionSql output, and
                    // GetFields uses that same key as the table reference for the dimension's Code
                    // and Name fields. The table is right-joined to Ledger with Dimension Set ID
                    // given on both sides of the column pair.
                    tableList.Add(new(GetDimensionSql(dimension.Key), dimension.Key, "Ledger", JoinMethod.Right, new[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }


            // The ledger table comes first and has no join of its own. Every later entry joins to
            // it through the alias "Ledger", whether it is the Jobs table (matched on No_ and Job
            // No_) or a dimension table (matched on Dimension Set ID).
            return tableList;
        }

        /// <summary>
        /// Get all fields of the given service
        /// </summary>
        /// <param name="service">object containing name of service</param>
        /// <returns>List of all fields related to the given service</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string,string> credentials) {
            // Default fields present in the Service
            var fieldList = new List<FieldMetadata> {
                new("Ledger", "Entry No_", "Entry number", Enums.FieldType.Int) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Job No_", "Job number", Enums.FieldType.String),
                new("Ledger", "Posting Date", "Posting date", Enums.FieldType.Date),
                new("Ledger", "Document No_", "Document number", Enums.FieldType.String),
                new("Ledger", "Type", "Type", Enums.FieldType.ListOfItems) { ListItems = new(){
                    new(0, "Resource"),
                    new(1,"Item"),
                    new(2,"G/L account")
                } },
                new("Ledger", "No_", "Number", Enums.FieldType.String),
                new("Ledger", "Description", "Description", Enums.FieldType.String),
                new("Ledger", "Quantity", "Quantity", Enums.FieldType.Float),
                new("Ledger", "Direct Unit Cost (LCY)", "Direct unit cost", Enums.FieldType.Currency),
                new("Ledger", "Unit Cost (LCY)", "Unit cost", Enums.FieldType.Currency),
                new("Ledger", "Total Cost (LCY)", "Total cost", Enums.FieldType.Currency),
                new("Ledger", "Unit Price (LCY)", "Unit price",Enums.FieldType.Currency),
                new("Ledger", "Total Price (LCY)", "Total price", Enums.FieldType.Currency),
                new(
                    "Ledger",
                    "Resource Group No_",
                    "Resource group number",
                    Enums.FieldType.String
                ),
                new(
                    "Ledger",
                    "Unit of Measure Code",
                    "Unit of measure code",
                    Enums.FieldType.String
                ),
                new("Ledger", "Location Code", "Location code", Enums.FieldType.String),
                new("Ledger", "Job Posting Group", "Job posting group", Enums.FieldType.String),
                new(
                    "Ledger",
                    "Global Dimension 1 Code",
                    "Global dimension code 1",
                Enums.FieldType.String
                ),
                new(
                    "Ledger",
                    "Global Dimension 2 Code",
                    "Global dimension code 2",
                Enums.FieldType.String
               ),
                new("Ledger", "Work Type Code", "Work type code", Enums.FieldType.String),
                new("Ledger", "Customer Price Group", "Customer price group", Enums.FieldType.String),
                new("Ledger", "User ID", "User ID", Enums.FieldType.String),
                new("Ledger", "Source Code", "Source code", Enums.FieldType.String),
                new("Ledger", "Amt_ to Post to G_L", "Amount to post to GL", Enums.FieldType.Currency),
                new("Ledger", "Amt_ Posted to G_L", "Amount posted to GL", Enums.FieldType.Currency),
                new("Ledger", "Entry Type", "Entry type", Enums.FieldType.ListOfItems) { ListItems = new(){
                    new(0, "Usage"),
                    new(1,"Sale"),
                } },
                new("Ledger", "Journal Batch Name", "Journal batch name", Enums.FieldType.String),
                new("Ledger", "Reason Code", "Reason code", Enums.FieldType.String),
                new("Ledger", "Transaction Type", "Transaction type", Enums.FieldType.String),
                new("Ledger", "Transport Method", "Transport method", Enums.FieldType.String),
                new("Ledger", "Country_Region Code", "Country/regionm", Enums.FieldType.String),
                new(
                    "Ledger",
                    "Gen_ Bus_ Posting Group",
                    "General business posting group",
                    Enums.FieldType.String
                ),
                new(
                    "Ledger",
                    "Gen_ Prod_ Posting Group",
                    "General product posting group",
                    Enums.FieldType.String
                ),
                new("Ledger", "Entry_Exit Point", "Entry/exit point", Enums.FieldType.String),
                new("Ledger", "Document Date", "Document date", Enums.FieldType.Date),
                new(
                    "Ledger",
                    "External Document No_",
                    "External document number",
                    Enums.FieldType.String
                ),
                new("Ledger", "Area", "Area", Enums.FieldType.String),
                new(
                    "Ledger",
                    "Transaction Specification",
                    "Transaction specification",
                Enums.FieldType.String
                ),
                new("Ledger", "Additional-Currency Total Cost", "", Enums.FieldType.String),
                new("Ledger", "Add_-Currency Total Price", "", Enums.FieldType.String),
                new("Ledger", "Add_-Currency Line Amount", "", Enums.FieldType.String),
                new("Ledger", "Dimension Set ID", "Dimension set ID", Enums.FieldType.Int) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Job Task No_", "Job task number", Enums.FieldType.String),
                new("Ledger", "Line Amount (LCY)", "Line amount (local currency)", Enums.FieldType.Currency),
                new("Ledger", "Unit Cost", "Unit cost", Enums.FieldType.Currency) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Total Cost", "Total cost", Enums.FieldType.Currency),
                new("Ledger", "Unit Price", "Unit price", Enums.FieldType.Currency) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Total Price", "Total price", Enums.FieldType.Currency),
                new("Ledger", "Line Amount", "Line amount", Enums.FieldType.Currency),
                new("Ledger", "Line Discount Amount", "Line discount amount",Enums.FieldType.Currency),
                new("Ledger", "Line Discount Amount (LCY)", "Line discount amount (local currency)",Enums.FieldType.Currency),
                new("Ledger", "Currency Code", "Currency code", Enums.FieldType.String),
                new("Ledger", "Currency Factor", "Exchange rate", Enums.FieldType.Float),
                new("Ledger", "Description 2", "Description 2", Enums.FieldType.String),
                new("Ledger", "Ledger Entry Type", "Ledger entry type", Enums.FieldType.ListOfItems) { ListItems = new(){
                    new(1, "Resource"),
                    new(2,"Item"),
                    new(3,"G/L account")
                } },
                new("Ledger", "Ledger Entry No_", "Ledger entry number", Enums.FieldType.Int) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Serial No_", "Serial number", Enums.FieldType.String),
                new("Ledger", "Lot No_", "Lot number", Enums.FieldType.String),
                new("Ledger", "Line Discount _", "Line discount %", Enums.FieldType.Percentage) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Line Type", "Line type", Enums.FieldType.ListOfItems) { ListItems = new(){
                    new(1, "Budget"),
                    new(2, "Billable"),
                    new(3, "Both budget and billable")
                } },
                new("Ledger", "Original Unit Cost (LCY)", "Original unit cost (local currency)",Enums.FieldType.Currency) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Original Total Cost (LCY)", "Original total cost (total currency)",Enums.FieldType.Currency),
                new("Ledger", "Original Unit Cost", "Original unit cost", Enums.FieldType.Currency) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Original Total Cost", "Original total cost",Enums.FieldType.Currency),
                new("Ledger", "Original Total Cost (ACY)", "",Enums.FieldType.Currency),
                new("Ledger", "Adjusted", "Adjusted", Enums.FieldType.Boolean),
                new("Ledger", "DateTime Adjusted", "", Enums.FieldType.String),
                new("Ledger", "Variant Code", "Variant code", Enums.FieldType.String),
                new("Ledger", "Bin Code", "Bin code", Enums.FieldType.String),
                new("Ledger", "Qty_ per Unit of Measure", "Quantity per unit of measure", Enums.FieldType.Float) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Ledger", "Quantity (Base)", "Quantity (base)", Enums.FieldType.Float),
                new("Ledger", "Service Order No_", "Service order number", Enums.FieldType.String),
                new("Ledger", "Posted Service Shipment No_", "Posted service shipment number", Enums.FieldType.String)

            };
            //Add dimensions
            var dimensions = GetDimensions(company,service, credentials);
            // GetDimensions is called a second time here rather than shared with GetTables. The
            // fields line up with the tables only if both calls return the same keys. A key seen
            // by one call but not the other would give either fields that name a table absent from
            // the table list, or a dimension table with no fields.
            foreach (var dimension in dimensions) {
                // Trace: a dimension entry with key "DEPT" and value "Department" adds a field
                // Code on table DEPT, labelled "Department code". The key picks the table, and the
                // value only shapes the label.
                fieldList.Add(new(dimension.Key, "Code", dimension.Value + " code", Enums.FieldType.String));
                // Each dimension adds its Name field right after its Code field, so n dimensions
                // append 2n string fields after the fixed ledger fields.
                fieldList.Add(new(dimension.Key, "Name", dimension.Value + " name", Enums.FieldType.String));
            }

            // The result holds the fixed ledger fields in the order declared, followed by the
            // dimension fields. Several numeric columns, such as Entry No_, Unit Cost and Line
            // Discount _, set SummaryMethod to Enum.GetName of SummaryMethod.Count, which is the
            // string "Count" rather than the enum value. ListOfItems fields carry
            // stored-code-to-label pairs; for example, Entry Type 0 is Usage and 1 is Sale, while
            // Ledger Entry Type runs from 1 (Resource) to 3 (G/L account). No fields are listed
            // here for the joined Jobs table.
            return fieldList;
        }
    }
}
