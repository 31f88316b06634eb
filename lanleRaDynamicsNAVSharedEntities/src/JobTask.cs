/*
 * Describes the job task data source as metadata: the job task table under the alias "Tasks", the
 * job table left-joined to it as "Jobs", and a fixed list of fields drawn from both. Unlike the
 * ledger entity, no dimensions are fetched. The company, service and credentials arguments go
 * unused, so both methods return the same content on every call.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities {
    /// <summary>
    /// Each field's first argument must match one of the two aliases that GetTables sets, Tasks or
    /// Jobs. A field naming any other alias has no table to come from.
    /// </summary>
    public class JobTask : BaseEntity {

        /// <summary>
        /// Get all tables based on service
        /// </summary>
        /// <param name="service">object containing name of service</param>
        /// <returns>List of all tables related to the given service</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string,string> credentials) {
            // Default tables present in the Service
            var tableList = new List<TableMetadata>() {
                new("{Company}$Job Task") { Alias = "Tasks" },
                new("{Company}$Job", "Tasks", JoinMethod.Left, new []{ "No_", "Job No_"}) { Alias = "Jobs" }
            };
            // The job table joins to Tasks with JoinMethod.Left, where the ledger entity uses
            // Right, matched on the same No_ and Job No_ column pair. This join is what makes the
            // Jobs fields in GetFields available.
            return tableList;
        }

        /// <summary>
        /// Get all fields of the given service
        /// </summary>
        /// <param name="service">object containing name of service</param>
        /// <returns>List of all fields related to the given service</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string,string> credentials) {
            // A new list is built on each call, so a caller can change the result without
            // affecting later calls. Task columns come first, then job columns whose labels carry
            // a Job prefix; for example, Jobs.Description shows as "Job description" while
            // Tasks.Description shows as "Description". Coded columns carry code-to-label lists:
            // Job Task Type runs from 0 (Posting) to 4 (End-Total), and Job Status from 0
            // (Planning) to 3 (Completed). Only Indentation sets a summary method, the string name
            // of SummaryMethod.Count.
            return new() {
                new("Tasks", "Job No_", "Job number", Enums.FieldType.String),
                new("Tasks", "Job Task No_", "Task number", Enums.FieldType.String),
                new("Tasks", "Description", "Description", Enums.FieldType.String),
                new("Tasks", "Job Task Type", "Task type", Enums.FieldType.ListOfItems) { ListItems = new List<FieldListItemMetadata>() {
                    new (0, "Posting"),
                    new (1, "Heading"),
                    new (2, "Total"),
                    new (3, "Begin-Total"),
                    new (4, "End-Total")
                } },
                new("Tasks", "WIP-Total", "WIP total", Enums.FieldType.String),
                new("Tasks", "Job Posting Group", "Job posting group", Enums.FieldType.String),
                new("Tasks", "WIP Method", "WIP method", Enums.FieldType.String),
                new("Tasks", "Totaling", "Totaling", Enums.FieldType.Boolean),
                new("Tasks", "Indentation", "Indentation", Enums.FieldType.Int) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), Enums.SummaryMethod.Count) },
                new("Tasks", "Recognized Sales Amount", "Recognized sales amount",Enums.FieldType.Currency),
                new("Tasks", "Recognized Costs Amount", "Recognized costs amount", Enums.FieldType.Currency),
                new("Tasks", "Recognized Sales G_L Amount", "Recognized sales GL amount", Enums.FieldType.Currency),
                new("Tasks", "Recognized Costs G_L Amount", "Recognized costs GL amount",Enums.FieldType.Currency),
                new("Tasks", "Global Dimension 1 Code", "Global dimension code 1", Enums.FieldType.String),
                new("Tasks", "Global Dimension 2 Code", "Global dimension code 2", Enums.FieldType.String),
                new("Jobs", "Description", "Job description", Enums.FieldType.String),
                new("Jobs", "Description 2", "Job description 2", Enums.FieldType.String),
                new("Jobs", "Bill-to Customer No_", "Bill to customer number", Enums.FieldType.String),
                new("Jobs", "Starting Date", "Job starting date", Enums.FieldType.Date),
                new("Jobs", "Ending Date", "Job ending date", Enums.FieldType.Date),
                new("Jobs", "Status", "Job status", Enums.FieldType.ListOfItems) { ListItems = new List<FieldListItemMetadata>() {
                    new (0, "Planning"),
                    new (1, "Quote"),
                    new (2, "Open"),
                    new (3, "Completed")
                } },
                new("Jobs", "Blocked", "Job blocked", Enums.FieldType.Boolean)
            };
        }

    }
}
