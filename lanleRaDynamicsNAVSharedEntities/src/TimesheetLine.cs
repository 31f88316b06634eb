/*
 * Describes time sheet lines. GetTables makes the line table the root under Lines, left-joins work
 * types by code, and left-joins a grouped SQL query over time sheet details under the alias
 * Details. GetFields lists the readable columns of all three aliases. GetDetailScript supplies
 * that query, and its output names TimeSheetNumber, TimeSheetLineNumber, Quantity and
 * PostedQuantity are what both the join keys and the Details fields rely on. The alias strings are
 * the only link between the two public methods, and the company, service and credentials arguments
 * go unread.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Holds no fields; every call to either override builds its lists from scratch, so a caller
    /// may change a returned list without affecting later calls.
    /// </summary>
    public class TimesheetLine : BaseEntity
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
            // The third entry is built from a script rather than a table name, with Details passed
            // as its alias and Lines as its parent. Its key array holds two pairs, TimeSheetNumber
            // with Time Sheet No_ and TimeSheetLineNumber with Line No_, so a detail total
            // attaches only to the line matching both the sheet and the line number.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Time Sheet Line")
                {
                    Alias = "Lines"
                },
                new TableMetadata("{Company}$Work Type", "Lines", JoinMethod.Left, new string[] { "Code", "Work Type Code" })
                {
                    // The work type's Code is matched to the line's Work Type Code; lines without
                    // a work type keep their row and get an empty WorkType Description.
                    Alias = "WorkType"
                },
                new TableMetadata(GetDetailScript(), "Details", "Lines", JoinMethod.Left, new string[] { "TimeSheetNumber", "Time Sheet No_", "TimeSheetLineNumber", "Line No_" })
            };

            return tables;
        }

        /// <summary>
        /// Returns the SQL script used in detail table
        /// </summary>
        /// <returns>SQL script for detail table</returns>
        private static string GetDetailScript()
        {
            return @"select [Time Sheet No_] as TimeSheetNumber, [Time Sheet Line No_] as TimeSheetLineNumber, sum([Quantity]) as Quantity, sum([Posted Quantity]) as PostedQuantity from [{Company}$Time Sheet Detail] group by [Time Sheet No_], [Time Sheet Line No_]";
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
            // Quantity and PostedQuantity under Details are the summed columns named by the
            // script, not the detail table's own Quantity and Posted Quantity columns, so renaming
            // a column in the script means renaming it here and in the join keys.
            return new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Time Sheet No_", "Timesheet number", FieldType.Text),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Code),
                new FieldMetadata("Lines", "Time Sheet Starting Date", "Starting date", FieldType.Date),
                new FieldMetadata("Lines", "Type", "Type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Resource"),
                        new FieldListItemMetadata(2, "Job"),
                        new FieldListItemMetadata(3, "Service"),
                        new FieldListItemMetadata(4, "Absence"),
                        new FieldListItemMetadata(5, "Assembly order")
                    }
                },
                new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text),
                new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text),
                new FieldMetadata("Lines", "Cause of Absence Code", "Cause of absence code", FieldType.Text),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text),
                new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text),
                new FieldMetadata("Lines", "Approver ID", "Approver ID", FieldType.Text),
                new FieldMetadata("Lines", "Service Order No_", "Service order number", FieldType.Text),
                new FieldMetadata("Lines", "Service Order Line No_", "Service order line number", FieldType.Code),
                new FieldMetadata("Lines", "Chargeable", "Chargeable", FieldType.Boolean),
                new FieldMetadata("Lines", "Assembly Order No_", "Assembly order number", FieldType.Text),
                new FieldMetadata("Lines", "Assembly Order Line No_", "Assembly order line number", FieldType.Code),
                new FieldMetadata("Lines", "Status", "Status", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Open"),
                        new FieldListItemMetadata(1, "Submitted"),
                        new FieldListItemMetadata(2, "Rejected"),
                        new FieldListItemMetadata(3, "Approved")
                    }
                },
                new FieldMetadata("Lines", "Approved By", "Approved by", FieldType.Text),
                new FieldMetadata("Lines", "Approval Date", "Approval date", FieldType.Date),
                new FieldMetadata("Lines", "Posted", "Posted", FieldType.Boolean),
                new FieldMetadata("WorkType","Description", "Work type description", FieldType.Text),
                new FieldMetadata("Details", "Quantity", "Total quantity", FieldType.Decimal),
                new FieldMetadata("Details", "PostedQuantity", "Total posted quantity", FieldType.Decimal)
            };
        }
    }
}
