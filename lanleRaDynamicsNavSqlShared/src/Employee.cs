/*
 * Describes an employee entity over company-prefixed tables: GetEntityMetadata gives its id and
 * display name, GetTables lists the Employee table under the alias Employees plus lookup tables
 * left-joined onto it, and GetFields lists the columns offered from each alias. The two lists are
 * tied together by alias, so every alias a field uses has to be one that GetTables returns for the
 * same company and database. Part of each list depends on the live database. Cost center and cost
 * object joins and their name fields appear only when those tables exist, some columns only when
 * the Employee table has them, and a block of fields only from a minimum version onward.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The key "employee" is the same string used as the entity id in GetEntityMetadata.
    /// </summary>
    [EntityAttribute("employee")]
    public class Employee : BaseEntity
    {
        /// <summary>
        /// Needs no database access: the request is ignored and a completed task carrying the fixed
        /// id and the display name "Employees" is returned.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(
                new EntityMetadata("employee", "Employees"));
        }

        /// <summary>
        /// Builds the join list for one company. Company, service and credentials are only used to
        /// check whether the optional cost tables exist; the table names themselves keep the
        /// {Company} placeholder.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The six entries in this initializer are always present. The first is the base table
            // with no join. Each later entry names "Employees" as the table it joins to, with a
            // pair of columns where the first belongs to the joined table and the second to
            // Employees.
            var tables = new List<TableMetadata>
            {
                new TableMetadata("{Company}$Employee")
                {
                    // Every other table joins to this alias and most fields in GetFields read from
                    // it, so renaming it means changing all of those references.
                    Alias = "Employees"
                },
                new TableMetadata(
                    "{Company}$Employee",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "No_", "Manager No_" })
                {
                    // Self-join on the same Employee table: a second copy is matched where its No_
                    // equals the row's Manager No_. Because it is a left join, employees with no
                    // manager are kept. For example, an employee whose Manager No_ matches no row
                    // still appears, with the Manager fields empty.
                    Alias = "Manager"
                },
                new TableMetadata(
                    "{Company}$Employment Contract",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Emplymt_ Contract Code" })
                {
                    // Looks up the contract row whose Code equals the employee's Emplymt_ Contract
                    // Code, feeding the employment contract description field.
                    Alias = "EmploymentContract"
                },
                new TableMetadata(
                    "{Company}$Employee Statistics Group",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Statistics Group Code" })
                {
                    // Joined on Statistics Group Code; supplies the statistics group description.
                    Alias = "StatisticsGroup"
                },
                new TableMetadata(
                    "{Company}$Grounds for Termination",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Grounds for Term_ Code" })
                {
                    // Joined on Grounds for Term_ Code; the left join keeps employees that have no
                    // termination code.
                    Alias = "GroundsForTermination"
                },
                new TableMetadata(
                    "{Company}$Cause of Inactivity",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Cause of Inactivity Code" })
                {
                    // Joined on Cause of Inactivity Code; this is the last of the joins that every
                    // company gets.
                    Alias = "CauseOfInactivity"
                }
            };

            // Cost Center is joined only when the company has that table, so the join list never
            // names a table this company's database lacks. GetFields repeats the same check before
            // offering the CostCenter field.
            if (CompanyTableExists(company, "Cost Center", service, credentials))
            {
                tables.Add(new TableMetadata(
                    "{Company}$Cost Center",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Cost Center Code" })
                {
                    // Alias read by the cost center name field in GetFields.
                    Alias = "CostCenter"
                });
            }

            // Same pattern for Cost Object, checked independently, so either, both or neither of
            // the two optional joins may be present.
            if (CompanyTableExists(company, "Cost Object", service, credentials))
            {
                tables.Add(new TableMetadata(
                    "{Company}$Cost Object",
                    "Employees",
                    JoinMethod.LeftJoin,
                    new string[] { "Code", "Cost Object Code" })
                {
                    // Alias read by the cost object name field in GetFields.
                    Alias = "CostObject"
                });
            }

            // Returns six to eight tables: the fixed six, then Cost Center, then Cost Object, each
            // when present.
            return tables;
        }

        /// <summary>
        /// Builds the selectable fields in four stages: a fixed list, then columns added only if
        /// the Employee table has them, then name fields for the optional cost tables, then fields
        /// for databases at or above a version threshold. The work runs synchronously and the
        /// result is wrapped in a completed task.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Company, service and credentials are the same three values GetTables receives as
            // parameters, read here from the request so both methods check the same database.
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // Minimum value of navVersion at which the extra block of fields at the end is added;
            // the comparison is >=, so an equal value counts.
            const int NAV2017_DBNAME_VERSION = 91481;
            // Read once and used only by the final version check.
            var navVersion = DatabaseHelper.GetNavVersion(service, credentials);
            // Names of the columns the company's Employee table actually has; the single-column
            // checks below test against this set.
            var columnSet = GetColumnSet(company, "Employee", service, credentials);

            // Fields every database gets. Seven Employees columns are flagged as key fields: No_,
            // First Name, Last Name, Job Title, Phone No_, Mobile Phone No_ and E-Mail. Status is
            // a list field whose stored values 0, 1 and 2 show as Active, Inactive and Terminated.
            // Manager fields read the self-joined Employee row. Each Description field reads the
            // lookup table joined on the matching code column, so it is empty for employees whose
            // code has no match.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata(
                    alias: "Employees",
                    field: "No_",
                    caption: "Employee number",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "First Name",
                    caption: "First name",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Middle Name",
                    caption: "Middle name",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Last Name",
                    caption: "Last name",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Initials",
                    caption: "Initials",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Job Title",
                    caption: "Job title",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Address",
                    caption: "Address line 1",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Address 2",
                    caption: "Address line 2",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "City",
                    caption: "City",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Post Code",
                    caption: "Postal code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "County",
                    caption: "State",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Phone No_",
                    caption: "Phone number",
                    fieldType: FieldType.Phone,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Mobile Phone No_",
                    caption: "Mobile phone number",
                    fieldType: FieldType.Phone,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "E-Mail",
                    caption: "Email",
                    fieldType: FieldType.Email,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Alt_ Address Code",
                    caption: "Alt. address code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Alt_ Address Start Date",
                    caption: "Alt. address start date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Alt_ Address End Date",
                    caption: "Alt. address end date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Birth Date",
                    caption: "Birth date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Social Security No_",
                    caption: "Social security number",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Union Code",
                    caption: "Union code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Union Membership No_",
                    caption: "Union membership number",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Manager No_",
                    caption: "Manager number",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Emplymt_ Contract Code",
                    caption: "Employment contract code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Statistics Group Code",
                    caption: "Statistics group code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Employment Date",
                    caption: "Employment date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Status",
                    caption: "Status",
                    fieldType: FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(value: 0, text: "Active"),
                        new FieldListItemMetadata(value: 1, text: "Inactive"),
                        new FieldListItemMetadata(value: 2, text: "Terminated")
                    }
                },

                new FieldMetadata(
                    alias: "Employees",
                    field: "Inactive Date",
                    caption: "Inactive date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Cause of Inactivity Code",
                    caption: "Cause of inactivity code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Termination Date",
                    caption: "Termination date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Grounds for Term_ Code",
                    caption: "Grounds for termination code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Global Dimension 1 Code",
                    caption: "Global dimension code 1",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Global Dimension 2 Code",
                    caption: "Global dimension code 2",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Resource No_",
                    caption: "Resource number",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Last Date Modified",
                    caption: "Last modified date",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Extension",
                    caption: "Extension",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Fax No_",
                    caption: "Fax number",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Company E-Mail",
                    caption: "Company email",
                    fieldType: FieldType.Email
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Title",
                    caption: "Title",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Employees",
                    field: "Salespers__Purch_ Code",
                    caption: "Salesperson/purchaser code",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Manager",
                    field: "First Name",
                    caption: "Manager first name",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Manager",
                    field: "Last Name",
                    caption: "Manager last name",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "Manager",
                    field: "E-Mail",
                    caption: "Manager email",
                    fieldType: FieldType.Email
                    ),

                new FieldMetadata(
                    alias: "Manager",
                    field: "Phone No_",
                    caption: "Manager phone",
                    fieldType: FieldType.Phone
                    ),

                new FieldMetadata(
                    alias: "Manager",
                    field: "Mobile Phone No_",
                    caption: "Manager mobile phone",
                    fieldType: FieldType.Phone
                    ),

                new FieldMetadata(
                    alias: "EmploymentContract",
                    field: "Description",
                    caption: "Employment contract description",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "StatisticsGroup",
                    field: "Description",
                    caption: "Statistics group description",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "GroundsForTermination",
                    field: "Description",
                    caption: "Grounds for termination description",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "CauseOfInactivity",
                    field: "Description",
                    caption: "Cause of inactivity description",
                    fieldType: FieldType.Text
                    )
            };

            // Each column check adds one Employees field only when that column is present, so a
            // database without the column gets no field naming it.
            if (columnSet.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Country_Region Code",
                    caption: "Country/region code",
                    fieldType: FieldType.Text
                    ));
            }

            // Depends on the Employee column, not on the Cost Center table. The CostCenter name
            // field further down uses the table check instead, so one can appear without the
            // other.
            if (columnSet.Contains("Cost Center Code"))
            {
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Cost Center Code",
                    caption: "Cost center code",
                    fieldType: FieldType.Text
                    ));
            }

            // Same column test for the cost object code, independent of the Cost Object table
            // check.
            if (columnSet.Contains("Cost Object Code"))
            {
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Cost Object Code",
                    caption: "Cost object code",
                    fieldType: FieldType.Text
                    ));
            }

            // Gender is a list field mapping stored 1 to Female and 2 to Male; only these two
            // values have entries.
            if (columnSet.Contains("Gender"))
            {
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Gender",
                    caption: "Gender",
                    fieldType: FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(value: 1, text: "Female"),
                        new FieldListItemMetadata(value: 2, text: "Male")
                    }
                });
            }

            // Uses the same condition as GetTables, so the CostCenter alias is offered only when
            // that join was added. The two checks have to stay in step for the alias to resolve.
            if (CompanyTableExists(company, "Cost Center", service, credentials))
            {
                fields.Add(new FieldMetadata(
                    alias: "CostCenter",
                    field: "Name",
                    caption: "Cost center name",
                    fieldType: FieldType.Text
                    ));
            }

            // Mirrors the Cost Object condition in GetTables for the same reason.
            if (CompanyTableExists(company, "Cost Object", service, credentials))
            {
                fields.Add(new FieldMetadata(
                    alias: "CostObject",
                    field: "Name",
                    caption: "Cost object name",
                    fieldType: FieldType.Text
                    ));
            }

            // Adds eight Employees fields in one block. For example, a navVersion equal to
            // NAV2017_DBNAME_VERSION passes and gets all eight fields; any lower value gets none
            // of them.
            if (navVersion >= NAV2017_DBNAME_VERSION)
            {
                // The only DateTime field in the list; Last Date Modified in the fixed list is a
                // Date.
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Last Modified Date Time",
                    caption: "Last modified time",
                    fieldType: FieldType.DateTime
                    ));

                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Employee Posting Group",
                    caption: "Employee posting group",
                    fieldType: FieldType.Text
                    ));

                // First of four bank detail fields in a row, through SWIFT Code, all plain text.
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Bank Branch No_",
                    caption: "Bank branch number",
                    fieldType: FieldType.Text
                    ));

                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Bank Account No_",
                    caption: "Bank account number",
                    fieldType: FieldType.Text
                    ));

                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "IBAN",
                    caption: "IBAN",
                    fieldType: FieldType.Text
                    ));

                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "SWIFT Code",
                    caption: "SWIFT code",
                    fieldType: FieldType.Text
                    ));

                // List field: a stored 0 shows as Manual and a stored 1 as Apply to oldest.
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Application Method",
                    caption: "Applicaton method",
                    fieldType: FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(value: 0, text: "Manual"),
                        new FieldListItemMetadata(value: 1, text: "Apply to oldest")
                    }
                });

                // Id is exposed as plain text and is not flagged as a key field.
                fields.Add(new FieldMetadata(
                    alias: "Employees",
                    field: "Id",
                    caption: "Id",
                    fieldType: FieldType.Text
                    ));
            }

            // Fields appear in the order they were added: fixed list, column checks, table checks,
            // then the version block.
            return Task.FromResult(fields);
        }
    }
}
