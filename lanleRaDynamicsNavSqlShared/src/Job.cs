/*
 * Describes the job entity: its name and label, the tables to join and the columns to expose,
 * shaped by which optional columns the Job table actually has. GetTables and GetFields each ask
 * GetColumnSet for the Job table's column names and test the same names. A lookup join is
 * therefore added under exactly the conditions that add the fields reading from its alias. Core
 * columns and the customer and resource joins are always included; everything else is appended
 * only when its column is found. As a result, the set and order of fields can differ from one
 * database to another.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity: Jobs.
    /// Maps to <c>{Company}$Job</c> with customer, contact, currency and person-responsible lookups.
    /// Optional columns are included only when present via <see cref="BaseEntity.GetColumnSet"/>.
    /// </summary>
    [Entity("job", false)]
    public class Job : BaseEntity
    {
        /// <summary>
        /// Returns a constant description without reading the request or touching the database.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("job", "Jobs", true, false));
        }

        /// <summary>
        /// Jobs is the root table, and each lookup table is joined to it by a pair of names. As the
        /// pairs show, the joined table's key comes first and the Jobs column second, as in
        /// Customer's No_ matched to Bill-to Customer No_.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            // The Job table's column set decides which optional joins are added below. The table
            // name is passed without the {Company} token, with the company given separately.
            HashSet<string> columns = GetColumnSet(company, "Job", service, credentials);

            // The root and the bill-to customer join are unconditional. GetFields always reads
            // BillToCustomer E-Mail, so this join cannot be made optional on its own.
            List<TableMetadata> tables = new()
            {
                new TableMetadata("{Company}$Job") { Alias = "Jobs" },
                new TableMetadata("{Company}$Customer", "Jobs", JoinMethod.Left,
                    new[] { "No_", "Bill-to Customer No_" })
                {
                    Alias = "BillToCustomer"
                }
            };

            // Joined only when the Job table has a bill-to contact number column. GetFields adds
            // the BillToContact phone and email fields under the same test, so those fields never
            // name an alias that was not joined.
            if (columns.Contains("Bill-to Contact No_"))
            {
                tables.Add(new TableMetadata("{Company}$Contact", "Jobs", JoinMethod.Left,
                    new[] { "No_", "Bill-to Contact No_" })
                {
                    Alias = "BillToContact"
                });
            }

            // Always added, but after the optional contact join, so its position varies: third in
            // the list without the contact column, fourth with it.
            tables.Add(new TableMetadata("{Company}$Resource", "Jobs", JoinMethod.Left,
                new[] { "No_", "Person Responsible" })
            {
                Alias = "PersonResponsible"
            });

            // Currency is joined twice, under the aliases Currency and InvoiceCurrency, because
            // the same table serves two different Jobs columns; each join depends only on its own
            // column. Example: a Job table with Currency Code but with neither Bill-to Contact No_
            // nor Invoice Currency Code yields four tables: Jobs, BillToCustomer,
            // PersonResponsible and Currency.
            if (columns.Contains("Currency Code"))
            {
                tables.Add(new TableMetadata("{Company}$Currency", "Jobs", JoinMethod.Left,
                    new[] { "Code", "Currency Code" })
                {
                    Alias = "Currency"
                });
            }

            if (columns.Contains("Invoice Currency Code"))
            {
                tables.Add(new TableMetadata("{Company}$Currency", "Jobs", JoinMethod.Left,
                    new[] { "Code", "Invoice Currency Code" })
                {
                    Alias = "InvoiceCurrency"
                });
            }

            return tables;
        }

        /// <summary>
        /// Builds the list in two stages: a fixed core of sixteen fields, then optional fields
        /// appended one test at a time in a fixed order. A field's position therefore depends on
        /// which earlier optional columns exist.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Takes company, service and credentials from the request, so the column lookup below
            // can use the same inputs that GetTables takes as parameters.
            string company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // Repeats the lookup made in GetTables. The two results must agree for the alias-based
            // fields below to line up with the joins.
            HashSet<string> columns = GetColumnSet(company, "Job", service, credentials);

            // Status and Blocked are dropdowns whose stored integers map to labels; for example, a
            // Status of 2 shows as Open. A Blocked value of 0 is labelled with a single space
            // rather than with empty text. The aliases used in this core list, Jobs,
            // BillToCustomer and PersonResponsible, are all joined unconditionally.
            List<FieldMetadata> fields = new()
            {
                new FieldMetadata("Jobs", "No_", "Job number", FieldType.Text, true),
                new FieldMetadata("Jobs", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("Jobs", "Description 2", "Description 2"),
                new FieldMetadata("Jobs", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, true),
                new FieldMetadata("Jobs", "Creation Date", "Creation date", FieldType.Date),
                new FieldMetadata("Jobs", "Starting Date", "Starting date", FieldType.Date, true),
                new FieldMetadata("Jobs", "Ending Date", "Ending date", FieldType.Date, true),
                new FieldMetadata("Jobs", "Status", "Status", FieldType.Dropdown, true)
                {
                    ListItems =
                    [
                        new FieldListItemMetadata(Value: 0, Text: "Planning"),
                        new FieldListItemMetadata(Value: 1, Text: "Quote"),
                        new FieldListItemMetadata(Value: 2, Text: "Open"),
                        new FieldListItemMetadata(Value: 3, Text: "Completed")
                    ]
                },
                new FieldMetadata("Jobs", "Person Responsible", "Person responsible"),
                new FieldMetadata("Jobs", "Global Dimension 1 Code", "Global dimension code 1"),
                new FieldMetadata("Jobs", "Global Dimension 2 Code", "Global dimension code 2"),
                new FieldMetadata("Jobs", "Job Posting Group", "Job posting group"),
                new FieldMetadata("Jobs", "Blocked", "Blocked", FieldType.Dropdown)
                {
                    ListItems =
                    [
                        new FieldListItemMetadata(Value: 0, Text: " "),
                        new FieldListItemMetadata(Value: 1, Text: "Posting"),
                        new FieldListItemMetadata(Value: 2, Text: "All")
                    ]
                },
                new FieldMetadata("Jobs", "Last Date Modified", "Last modified date", FieldType.Date),

                new FieldMetadata("BillToCustomer", "E-Mail", "Bill to customer email", FieldType.Email),

                new FieldMetadata("PersonResponsible", "Name", "Person responsible name")
            };

            // Bill-to Contact No_ controls both this number field and the contact lookup fields
            // further down. Bill-to Contact, by contrast, is a plain text column that is tested
            // separately and needs no join.
            if (columns.Contains("Bill-to Contact No_"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Contact No_", "Bill to contact number"));
            }

            if (columns.Contains("Bill-to Contact"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Contact", "Bill to contact", FieldType.Text));
            }

            // These codes are exposed from the Jobs row itself. Their descriptions are added later
            // from the Currency and InvoiceCurrency aliases, under the same tests.
            if (columns.Contains("Currency Code"))
            {
                fields.Add(new FieldMetadata("Jobs", "Currency Code", "Currency code", FieldType.Text));
            }

            if (columns.Contains("Invoice Currency Code"))
            {
                fields.Add(new FieldMetadata("Jobs", "Invoice Currency Code", "Invoice currency code", FieldType.Text));
            }

            if (columns.Contains("Customer Disc_ Group"))
            {
                fields.Add(new FieldMetadata("Jobs", "Customer Disc_ Group", "Customer discount group"));
            }

            if (columns.Contains("Customer Price Group"))
            {
                fields.Add(new FieldMetadata("Jobs", "Customer Price Group", "Customer price group"));
            }

            if (columns.Contains("Language Code"))
            {
                fields.Add(new FieldMetadata("Jobs", "Language Code", "Language code"));
            }

            // The bill-to name and address columns are tested one by one, so a table that has only
            // some of them still exposes those it has.
            if (columns.Contains("Bill-to Name"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Name", "Bill to name", FieldType.Text, true));
            }

            if (columns.Contains("Bill-to Address"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Address", "Bill to address line 1", FieldType.Text));
            }

            if (columns.Contains("Bill-to Address 2"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Address 2", "Bill to address line 2"));
            }

            if (columns.Contains("Bill-to City"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to City", "Bill to city"));
            }

            if (columns.Contains("Bill-to County"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to County", "Bill to state"));
            }

            if (columns.Contains("Bill-to Post Code"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Post Code", "Bill to postal code", FieldType.Text));
            }

            if (columns.Contains("Bill-to Country_Region Code"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Country_Region Code", "Bill to country/region code"));
            }

            if (columns.Contains("Bill-to Name 2"))
            {
                fields.Add(new FieldMetadata("Jobs", "Bill-to Name 2", "Bill to name 2"));
            }

            // Reserve, like WIP Posting Method below, is a dropdown whose integer values map to
            // labels; for example, a Reserve of 1 shows as Optional.
            if (columns.Contains("Reserve"))
            {
                fields.Add(new FieldMetadata("Jobs", "Reserve", "Reserve", FieldType.Dropdown)
                {
                    ListItems =
                    [
                        new FieldListItemMetadata(Value: 0, Text: "Never"),
                        new FieldListItemMetadata(Value: 1, Text: "Optional"),
                        new FieldListItemMetadata(Value: 2, Text: "Always")
                    ]
                });
            }

            if (columns.Contains("WIP Method"))
            {
                fields.Add(new FieldMetadata("Jobs", "WIP Method", "WIP method"));
            }

            if (columns.Contains("WIP Posting Date"))
            {
                fields.Add(new FieldMetadata("Jobs", "WIP Posting Date", "WIP posting date", FieldType.Date));
            }

            if (columns.Contains("Exch_ Calculation (Cost)"))
            {
                fields.Add(new FieldMetadata("Jobs", "Exch_ Calculation (Cost)", "Exchange calculation (cost)"));
            }

            if (columns.Contains("Exch_ Calculation (Price)"))
            {
                fields.Add(new FieldMetadata("Jobs", "Exch_ Calculation (Price)", "Exchange calculation (price)"));
            }

            if (columns.Contains("Allow Schedule_Contract Lines"))
            {
                fields.Add(new FieldMetadata("Jobs", "Allow Schedule_Contract Lines", "Allow schedule/contract lines"));
            }

            if (columns.Contains("Complete"))
            {
                fields.Add(new FieldMetadata("Jobs", "Complete", "Complete", FieldType.Boolean));
            }

            if (columns.Contains("Apply Usage Link"))
            {
                fields.Add(new FieldMetadata("Jobs", "Apply Usage Link", "Apply usage link"));
            }

            if (columns.Contains("WIP Posting Method"))
            {
                fields.Add(new FieldMetadata("Jobs", "WIP Posting Method", "WIP posting method", FieldType.Dropdown)
                {
                    ListItems =
                    [
                        new FieldListItemMetadata(Value: 0, Text: "Per job"),
                        new FieldListItemMetadata(Value: 1, Text: "Per job ledger entry")
                    ]
                });
            }

            // Uses the same test as the BillToContact join in GetTables. If the two tests
            // diverged, these fields would name an alias that is not in the query.
            if (columns.Contains("Bill-to Contact No_"))
            {
                fields.Add(new FieldMetadata("BillToContact", "Phone No_", "Bill to contact phone", FieldType.Phone));
                fields.Add(new FieldMetadata("BillToContact", "E-Mail", "Bill to contact email", FieldType.Email));
            }

            if (columns.Contains("Currency Code"))
            {
                fields.Add(new FieldMetadata("Currency", "Description", "Currency description"));
            }

            // Reads from the second Currency join. It appears only when Invoice Currency Code
            // exists, regardless of the Currency Code test above.
            if (columns.Contains("Invoice Currency Code"))
            {
                fields.Add(new FieldMetadata("InvoiceCurrency", "Description", "Invoice currency description"));
            }

            // Over Budget and Project Manager need no join and are simply appended last when
            // present.
            if (columns.Contains("Over Budget"))
            {
                fields.Add(new FieldMetadata("Jobs", "Over Budget", "Over budget", FieldType.Boolean));
            }

            if (columns.Contains("Project Manager"))
            {
                fields.Add(new FieldMetadata("Jobs", "Project Manager", "Project manager"));
            }

            // Wraps the synchronously built list. The sixteen core fields are always present,
            // whatever else was added.
            return Task.FromResult(fields);
        }
    }
}
