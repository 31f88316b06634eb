/*
 * Describes service contract lines to the same query layer. GetTables returns the line table under
 * the alias "Lines", with the contract header inner-joined to it as "Header". GetFields lists the
 * line columns, then a handful of header columns read through that join. Unlike the header entity,
 * it adds no dimension tables, and company, service and credentials go unused in both methods.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Service Line Entity.
    /// </summary>
    public class ServiceContractLine : BaseEntity
    {
        /// <summary>
        /// Get table dependencies.
        /// </summary>
        /// <param name="company">NAV company name.</param>
        /// <returns></returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> res = new List<TableMetadata>();

            // The line table goes in first as the base, and the header second, joined back to it
            // through the "Lines" alias.
            res.Add(new TableMetadata("{Company}$Service Contract Line")
            {
                Alias = "Lines"
            });

            // The column array is read in pairs, "Contract Type" to "Contract Type" and "Contract
            // No_" to "Contract No_", so a line matches the header with both the same type and the
            // same number. Because this is an inner join, lines with no matching header are left
            // out of the result.
            res.Add(new TableMetadata("{Company}$Service Contract Header", "Lines", JoinMethod.Inner, new string[] { "Contract Type", "Contract Type", "Contract No_", "Contract No_" })
            {
                // The last six fields in GetFields use this alias, so renaming it here requires
                // changing them too.
                Alias = "Header"
            });

            // The result is always these two tables, whatever arguments are passed.
            return res;
        }

        /// <summary>
        /// Get field metadata.
        /// </summary>
        /// <returns></returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Line fields come first. The header fields after them reuse column names already on
            // the line, such as "Description" and "Customer No_", and are told apart by alias. The
            // header description carries the caption "Contract description", while both customer
            // number fields share "Customer number". Line No_ and Line Discount _ set
            // SummaryMethod to the name "Average".
            return new List<FieldMetadata>
            {
                new FieldMetadata("Lines", "Contract Type", "Contract type", FieldType.ListItem, false)
                {
                    // These use the same stored values as the header's Contract Type; for example,
                    // 2 appears as "Template". Contract Status below likewise reuses the header
                    // Status labels for 1 and 2.
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote"),
                        new FieldListItemMetadata(1, "Contract"),
                        new FieldListItemMetadata(2, "Template")
                    }
                },
                new FieldMetadata("Lines", "Contract No_", "Contract number", FieldType.Text, false),
                new FieldMetadata("Lines", "Line No_", "Line number", FieldType.Integer, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Lines", "Contract Status", "Contract status", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Signed"),
                        new FieldListItemMetadata(2, "Canceled")
                    }
                },
                new FieldMetadata("Lines", "Service Item No_", "Service item number", FieldType.Text, false),
                new FieldMetadata("Lines", "Description", "Description", FieldType.Text, false),
                new FieldMetadata("Lines", "Serial No_", "Serial number", FieldType.Text, false),
                new FieldMetadata("Lines", "Service Item Group Code", "Service item group code", FieldType.Text, false),
                new FieldMetadata("Lines", "Customer No_", "Customer number", FieldType.Text, false),
                new FieldMetadata("Lines", "Ship-to Code", "Ship to code", FieldType.Text, false),
                new FieldMetadata("Lines", "Item No_", "Item number", FieldType.Text, false),
                new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
                new FieldMetadata("Lines", "Response Time (Hours)", "Response time (hours)", FieldType.Duration, false),
                new FieldMetadata("Lines", "Last Planned Service Date", "Last planned service date", FieldType.Date, false),
                new FieldMetadata("Lines", "Next Planned Service Date", "Next planned service date", FieldType.Date, false),
                new FieldMetadata("Lines", "Last Service Date", "Last service date", FieldType.Date, false),
                new FieldMetadata("Lines", "Last Preventive Maint_ Date", "Last preventative maintenance date", FieldType.Date, false),
                new FieldMetadata("Lines", "Invoiced to Date", "Invoiced to date", FieldType.Date, false),
                new FieldMetadata("Lines", "Credit Memo Date", "Credit memo date", FieldType.Date, false),
                new FieldMetadata("Lines", "Contract Expiration Date", "Contract expiration date", FieldType.Date, false),
                new FieldMetadata("Lines", "Service Period", "Service period", FieldType.Text, false),
                new FieldMetadata("Lines", "Line Value", "Line value", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percentage, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
                new FieldMetadata("Lines", "Starting Date", "Starting date", FieldType.Date, false),
                new FieldMetadata("Lines", "New Line", "New line", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Credited", "Credited", FieldType.Boolean, false),
                new FieldMetadata("Lines", "Line Cost", "Line cost", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Decimal, false),
                new FieldMetadata("Lines", "Profit", "Profit", FieldType.Decimal, false),

                new FieldMetadata("Header", "Description", "Contract description", FieldType.Text, false),
                new FieldMetadata("Header", "Customer No_", "Customer number", FieldType.Text, false),
                new FieldMetadata("Header", "Contact Name", "Contact name", FieldType.Text, false),
                new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.Text, false),
                new FieldMetadata("Header", "Salesperson Code", "Salesperson code", FieldType.Text, false),
                new FieldMetadata("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false)
            };
        }
    }
}
