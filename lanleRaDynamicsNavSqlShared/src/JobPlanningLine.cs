/*
 * Describes the job planning line entity of a Dynamics NAV SQL database for a metadata-driven
 * connector: its identity, the tables to read and the fields to expose. GetTables first checks
 * that the company's Job Planning Line table exists. It then returns that table as the base,
 * aliased Lines, with left outer joins to the job, the job task and the three tables a line's No_
 * can point to. GetFields returns field definitions keyed by those same aliases, so a renamed
 * alias must change in both methods. Columns that may be absent are added only after the live
 * column sets are probed.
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
    /// The entity id string given here is the same one GetEntityMetadata returns.
    /// </summary>
    [EntityAttribute("job-planning-line", false, false)]
    public class JobPlanningLine : BaseEntity
    {
        /// <summary>
        /// Returns constant metadata without reading the request, so no database lookup happens
        /// here.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("job-planning-line", "Job planning lines", true, false));
        }


        /// <summary>
        /// Builds the join plan for one company. The company argument is used only for the
        /// existence check, and the table names keep the {Company} token rather than the company
        /// value.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            bool exists = CompanyTableExists(company, "Job Planning Line", service, credentials);
            // When the base table is missing, the entity yields an empty table list rather than a
            // partial plan, so no join is built onto a table that is not there.
            if (!exists)
            {
                return new List<TableMetadata>();
            }

            List<TableMetadata> tables = new List<TableMetadata>();

            // The base entry has no parent or join columns, and every later entry names Lines as
            // its parent. Because each join is left outer, a line with no matching job, task or
            // target row still keeps its row.
            tables.Add(new TableMetadata("{Company}$Job Planning Line")
            {
                Alias = "Lines"
            });

            // Job header, joined by Job No_.
            tables.Add(new TableMetadata("{Company}$Job", "Lines", JoinMethod.LeftOuter, "No_", "Job No_")
            {
                Alias = "Job",
            });

            // Job task, joined by Job No_ and Job Task No_.
            tables.Add(new TableMetadata("{Company}$Job Task", "Lines", JoinMethod.LeftOuter)
            {
                Alias = "JobTask",
                JoinFields = new Dictionary<string, string>
                {
                    { "Job No_", "Job No_" },
                    { "Job Task No_", "Job Task No_" }
                }
            });

            // Item, Resource and G/L Account all join on the same line "No_" column, because that
            // number points into a different table depending on the line's Type. Each table also
            // carries the Type value it stands for as [Join Type], so with left outer joins each
            // line keeps its row and only the table its Type names supplies values; the others
            // come back null.
            tables.Add(new TableMetadata("{Company}$Item", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Item",
                Script = "select *, 1 as [Join Type] from [{Company}$Item]",
            });

            // Worked case: a line with Type 1 and No_ "1000" matches only the Item row whose [Join
            // Type] is 1. This script stamps 0, so the Resource columns stay null for that line
            // even if a resource also has No_ "1000".
            tables.Add(new TableMetadata("{Company}$Resource", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "Resource",
                Script = "select *, 0 as [Join Type] from [{Company}$Resource]",
            });

            // The constants stamped by these three scripts (0, 1, 2) must match the Type list
            // items in GetFields, or lines would join to the wrong table. Type 3 (Text) matches
            // none of them, so Item, Resource and GLAccount columns are all null for text lines.
            tables.Add(new TableMetadata("{Company}$G_L Account", "Lines", JoinMethod.LeftOuter, "No_", "No_", "Join Type", "Type")
            {
                Alias = "GLAccount",
                Script = "select *, 2 as [Join Type] from [{Company}$G_L Account]",
            });

            return tables;
        }

        /// <summary>
        /// Returns the fixed field list followed by the optional columns. Each FieldMetadata's
        /// first argument is a table alias from GetTables (Lines, Job, JobTask, Item, Resource,
        /// GLAccount), so these strings must match the aliases there exactly.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            string company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;
            // Columns are probed for the planning line and Job Task tables only, and both probes
            // run before the list is built. Their sets decide which optional fields are appended
            // below.
            HashSet<string> availableColumns = GetColumnSet(company, "Job Planning Line", service, credentials);
            HashSet<string> availableJobTaskColumns = GetColumnSet(company, "Job Task", service, credentials);

            // Fields holding identifiers, per-unit prices or percentages set SummaryMethod to the
            // string Enum.GetName returns ("None") rather than the enum value. Ledger Entry Type
            // numbers its items differently from Type (Resource is 1 there and 0 in Type), so the
            // two lists cannot be shared. Likewise, the Type values here are the ones the join
            // scripts stamp.
            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, true),
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, true),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Type", "Type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Resource"),
                        new FieldListItemMetadata(1, "Item"),
                        new FieldListItemMetadata(2, "G/L Account"),
                        new FieldListItemMetadata(3, "Text"),
                    },
                },
                new FieldMetadata("Lines", "Line Type", "Line type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Budget"),
                        new FieldListItemMetadata(1, "Billable"),
                        new FieldListItemMetadata(2, "Both Budget and Billable"),
                    },
                },
                new FieldMetadata("Lines", "No_", "Number", FieldType.Text, true),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Lines", "Planning Date", "Planning date", FieldType.DateTime, true),
                new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Remaining Qty_", "Remaining quantity", FieldType.Decimal, true),
                new FieldMetadata("Lines", "Total Cost", "Total cost", FieldType.Amount, true),
                new FieldMetadata("Lines", "Remaining Total Cost", "Remaining total cost", FieldType.Amount, true),
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Amount, true),
                new FieldMetadata("Lines", "Remaining Line Amount", "Remaining line amount", FieldType.Amount, true),
                new FieldMetadata("Lines", "Planned Delivery Date", "Planned delivery date", FieldType.DateTime, false),
                new FieldMetadata("Lines", "Currency Date", "Currency date", FieldType.DateTime, false),
                new FieldMetadata("Lines", "Document No_", "Document number", FieldType.Text, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
                new FieldMetadata("Lines", "Reserve", "Reserve", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Never"),
                        new FieldListItemMetadata(1, "Optional"),
                        new FieldListItemMetadata(2, "Always"),
                    },
                },
                new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Amount, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Amount, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "Total Price", "Total price", FieldType.Amount, false),
                new FieldMetadata("Lines", "Qty_ Posted", "Quantity posted", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Transfer to Journal", "Quantity to transfer to journal", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Posted Total Cost", "Posted total cost", FieldType.Amount, false),
                new FieldMetadata("Lines", "Posted Line Amount", "Posted line amount", FieldType.Amount, false),
                new FieldMetadata("Lines", "Qty_ to Transfer to Invoice", "Quantity to transfer to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Qty_ to Invoice", "Quantity to invoice", FieldType.Decimal, false),
                new FieldMetadata("Lines", "User ID", "User ID", FieldType.Text, false),
                new FieldMetadata("Lines", "Serial No_", "Serial number", FieldType.Text, false),
                new FieldMetadata("Lines", "Lot No_", "Lot number", FieldType.Text, false),
                new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Ledger Entry No_", "Ledger entry number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Ledger Entry Type", "Ledger entry type", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, " "),
                        new FieldListItemMetadata(1, "Resource"),
                        new FieldListItemMetadata(2, "Item"),
                        new FieldListItemMetadata(3, "G/L Account"),
                    },
                },
                new FieldMetadata("Lines", "Unit Price (LCY)", "Unit price (local currency)", FieldType.Amount, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost (local currency)", FieldType.Amount, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Total Cost (LCY)", "Total cost (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Remaining Total Cost (LCY)", "Remaining total cost (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Line Amount (LCY)", "Line amount (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Remaining Line Amount (LCY)", "Remaining line amount (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Total Price (LCY)", "Total price (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Posted Total Cost (LCY)", "Posted total cost (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Posted Line Amount (LCY)", "Posted line amount (local currency)", FieldType.Amount, false),
                new FieldMetadata("Lines", "Direct Unit Cost (LCY)", "Direct unit cost (local currency)", FieldType.Amount, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Job", "Description", "Job description", FieldType.Text, false),
                new FieldMetadata("Job", "Bill-to Name", "Job bill to name", FieldType.Text, false),
                new FieldMetadata("Job", "Bill-to Customer No_", "Job bill to customer number", FieldType.Text, false),
                new FieldMetadata("Job", "Status", "Job status", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Planning"),
                        new FieldListItemMetadata(1, "Quote"),
                        new FieldListItemMetadata(2, "Open"),
                        new FieldListItemMetadata(3, "Completed"),
                    },
                },
                new FieldMetadata("JobTask", "Description", "Job task description", FieldType.Text, false),
                new FieldMetadata("Item", "Description", "Item description", FieldType.Text, false),
                new FieldMetadata("Resource", "Name", "Resource name", FieldType.Text, false),
                new FieldMetadata("GLAccount", "Name", "G/L account name", FieldType.Text, false),
            };

            // Each optional field is added only when the probed set contains the exact SQL column
            // name, underscores and "(LCY)" included. These fields land after all the fixed
            // fields, in the order checked. If a probe returns an empty set, none of them appear.
            if (availableColumns.Contains("Reserved Quantity"))
            {
                fields.Add(new FieldMetadata("Lines", "Reserved Quantity", "Reserved quantity", FieldType.Decimal, false));
            }

            if (availableColumns.Contains("Qty_ Transferred to Invoice"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ Transferred to Invoice", "Quantity transferred to invoice", FieldType.Decimal, false));
            }

            if (availableColumns.Contains("Qty_ Invoiced"))
            {
                fields.Add(new FieldMetadata("Lines", "Qty_ Invoiced", "Quantity invoiced", FieldType.Decimal, false));
            }

            if (availableColumns.Contains("Invoiced Amount (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Invoiced Amount (LCY)", "Invoiced amount (local currency)", FieldType.Amount, false));
            }

            if (availableColumns.Contains("Invoiced Cost Amount (LCY)"))
            {
                fields.Add(new FieldMetadata("Lines", "Invoiced Cost Amount (LCY)", "Invoiced cost amount (local currency)", FieldType.Amount, false));
            }

            // These two fields depend on the Job Task probe, not the planning line one, and read
            // through the JobTask alias joined in GetTables.
            if (availableJobTaskColumns.Contains("Starting Date"))
            {
                fields.Add(new FieldMetadata("JobTask", "Starting Date", "Job task start date", FieldType.DateTime, false));
            }

            if (availableJobTaskColumns.Contains("Ending Date"))
            {
                fields.Add(new FieldMetadata("JobTask", "Ending Date", "Job task end date", FieldType.DateTime, false));
            }

            // The list is built synchronously, and Task.FromResult only wraps it to fit the
            // asynchronous override.
            return Task.FromResult(fields);
        }
    }
}
