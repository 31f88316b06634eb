/*
 * Describes time sheet detail rows for the shared entity layer. GetTables makes the detail table
 * the root under the alias Details and left-joins the resource table to it. GetFields lists the
 * columns a caller may read from either alias, each with a display label and a field type. The two
 * methods are linked only through these alias strings, so every alias used in GetFields must be
 * one set in GetTables. Neither method reads company, service or credentials, and each call builds
 * a new list.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Overrides the two metadata members of BaseEntity with fixed data and keeps no state of its
    /// own, so repeated calls return fresh, equal lists.
    /// </summary>
    public class TimesheetDetail : BaseEntity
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
            // The first entry is built from a table name alone and acts as the root; the resource
            // entry names Details as its parent alias and joins to it.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Time Sheet Detail")
                {
                    // Details is the alias that every detail field and the resource join refer to;
                    // renaming it means changing each of those strings too.
                    Alias = "Details"
                },
                new TableMetadata("{Company}$Resource", "Details", JoinMethod.Left, new string[] { "No_", "Resource No_" })
                {
                    // The key columns read as a pair, the resource table's No_ first and the
                    // detail row's Resource No_ second; as a left join, a detail line with no
                    // matching resource still appears, with empty Resources fields.
                    Alias = "Resources"
                }
            };

            return tables;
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
            // Each entry gives the alias, the column as stored, a display label and a type. The
            // List fields map stored integers to labels: Type runs from 1 Resource to 5 Assembly
            // order, and Status from 0 Open to 3 Approved. So a stored 2 reads as Job in Type but
            // as Rejected in Status.
            return new List<FieldMetadata>
            {
                new FieldMetadata("Details", "Time Sheet No_", "Time sheet number", FieldType.Text),
                new FieldMetadata("Details", "Time Sheet Line No_", "Time sheet line number", FieldType.Text),
                new FieldMetadata("Details", "Date", "Date", FieldType.Date),
                new FieldMetadata("Details", "Type", "Type", FieldType.List)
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
                new FieldMetadata("Details", "Resource No_", "Resource number", FieldType.Text),
                new FieldMetadata("Details", "Job No_", "Job number", FieldType.Text),
                new FieldMetadata("Details", "Job Task No_", "Job task number", FieldType.Code),
                new FieldMetadata("Details", "Cause of Absence Code", "Cause of absence code", FieldType.Text),
                new FieldMetadata("Details", "Service Order No_", "Service order number", FieldType.Text),
                new FieldMetadata("Details", "Service Order Line No_", "Service order line number", FieldType.Code),
                new FieldMetadata("Details", "Quantity", "Quantity", FieldType.Decimal),
                new FieldMetadata("Details", "Posted Quantity", "Posted quantity", FieldType.Decimal),
                new FieldMetadata("Details", "Assembly Order No_", "Assembly order number", FieldType.Text),
                new FieldMetadata("Details", "Assembly Order Line No_", "Assembly order line number", FieldType.Text),
                new FieldMetadata("Details", "Status", "Status", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Open"),
                        new FieldListItemMetadata(1, "Submitted"),
                        new FieldListItemMetadata(2, "Rejected"),
                        new FieldListItemMetadata(3, "Approved")
                    }
                },
                new FieldMetadata("Details", "Posted", "Posted", FieldType.Boolean),
                new FieldMetadata("Resources","Name", "Resource name", FieldType.Text),
                new FieldMetadata("Resources","Type", "Resource type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Person"),
                        new FieldListItemMetadata(1, "Machine")
                    }
                }
            };
        }
    }
}
