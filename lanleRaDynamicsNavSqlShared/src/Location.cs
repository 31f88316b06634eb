using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Exposes warehouse locations from the company's Location table, with no joins.
    /// </summary>
    [Entity("location", false, false)]
    public class Location : BaseEntity
    {
        #region Methods

        #region Public

        /// <summary>
        /// Gets the main metadata of the current entity.
        /// </summary>
        /// <param name="request">The request containing the current credentials, service configuration and the company name to use.</param>
        /// <returns>Metadata instance containing all the required data.</returns>
        public override Task<EntityMetadata?> GetEntityMetadata(MetadataRequest request)
        {
            // The key here matches the one in the Entity attribute above.
            return Task.FromResult(new EntityMetadata("location", "Locations", true, false)!)!;
        }

        /// <summary>
        /// Gets the SQL that is to be run to find relevant tables. Please note that Alias indicates the FROM part and the Include Aliases indicate inner joins.
        /// Please note that the company name is "abstracted" by our own internal SQL. Therefor the SQL provided should have the value: "{Company}" where the company name would normally be.
        /// Aliases get surrounded as this: [Alias].Field.
        /// </summary>
        /// <param name="request">The request containing the current credentials, service configuration and the company name to use.</param>
        /// <returns>A list containing the tables and how they relate to each other. You should ALWAYS take the lastest entry.</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            //Create a new list, after the first entry.
            return new List<TableMetadata>()
            {
                new TableMetadata($"{{Company}}$Location") { Alias = "Location" },
            };
        }

        /// <summary>
        /// Gets the available fields for this entity. Adding a cache here is STRONGLY recommended for performance in Power BI.
        /// Additionally you will need to have user mapping enabled for the entity to actually show up in Power BI.
        /// If you provide your own method of caching you may become responsible for any issues that arise due to.
        /// Inappropriate caching of data.
        /// </summary>
        /// <param name="request">The request containing the current credentials, service configuration and the company name to use.</param>
        /// <returns>You can return null to scrap the entity. Otherwise return a valid list of fields.</returns>
        public override Task<List<FieldMetadata>?> GetFields(MetadataRequest request)
        {
            // The company name must not be null here, because it is passed on with the
            // null-forgiving operator to look up the Location columns.
            string? company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // The column set decides which optional bin, assembly and FEFO fields are offered
            // below, since not every database has these columns.
            var columns = BaseEntity.GetColumnSet(company!, "Location", service, credentials);

            // These base columns are offered for every database. The option fields store integers,
            // and their list items map each stored value to its display text, for example 1 to
            // "Last-used bin".
            var fields = new List<FieldMetadata>() { 
                new FieldMetadata("Location", "Code", "Code", FieldType.String, true),
                new FieldMetadata("Location", "Name", "Name", FieldType.String, true),
                new FieldMetadata("Location", "Contact", "Contact", FieldType.String, true),
                new FieldMetadata("Location", "Phone No_", "Phone Number", FieldType.String, true),
                new FieldMetadata("Location", "E-Mail", "Email", FieldType.String, true),
                new FieldMetadata("Location", "Use As In-Transit", "Use as in-transit", FieldType.Bool, false),
                new FieldMetadata("Location", "Address", "Address", FieldType.String, false),
                new FieldMetadata("Location", "Address 2", "Address 2", FieldType.String, false),
                new FieldMetadata("Location", "City", "City", FieldType.String, false),
                new FieldMetadata("Location", "County", "County", FieldType.String, false),
                new FieldMetadata("Location", "Post Code", "Post code", FieldType.String, false),
                new FieldMetadata("Location", "Fax No_", "Fax number", FieldType.String, false),
                new FieldMetadata("Location", "Home Page", "Home page", FieldType.String, false),
                new FieldMetadata("Location", "Require Receive", "Require receive", FieldType.Bool, false),
                new FieldMetadata("Location", "Require Pick", "Require pick", FieldType.Bool, false),
                new FieldMetadata("Location", "Require Put-away", "Require put-away", FieldType.Bool, false),
                new FieldMetadata("Location", "Require Shipment", "Require shipment", FieldType.Bool, false),
                new FieldMetadata("Location", "Use Put-away Worksheet", "Use put-away worksheet", FieldType.Bool, false),
                new FieldMetadata("Location", "Use ADCS", "Use ADCS", FieldType.Bool, false),
                new FieldMetadata("Location", "Use Cross-Docking", "Use cross-docking", FieldType.Bool, false),
                new FieldMetadata("Location", "Bin Mandatory", "Bin mandatory", FieldType.Bool, false),
                new FieldMetadata("Location", "Directed Put-away and Pick", "Directed put-away and pick", FieldType.Bool, false),
                new FieldMetadata("Location", "Outbound Whse_ Handling Time", "Outbound warehouse handling time", FieldType.String, false),
                new FieldMetadata("Location", "Inbound Whse_ Handling Time", "Inbound warehouse handling time", FieldType.String, false),
                new FieldMetadata("Location", "Cross-Dock Due Date Calc_", "Cross-dock due date calc.", FieldType.String, false),
                new FieldMetadata("Location", "Receipt Bin Code", "Receipt bin code", FieldType.String, false),
                new FieldMetadata("Location", "Shipment Bin Code", "Shipment bin code", FieldType.String, false),
                new FieldMetadata("Location", "Open Shop Floor Bin Code", "Open shop floor bin code", FieldType.String, false),
                new FieldMetadata("Location", "Adjustment Bin Code", "Adjustment bin code", FieldType.String, false),
                new FieldMetadata("Location", "Cross-Dock Bin Code", "Cross-dock bin code", FieldType.String, false),
                new FieldMetadata("Location", "Allow Breakbulk", "Allow breakbulk", FieldType.Bool, false),
                new FieldMetadata("Location", "Put-away Template Code", "Put-away template code", FieldType.String, false),
                new FieldMetadata("Location", "Always Create Put-away Line", "Always create put-away line", FieldType.Bool, false),
                new FieldMetadata("Location", "Always Create Pick Line", "Always create pick line", FieldType.Bool, false),
                new FieldMetadata("Location", "Default Bin Selection", "Default bin selection", FieldType.Options, false) {
                    ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Fixed bin"), new FieldListItemMetadata(1, "Last-used bin") }
                },
                new FieldMetadata("Location", "Special Equipment", "Special equipment", FieldType.Options, false) {
                    ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "According to bin"), new FieldListItemMetadata(1, "According to SKU/item")}
                },
                new FieldMetadata("Location", "Bin Capacity Policy", "Bin capacity policy", FieldType.Options, false) {
                    ListItems = new List<FieldListItemMetadata>() { 
                        new FieldListItemMetadata(0, "Never check capacity"), 
                        new FieldListItemMetadata(1, "Allow more than maximum capacity"), 
                        new FieldListItemMetadata(2, "Prohibit more than maximum capacity") 
                    }
                },
                new FieldMetadata("Location", "Base Calendar Code", "Base calendar code", FieldType.String, false)
            };

            //Dynamic fields
            if (columns.Contains("Country_Region Code")) { fields.Add(new FieldMetadata("Location", "Country_Region Code", "Country/region code", FieldType.String, false)); };
            // Each optional field is added only when its exact column name, underscores included,
            // is in the column set. A mismatched spelling would hide the field without any error.
            if (columns.Contains("To-Production Bin Code")) { fields.Add(new FieldMetadata("Location", "To-Production Bin Code", "To-production Bin code", FieldType.String, false)); }
            if (columns.Contains("From-Production Bin Code")) { fields.Add(new FieldMetadata("Location", "From-Production Bin Code", "From-production bin code", FieldType.String, false)); }
            if (columns.Contains("To-Assembly Bin Code")) { fields.Add(new FieldMetadata("Location", "To-Assembly Bin Code", "To-assembly bin code", FieldType.String, false)); }
            if (columns.Contains("From-Assembly Bin Code")) { fields.Add(new FieldMetadata("Location", "From-Assembly Bin Code", "From-assembly bin code", FieldType.String, false)); }
            if (columns.Contains("Asm_-to-Order Shpt_ Bin Code")) { fields.Add(new FieldMetadata("Location", "Asm_-to-Order Shpt_ Bin Code", "Assembly-to-order shipment bin code", FieldType.String, false)); }
            if (columns.Contains("Pick According to FEFO")) { fields.Add(new FieldMetadata("Location", "Pick According to FEFO", "Pick according to FEFO", FieldType.Bool, false)); }
            
            // Optional fields are appended after the base list, so their position depends on which
            // columns exist.
            return Task.FromResult<List<FieldMetadata>?>(fields);
        }

        #endregion //Methods

        #endregion //Methods
    }
}
