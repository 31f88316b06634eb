/*
 * Describes the service contract header to the query layer. GetTables names the header table under
 * the alias "Contracts" and adds one left-joined table for each entry returned by GetDimensions.
 * GetFields lists the header columns under that alias, then adds a Code field and a Name field for
 * each of the same entries. Both methods call GetDimensions with the same company, service and
 * credentials. Each dictionary key is used as a table reference and each value as a display label,
 * so the dimension fields line up with the joined tables only when both calls return the same
 * keys.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Service Header Entity.
    /// </summary>
    public class ServiceContract : BaseEntity
    {
        /// <summary>
        /// Get table dependencies.
        /// </summary>
        /// <param name="company">NAV company name.</param>
        /// <returns></returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The base table name keeps the literal "{Company}" token instead of the company
            // argument, which is only passed on to GetDimensions.
            List<TableMetadata> res = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Service Contract Header")
                {
                    // Every dimension join below and every header field in GetFields refers back
                    // to this alias, so renaming it means changing all of them.
                    Alias = "Contracts"
                }
            };

            // GetFields calls GetDimensions again on its own rather than sharing this result, so
            // the tables and fields agree only if both calls return the same entries for the same
            // arguments.
            Dictionary<string, string> Dimensions = ServiceContract.GetDimensions(company, service, credentials);
            // With an empty dictionary the result holds only the header table.
            if (Dimensions.Count > 0)
            {
                // Dimension tables are added in dictionary enumeration order, after the header.
                foreach (KeyValuePair<string, string> dimension in Dimensions)
                {
                    // Each dimension is a left join onto "Contracts", so a contract with no
                    // matching dimension row is still kept. The column array is read in pairs,
                    // here "Dimension Set ID" on both sides. The dimension key is passed along,
                    // and GetFields uses the same key as the table reference of that dimension's
                    // fields.
                    res.Add(new TableMetadata($"{ServiceContract.GetDimensionSql(dimension.Key)}", dimension.Key, "Contracts", JoinMethod.Left, new string[] { "Dimension Set ID", "Dimension Set ID" }));
                }
            }

            // The header table always comes first, followed by one entry per dimension; two
            // dimensions give three tables.
            return res;
        }

        /// <summary>
        /// Get field metadata.
        /// </summary>
        /// <returns></returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry gives a table alias, a column name, a caption, a FieldType, and a flag
            // that is false for every field in this list. The percentage, duration and dimension
            // set ID fields also set SummaryMethod to the enum member's name as a string,
            // "Average", rather than to the enum value itself.
            List<FieldMetadata> res = new List<FieldMetadata>
            {
                new FieldMetadata("Contracts", "Contract Type", "Contract type", FieldType.ListItem, false)
                {
                    // ListItems maps the integer stored in the column to the label shown. For
                    // example, a stored Contract Type of 1 appears as "Contract". The other list
                    // fields below follow the same scheme, each with its own values.
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote"),
                        new FieldListItemMetadata(1, "Contract"),
                        new FieldListItemMetadata(2, "Template")
                    }
                },
                new FieldMetadata("Contracts", "Contract No_", "Contract number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Description", "Description", FieldType.Text, false),
                new FieldMetadata("Contracts", "Description 2", "Description 2", FieldType.Text, false),
                new FieldMetadata("Contracts", "Status", "Status", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Signed"),
                        new FieldListItemMetadata(2, "Canceled")
                    }
                },
                new FieldMetadata("Contracts", "Change Status", "Change status", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Open"),
                        new FieldListItemMetadata(1, "Locked")
                    }
                },
                new FieldMetadata("Contracts", "Customer No_", "Customer number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Contact Name", "Contact name", FieldType.Text, false),
                new FieldMetadata("Contracts", "Your Reference", "Your reference", FieldType.Text, false),
                new FieldMetadata("Contracts", "Salesperson Code", "Salesperson code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Ship-to Code", "Ship to code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Serv_ Contract Acc_ Gr_ Code", "", FieldType.Text, false),
                new FieldMetadata("Contracts", "Invoice Period", "Invoice period", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Month"),
                        new FieldListItemMetadata(1, "Two Months"),
                        new FieldListItemMetadata(2, "Quarter"),
                        new FieldListItemMetadata(3, "Half Year"),
                        new FieldListItemMetadata(4, "Year"),
                        new FieldListItemMetadata(5, "None")
                    }
                },
                new FieldMetadata("Contracts", "Last Invoice Date", "Last invoice date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Next Invoice Date", "Next invoice date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Starting Date", "Starting date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Expiration Date", "Expiration date", FieldType.Date, false),
                new FieldMetadata("Contracts", "First Service Date", "First service date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Max_ Labor Unit Price", "Maximum labor unit price", FieldType.Decimal, false),
                new FieldMetadata("Contracts", "Annual Amount", "Annual amount", FieldType.Decimal, false),
                new FieldMetadata("Contracts", "Amount per Period", "Amount per period", FieldType.Decimal, false),
                new FieldMetadata("Contracts", "Combine Invoices", "Combine invoices", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Prepaid", "Prepaid", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Next Invoice Period", "Next invoice period", FieldType.Text, false),
                new FieldMetadata("Contracts", "Service Zone Code", "Service zone code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Language Code", "Language code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Cancel Reason Code", "Cancel reason code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Last Price Update Date", "Last price update date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Next Price Update Date", "Next price update date", FieldType.Date, false),
                new FieldMetadata("Contracts", "Last Price Update _", "Last price update percentage", FieldType.Percentage, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Contracts", "Response Time (Hours)", "Response time (hours)", FieldType.Duration, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Contracts", "Contract Lines on Invoice", "Contract lines on invoice", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Service Period", "Service period", FieldType.Text, false),
                new FieldMetadata("Contracts", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Invoice after Service", "Invoice after service", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Quote Type", "Quote type", FieldType.ListItem, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Quote 1"),
                        new FieldListItemMetadata(1, "Quote 2"),
                        new FieldListItemMetadata(2, "Quote 3"),
                        new FieldListItemMetadata(3, "Quote 4"),
                        new FieldListItemMetadata(4, "Quote 5"),
                        new FieldListItemMetadata(5, "Quote 6"),
                        new FieldListItemMetadata(6, "Quote 7"),
                        new FieldListItemMetadata(7, "Quote 8")
                    }
                },
                new FieldMetadata("Contracts", "Allow Unbalanced Amounts", "Allow unbalanced amounts", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Contract Group Code", "Contract group code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Service Order Type", "Service order type", FieldType.Text, false),
                new FieldMetadata("Contracts", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
                new FieldMetadata("Contracts", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
                new FieldMetadata("Contracts", "Accept Before", "Accept before", FieldType.Date, false),
                new FieldMetadata("Contracts", "Automatic Credit Memos", "Automatic credit memos", FieldType.Boolean, false),
                new FieldMetadata("Contracts", "Template No_", "Template number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Price Update Period", "Price update period", FieldType.Text, false),
                new FieldMetadata("Contracts", "Price Inv_ Increase Code", "Price increase code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Print Increase Text", "Price increase text", FieldType.Text, false),
                new FieldMetadata("Contracts", "Currency Code", "Currency code", FieldType.Text, false),
                new FieldMetadata("Contracts", "Probability", "Probability", FieldType.Percentage, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Contracts", "Responsibility Center", "Responsibility center", FieldType.Text, false),
                new FieldMetadata("Contracts", "Phone No_", "Phone number", FieldType.Phone, false),
                new FieldMetadata("Contracts", "Fax No_", "Fax number", FieldType.Text, false),
                new FieldMetadata("Contracts", "E-Mail", "Email", FieldType.Email, false),
                new FieldMetadata("Contracts", "Next Invoice Period Start", "Next invoice period start", FieldType.Date, false),
                new FieldMetadata("Contracts", "Next Invoice Period End", "Next invoice period end", FieldType.Date, false),
                new FieldMetadata("Contracts", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false)
                {
                    SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("Contracts", "Contact No_", "Contact number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, false),
                new FieldMetadata("Contracts", "Bill-to Contact", "Bill to contact", FieldType.Text, false),
                new FieldMetadata("Contracts", "Last Invoice Period End", "Last invoice period end", FieldType.Date, false)
            };

            // Each key must match the one GetTables passed for that dimension's joined table, or
            // these fields name a table that GetTables did not add.
            Dictionary<string, string> Dimensions = ServiceContract.GetDimensions(company, service, credentials);
            // There is no Count guard here; an empty dictionary simply adds no fields.
            foreach (KeyValuePair<string, string> dimension in Dimensions)
            {
                // For a key "Dim1" with value "Department", this adds Code captioned "Department
                // code", read from the table referred to as "Dim1".
                res.Add(new FieldMetadata(dimension.Key, "Code", $"{dimension.Value} code", FieldType.Text, false));
                // The Name field of the same dimension follows directly, so each dimension's pair
                // stays together in the list.
                res.Add(new FieldMetadata(dimension.Key, "Name", $"{dimension.Value} name", FieldType.Text, false));
            }

            // The header fields come first, followed by two fields per dimension, so three
            // dimensions add six entries to the end.
            return res;
        }
    }
}
