/*
 * Describes the job task entity for the same connector: its identity, its join plan and its
 * exposed fields. GetTables returns the Job Task table as the base, aliased Tasks, left outer
 * joined to the job header and the WIP method table, and through the job to the currency table.
 * GetFields returns a fixed list whose first arguments name those aliases, so the aliases must
 * stay in step between the two methods.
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
    /// The id string here is the same one GetEntityMetadata returns.
    /// </summary>
    [EntityAttribute("job-task", false, false)]
    public class JobTask : BaseEntity
    {
        /// <summary>
        /// Returns constant metadata, and the request is never read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("job-task", "Tasks", true, false));
        }

        /// <summary>
        /// Checks that the base table exists and then lists it followed by its joins. The company
        /// argument is used only for that check, and table names keep the {Company} token.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            bool exists = CompanyTableExists(company, "Job Task", service, credentials);
            // A missing Job Task table gives an empty list, so no join plan is produced for that
            // company.
            if (!exists)
            {
                return new List<TableMetadata>();
            }

            List<TableMetadata> tables = new List<TableMetadata>();

            // Tasks is the base alias, and the Job and WIP Method joins hang off it. The Currency
            // entry names Jobs as its parent instead of Tasks, which makes it a second-level join:
            // Currency Code is read from the joined job row. A task with no matching job therefore
            // also gets null currency columns.
            tables.Add(new TableMetadata("{Company}$Job Task")
            {
                Alias = "Tasks",
            });

            // Job header, joined by Job No_.
            tables.Add(new TableMetadata("{Company}$Job", "Tasks", JoinMethod.LeftOuter, "No_", "Job No_")
            {
                Alias = "Jobs",
            });

            // WIP Method label, joined by Job WIP Method's primary key (Code).
            tables.Add(new TableMetadata("{Company}$Job WIP Method", "Tasks", JoinMethod.LeftOuter, "Code", "WIP Method")
            {
                Alias = "WIPMethod",
            });

            // Currency, joined by Currency.Code = Job."Currency Code".
            tables.Add(new TableMetadata("{Company}$Currency", "Jobs", JoinMethod.LeftOuter, "Code", "Currency Code")
            {
                Alias = "Currency",
            });

            // The entries keep the order they were added in: base table, job, WIP method,
            // currency.
            return tables;
        }

        /// <summary>
        /// Every field here is fixed; nothing depends on which columns exist.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The request is ignored and no columns are probed, so every field below is returned
            // for any company that passes the table check. WIP-Total and Blocked list only the
            // values 1 and 2, so a stored 0 has no list item. Job Task Type lists the values 0 to
            // 4 in numeric order. Aliases Jobs, WIPMethod and Currency refer to the joined tables
            // from GetTables.
            List<FieldMetadata> fields = new List<FieldMetadata>
            {
                new FieldMetadata("Tasks", "Job No_", "Job number", FieldType.Text, true),
                new FieldMetadata("Tasks", "Job Task No_", "Task number", FieldType.Text, true),
                new FieldMetadata("Tasks", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Tasks", "Job Task Type", "Task type", FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Posting"),
                        new FieldListItemMetadata(1, "Heading"),
                        new FieldListItemMetadata(2, "Total"),
                        new FieldListItemMetadata(3, "Begin - total"),
                        new FieldListItemMetadata(4, "End - total"),
                    },
                },
                new FieldMetadata("Tasks", "WIP-Total", "WIP total", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Total"),
                        new FieldListItemMetadata(2, "Excluded"),
                    },
                },
                new FieldMetadata("Tasks", "Job Posting Group", "Job posting group", FieldType.Text, false),
                new FieldMetadata("Tasks", "WIP Method", "WIP method", FieldType.Text, false),
                new FieldMetadata("Tasks", "Totaling", "Totaling", FieldType.Boolean, false),
                new FieldMetadata("Tasks", "Indentation", "Indentation", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None) },
                new FieldMetadata("Tasks", "Recognized Sales Amount", "Recognized sales amount", FieldType.Amount, false),
                new FieldMetadata("Tasks", "Recognized Costs Amount", "Recognized costs amount", FieldType.Amount, false),
                new FieldMetadata("Tasks", "Recognized Sales G_L Amount", "Recognized sales GL amount", FieldType.Amount, false),
                new FieldMetadata("Tasks", "Recognized Costs G_L Amount", "Recognized costs GL amount", FieldType.Amount, false),
                new FieldMetadata("Tasks", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text, false),
                new FieldMetadata("Tasks", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text, false),
                new FieldMetadata("Jobs", "Description", "Job description", FieldType.Text, false),
                new FieldMetadata("Jobs", "Description 2", "Job description 2", FieldType.Text, false),
                new FieldMetadata("Jobs", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
                new FieldMetadata("Jobs", "Starting Date", "Job starting date", FieldType.DateTime, false),
                new FieldMetadata("Jobs", "Ending Date", "Job ending date", FieldType.DateTime, false),
                new FieldMetadata("Jobs", "Status", "Job status", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Planning"),
                        new FieldListItemMetadata(1, "Quote"),
                        new FieldListItemMetadata(2, "Open"),
                        new FieldListItemMetadata(3, "Completed"),
                    },
                },
                new FieldMetadata("Jobs", "Blocked", "Job blocked", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Posting"),
                        new FieldListItemMetadata(2, "All"),
                    },
                },
                new FieldMetadata("Jobs", "Complete", "Job complete", FieldType.Boolean, false),
                new FieldMetadata("Jobs", "Bill-to Name", "Job bill to name", FieldType.Text, false),
                new FieldMetadata("Jobs", "Bill-to Contact No_", "Job bill to contact number", FieldType.Text, false),
                new FieldMetadata("Jobs", "Currency Code", "Job currency code", FieldType.Text, false),
                new FieldMetadata("WIPMethod", "Description", "WIP method description", FieldType.Text, false),
                new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, false),
            };

            // The work is synchronous, and Task.FromResult only wraps the finished list for the
            // asynchronous signature.
            return Task.FromResult(fields);
        }
    }
}
