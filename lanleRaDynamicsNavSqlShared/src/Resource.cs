/*
 * Describes the resource entity to the connector: its identifier and label, the tables it reads
 * and the fields it exposes. GetTables names the company-scoped Resource table as the root,
 * aliased Resources, and left-joins unit of measure, resource group and vendor tables onto it.
 * GetFields lists fields whose first argument is one of those aliases, so the two methods must
 * keep their aliases in step. A few fields are added only when the live Resource table has the
 * matching column.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The "resource" key here matches the identifier that GetEntityMetadata returns below.
/// </summary>
[EntityAttribute("resource", false, false)]
public class Resource : BaseEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request) =>
        Task.FromResult(new EntityMetadata("resource", "Resources", true, false));

    /// <summary>
    /// Each table name keeps the literal {Company} token rather than using the company argument.
    /// Each joined entry names "Resources" as the table it attaches to and gives a column pair,
    /// such as Unit of Measure's Code against the resource's Base Unit of Measure.
    /// </summary>
    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials) =>
    [
        new TableMetadata("{Company}$Resource")
        {
            // The other three tables join to this alias, and most fields in GetFields use it as
            // their table, so renaming it means changing every reference.
            Alias = "Resources"
        },
        new TableMetadata("{Company}$Unit of Measure", "Resources", JoinMethod.LeftJoin, ["Code", "Base Unit of Measure"])
        {
            Alias = "UnitOfMeasure"
        },
        new TableMetadata("{Company}$Resource Group", "Resources", JoinMethod.LeftJoin, ["No_", "Resource Group No_"])
        {
            Alias = "ResourceGroup"
        },
        new TableMetadata("{Company}$Vendor", "Resources", JoinMethod.LeftJoin, ["No_", "Vendor No_"])
        {
            Alias = "Vendor"
        }
    ];

    /// <summary>
    /// Builds a fixed list of fields, adds optional ones checked against the actual Resource
    /// columns, and returns the result as a completed task.
    /// </summary>
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Reads the Resource table's real column names for this company and connection, so the
        // optional fields below can be matched against what the database has.
        var columns = GetColumnSet(company, "Resource", service, credentials);
        // Each entry gives the table alias, column name, display label and type. Enum fields carry
        // ListItems that map stored integers to labels, so a Type of 1 shows as Machine. The
        // UnitOfMeasure, ResourceGroup and Vendor fields resolve only because GetTables left-joins
        // those aliases. A resource with no matching joined row gets no value for those fields.
        var fields = new List<FieldMetadata>
        {
            new("Resources", "No_", "Resource number", FieldType.String, true),
            new("Resources", "Type", "Resource type", FieldType.Enum, true)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Person"),
                    new FieldListItemMetadata(1, "Machine")
                ]
            },
            new("Resources", "Name", "Name", FieldType.String, true),
            new("Resources", "Name 2", "Name 2", FieldType.String, false),
            new("Resources", "Address", "Address line 1", FieldType.String, false),
            new("Resources", "Address 2", "Address line 2", FieldType.String, false),
            new("Resources", "City", "City", FieldType.String, false),
            new("Resources", "Social Security No_", "Social security number", FieldType.String, false),
            new("Resources", "Job Title", "Job title", FieldType.String, false),
            new("Resources", "Education", "Education", FieldType.String, false),
            new("Resources", "Contract Class", "Contact class", FieldType.String, false),
            new("Resources", "Employment Date", "Employment date", FieldType.DateOnly, false),
            new("Resources", "Resource Group No_", "Resource group number", FieldType.String, false),
            new("Resources", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
            new("Resources", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
            new("Resources", "Base Unit of Measure", "Base unit of measure", FieldType.String, false),
            new("Resources", "Direct Unit Cost", "Direct unit cost", FieldType.Number, false),
            new("Resources", "Unit Cost", "Unit cost", FieldType.Number, true),
            new("Resources", "Price_Profit Calculation", "Profit/price calculation", FieldType.Enum, false)
            {
                ListItems =
                [
                    new FieldListItemMetadata(0, "Profit = Price - Cost"),
                    new FieldListItemMetadata(1, "Price = Cost + Profit"),
                    new FieldListItemMetadata(2, "No relationship")
                ]
            },
            new("Resources", "Unit Price", "Unit price", FieldType.Number, true),
            new("Resources", "Vendor No_", "Vendor number", FieldType.String, false),
            new("Resources", "Last Date Modified", "Last modified date", FieldType.DateOnly, false),
            new("Resources", "Blocked", "Blocked", FieldType.Boolean, false),
            new("Resources", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
            new("Resources", "Post Code", "Postal code", FieldType.String, false),
            new("Resources", "County", "State", FieldType.String, false),
            new("Resources", "Automatic Ext_ Texts", "Automatic ext. texts", FieldType.Boolean, false),
            new("Resources", "Tax Group Code", "Tax group code", FieldType.String, false),
            new("Resources", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
            new("Resources", "IC Partner Purch_ G_L Acc_ No_", "IC partner purchase account number", FieldType.String, false),
            new("UnitOfMeasure", "Description", "Unit of measure description", FieldType.String, false),
            new("ResourceGroup", "Name", "Resource group name", FieldType.String, false),
            new("Vendor", "Name", "Vendor name", FieldType.String, false),
            new("Vendor", "Phone No_", "Vendor phone", FieldType.TelephoneNumber, false),
            new("Vendor", "E-Mail", "Vendor email", FieldType.EmailAddress, false)
        };

        // From here on, each field is added only when its column appears in the column set, so the
        // list never names a column that the connected table lacks.
        if (columns.Contains("Indirect Cost _"))
        {
            fields.Add(new FieldMetadata("Resources", "Indirect Cost _", "Indirect cost", FieldType.Number, false));
        }
        if (columns.Contains("Profit _"))
        {
            // Unlike the other fields, Profit % carries a summary method, stored as the enum
            // member name string that Enum.GetName produces.
            fields.Add(new FieldMetadata("Resources", "Profit _", "Profit %", FieldType.Decimal, false)
            {
                SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
            });
        }
        if (columns.Contains("Country_Region Code"))
        {
            fields.Add(new FieldMetadata("Resources", "Country_Region Code", "Country/region code", FieldType.String, false));
        }
        if (columns.Contains("Use Time Sheet"))
        {
            fields.Add(new FieldMetadata("Resources", "Use Time Sheet", "Use time sheets", FieldType.Boolean, false));
        }
        if (columns.Contains("Time Sheet Owner User ID"))
        {
            fields.Add(new FieldMetadata("Resources", "Time Sheet Owner User ID", "Time sheet owner", FieldType.String, false));
        }
        if (columns.Contains("Time Sheet Approver User ID"))
        {
            fields.Add(new FieldMetadata("Resources", "Time Sheet Approver User ID", "Time sheet approver", FieldType.String, false));
        }
        if (columns.Contains("Default Deferral Template Code"))
        {
            fields.Add(new FieldMetadata("Resources", "Default Deferral Template Code", "Default deferral template code", FieldType.String, false));
        }

        // The returned list holds the fixed fields first, then any optional ones in the order they
        // were checked above.
        return Task.FromResult(fields);
    }
}
