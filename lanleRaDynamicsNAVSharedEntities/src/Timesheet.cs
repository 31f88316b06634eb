using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Describes a timesheet header, its resource and the per-sheet detail totals, so one row is
    /// returned per time sheet.
    /// </summary>
    public class Timesheet : BaseEntity
    {
        /// <summary>
        /// Returns the table associations
        /// based on specific implementation
        /// </summary>
        /// <param name="company">Company object containing company name</param>
        /// <param name="service">Dictionary containing service information</param>
        /// <returns>A collection of TableMetadata</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The first table has no join and acts as the root; the later entries name
            // "Timesheets" as the table they join to, so the alias set on it must stay in step
            // with those entries.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Time Sheet Header")
                {
                    // Every field below that names "Timesheets" resolves through this alias, so
                    // renaming it means updating each of those fields as well.
                    Alias = "Timesheets"
                },
                new TableMetadata("{Company}$Resource", "Timesheets", JoinMethod.Left, new string[] { "No_", "Resource No_" })
                {
                    // The key pair pairs this table's "No_" with the header's "Resource No_". A
                    // left join keeps headers whose resource is blank or has no matching row, and
                    // then their resource name and type come back empty.
                    Alias = "Resources"
                },
                new TableMetadata(GetDetailScript(), "Details", "Timesheets", JoinMethod.Left, new string[] { "TimeSheetNumber", "No_" })
            };

            // Order matters: the root table comes first, so each joined table can refer to an
            // alias declared before it.
            return tables;
        }

        /// <summary>
        /// Returns the SQL script used in detail table
        /// </summary>
        /// <returns>SQL script for detail table</returns>
        private static string GetDetailScript()
        {
            // Detail rows are grouped by sheet before the join, so each header meets at most one
            // detail row. Joining the raw detail table would repeat the header once per detail.
            // For example, two details of 3 and 5 hours would give two rows in place of one row
            // with Quantity 8. A sheet with no details gets null totals through the left join, not
            // zero. The {Company} token is left in the text to be filled in later, as in the table
            // names.
            return @"select [Time Sheet No_] as TimeSheetNumber, sum([Quantity]) as Quantity, sum([Posted Quantity]) as PostedQuantity from [{Company}$Time Sheet Detail] group by [Time Sheet No_]";
        }

        /// <summary>
        /// Returns the field associations
        /// based on specific implementation
        /// </summary>
        /// <param name="company">Company object containing company name</param>
        /// <param name="service">Dictionary containing service information</param>
        /// <returns>A collection of FieldMetadata</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The first argument of each field is a table alias from GetTables. Quantity and
            // PostedQuantity are the column aliases from the detail script, not raw column names.
            return new List<FieldMetadata>
            {
                new FieldMetadata("Timesheets", "No_", "Timesheet number", FieldType.Text),
                new FieldMetadata("Timesheets", "Starting Date", "Starting date", FieldType.Date),
                new FieldMetadata("Timesheets", "Ending Date", "Ending date", FieldType.Date),
                new FieldMetadata("Timesheets", "Resource No_", "Resource number", FieldType.Text),
                new FieldMetadata("Timesheets", "Owner User ID", "Owner user ID", FieldType.Text),
                new FieldMetadata("Timesheets", "Approver User ID", "Approver user ID", FieldType.Text),
                new FieldMetadata("Resources", "Name", "Resource name", FieldType.Text),
                new FieldMetadata("Resources","Type", "Resource type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Person"),
                        new FieldListItemMetadata(1, "Machine")
                    }
                },
                new FieldMetadata("Details", "Quantity", "Total quantity", FieldType.Decimal),
                new FieldMetadata("Details", "PostedQuantity", "Total posted quantity", FieldType.Decimal)
            };
        }
    }
}
