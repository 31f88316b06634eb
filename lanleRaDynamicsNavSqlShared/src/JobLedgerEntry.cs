/*
 * Describes job ledger entries to the connector's metadata layer: an identifier and display name,
 * the tables a query reads, and the fields a caller may pick. GetTables lists the ledger table
 * under the alias Ledger, joins the job table to it, and lets the shared base add dimension tables
 * that hang off the same alias. GetFields reads the ledger table's actual column set once and
 * always lists a fixed group of fields. It then adds each further field only when its column
 * exists, and finally hands the list and the column set to the base so it can append dimension
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The identifier here and the one returned by GetEntityMetadata are the same string, so a
    /// change to one has to be made to the other.
    /// </summary>
    [Entity("job-ledger-entry", false, false)]
    public class JobLedgerEntry : BaseEntity
    {
        /// <summary>
        /// Builds its result without any I/O, so it returns an already completed task; the request
        /// argument is never read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("job-ledger-entry", "Job ledger entries", true, false));
        }

        /// <summary>
        /// Returns a new list on each call. The later entries refer to the Ledger alias set on the
        /// first entry, so that alias string has to stay in step across them.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();
            // The name keeps a {Company} placeholder in front of the dollar-sign separator instead
            // of using the company argument. The alias Ledger is what the join below, the
            // dimension tables and every field in GetFields refer to.
            tables.Add(new TableMetadata("{Company}$Job Ledger Entry") { Alias = "Ledger" });
            // Links the job table to the table aliased Ledger through the column pair No_ and Job
            // No_ with an inner join, under the alias Jobs. None of the fields listed explicitly
            // in GetFields name the Jobs alias.
            tables.Add(new TableMetadata("{Company}$Job", "Ledger", JoinMethod.INNER, new[] { "No_", "Job No_" }) { Alias = "Jobs" });
            // Passes the Ledger alias and the bare table name so the base can attach dimension
            // tables for this ledger; company, service and credentials go through unchanged.
            AddDimensionTables(tables, "Ledger", company, service, credentials, "Job Ledger Entry");
            return tables;
        }

        /// <summary>
        /// Combines a fixed field list with fields that depend on which columns the connected
        /// ledger table actually has, so one definition serves tables whose layouts differ.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // Unlike the names in GetTables, this one carries no company prefix; it is used for
            // the column lookup and is not part of any field definition.
            const string tableName = "Job Ledger Entry";

            // Read once and reused for every Contains check below and for the dimension fields at
            // the end, so the lookup runs a single time per call.
            var columns = GetColumnSet(company, tableName, service, credentials);

            // These fields are listed without checking columns, so each is expected to exist in
            // every supported table layout. Fields given a SummaryMethod get the string SUM,
            // because Enum.GetName returns the member's name rather than its number. The final
            // constructor argument is true for the first eight fields and false for the rest. Type
            // maps stored 0, 1 and 2 to Resource, Item and G/L account, so a row holding 2 shows
            // G/L account.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Number, true)
                    { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
                new FieldMetadata("Ledger", "Job No_", "Job number", FieldType.CodeID, true),
                new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, true),
                new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.CodeID, true),
                new FieldMetadata("Ledger", "Type", "Type", FieldType.List, true) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Resource"), new FieldListItemMetadata(1, "Item"), new FieldListItemMetadata(2, "G/L account") } },
                new FieldMetadata("Ledger", "No_", "Number", FieldType.CodeID, true),
                new FieldMetadata("Ledger", "Description", "Description", FieldType.CodeID, true),
                new FieldMetadata("Ledger", "Quantity", "Quantity", FieldType.Decimal, true) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
                new FieldMetadata("Ledger", "Resource Group No_", "Resource group number", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Unit of Measure Code", "Unit of measure code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Location Code", "Location code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Job Posting Group", "Job posting group", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Work Type Code", "Work type code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Customer Price Group", "Customer price group", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "User ID", "User ID", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Amt_ to Post to G_L", "Amount to post to GL", FieldType.Currency, false),
                new FieldMetadata("Ledger", "Amt_ Posted to G_L", "Amount posted to GL", FieldType.Currency, false),
                new FieldMetadata("Ledger", "Entry Type", "Entry type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Usage"), new FieldListItemMetadata(1, "Sale") } },
                new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Transaction Type", "Transaction type", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Transport Method", "Transport method", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Entry_Exit Point", "Entry/exit point", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date, false),
                new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Area", "Area", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Transaction Specification", "Transaction specification", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Additional-Currency Total Cost", "Additional currency total cost", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Add_-Currency Total Price", "Additional currency total price", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Variant Code", "Variant code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Bin Code", "Bin code", FieldType.CodeID, false),
                new FieldMetadata("Ledger", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
                new FieldMetadata("Ledger", "Service Order No_", "Service order number", FieldType.CodeID, false),
            };

            // From here each field is added only when its column name is in the set read above.
            // The checks are independent, so any subset may appear, in the order written. For
            // example, a table with Unit Cost but no Unit Cost (LCY) yields only the Unit Cost
            // field. Total Cost (LCY) and Total Price (LCY) are the only optional fields whose
            // final argument is true.
            if (columns.Contains("Unit Cost (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Unit Cost (LCY)", "Unit cost", FieldType.Currency, false));
            if (columns.Contains("Total Cost (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Total Cost (LCY)", "Total cost", FieldType.Currency, true));
            if (columns.Contains("Unit Price (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Unit Price (LCY)", "Unit price", FieldType.Currency, false));
            if (columns.Contains("Total Price (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Total Price (LCY)", "Total price", FieldType.Currency, true));
            if (columns.Contains("Add_-Currency Line Amount"))
                fields.Add(new FieldMetadata("Ledger", "Add_-Currency Line Amount", "Additional currency line amount", FieldType.CodeID, false));
            if (columns.Contains("Job Task No_"))
                fields.Add(new FieldMetadata("Ledger", "Job Task No_", "Job task number", FieldType.CodeID, false));
            if (columns.Contains("Line Amount (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Line Amount (LCY)", "Line amount (local currency)", FieldType.Currency, false));
            // The LCY and non-LCY versions of cost and price are checked separately. A table
            // holding both produces two fields with the same display name, such as Unit cost, told
            // apart only by their column names.
            if (columns.Contains("Unit Cost"))
                fields.Add(new FieldMetadata("Ledger", "Unit Cost", "Unit cost", FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            if (columns.Contains("Total Cost"))
                fields.Add(new FieldMetadata("Ledger", "Total Cost", "Total cost", FieldType.Currency, false));
            if (columns.Contains("Unit Price"))
                fields.Add(new FieldMetadata("Ledger", "Unit Price", "Unit price", FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            if (columns.Contains("Total Price"))
                fields.Add(new FieldMetadata("Ledger", "Total Price", "Total price", FieldType.Currency, false));
            if (columns.Contains("Line Amount"))
                fields.Add(new FieldMetadata("Ledger", "Line Amount", "Line amount", FieldType.Currency, false));
            if (columns.Contains("Line Discount Amount"))
                fields.Add(new FieldMetadata("Ledger", "Line Discount Amount", "Line discount amount", FieldType.Currency, false));
            if (columns.Contains("Line Discount Amount (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Line Discount Amount (LCY)", "Line discount amount (local currency)", FieldType.Currency, false));
            if (columns.Contains("Currency Code"))
                fields.Add(new FieldMetadata("Ledger", "Currency Code", "Currency code", FieldType.CodeID, false));
            if (columns.Contains("Currency Factor"))
                fields.Add(new FieldMetadata("Ledger", "Currency Factor", "Exchange rate", FieldType.Decimal, false));
            if (columns.Contains("Description 2"))
                fields.Add(new FieldMetadata("Ledger", "Description 2", "Description 2", FieldType.CodeID, false));
            // The list values start at 1 here, unlike Type above, which starts at 0, so a stored 2
            // reads as Item in this field but as G/L account in Type.
            if (columns.Contains("Ledger Entry Type"))
                fields.Add(new FieldMetadata("Ledger", "Ledger Entry Type", "Ledger entry type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Resource"), new FieldListItemMetadata(2, "Item"), new FieldListItemMetadata(3, "G/L account") } });
            if (columns.Contains("Ledger Entry No_"))
                fields.Add(new FieldMetadata("Ledger", "Ledger Entry No_", "Ledger entry number", FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            if (columns.Contains("Serial No_"))
                fields.Add(new FieldMetadata("Ledger", "Serial No_", "Serial number", FieldType.CodeID, false));
            if (columns.Contains("Lot No_"))
                fields.Add(new FieldMetadata("Ledger", "Lot No_", "Lot number", FieldType.CodeID, false));
            if (columns.Contains("Line Discount _"))
                fields.Add(new FieldMetadata("Ledger", "Line Discount _", "Line discount %", FieldType.Percent, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            // Values 1, 2 and 3 stand for budget, billable, and both; there is no item for 0,
            // unlike Type and Entry Type.
            if (columns.Contains("Line Type"))
                fields.Add(new FieldMetadata("Ledger", "Line Type", "Line type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Budget"), new FieldListItemMetadata(2, "Billable"), new FieldListItemMetadata(3, "Both budget and billable") } });
            if (columns.Contains("Original Unit Cost (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Original Unit Cost (LCY)", "Original unit cost (local currency)", FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            if (columns.Contains("Original Total Cost (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Original Total Cost (LCY)", "Original total cost (total currency)", FieldType.Currency, false));
            if (columns.Contains("Original Unit Cost"))
                fields.Add(new FieldMetadata("Ledger", "Original Unit Cost", "Original unit cost", FieldType.Currency, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
            if (columns.Contains("Original Total Cost"))
                fields.Add(new FieldMetadata("Ledger", "Original Total Cost", "Original total cost", FieldType.Currency, false));
            if (columns.Contains("Original Total Cost (ACY)"))
                fields.Add(new FieldMetadata("Ledger", "Original Total Cost (ACY)", "Original total cost (additional currency)", FieldType.Currency, false));
            if (columns.Contains("Adjusted"))
                fields.Add(new FieldMetadata("Ledger", "Adjusted", "Adjusted", FieldType.Boolean, false));
            if (columns.Contains("DateTime Adjusted"))
                fields.Add(new FieldMetadata("Ledger", "DateTime Adjusted", "Date/time adjusted", FieldType.CodeID, false));
            if (columns.Contains("Quantity (Base)"))
                fields.Add(new FieldMetadata("Ledger", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false));
            if (columns.Contains("Posted Service Shipment No_"))
                fields.Add(new FieldMetadata("Ledger", "Posted Service Shipment No_", "Posted service shipment number", FieldType.CodeID, false));
            if (columns.Contains("Direct Unit Cost (LCY)"))
                fields.Add(new FieldMetadata("Ledger", "Direct Unit Cost (LCY)", "Direct unit cost", FieldType.Currency, false));
            if (columns.Contains("Country_Region Code"))
                fields.Add(new FieldMetadata("Ledger", "Country_Region Code", "Country/regionm", FieldType.CodeID, false));
            // Added before the dimension fields, so it appears ahead of them in the returned list.
            if (columns.Contains("Dimension Set ID"))
                fields.Add(new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Number, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });

            // Runs after every optional field, so dimension fields come last. It receives the same
            // column set, so no second lookup is made here.
            AddDimensionFields(fields, company, service, credentials, columns);
            // Nothing here is awaited, so the finished list is wrapped in a completed task.
            return Task.FromResult(fields);
        }
    }
}
