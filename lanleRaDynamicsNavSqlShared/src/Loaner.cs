using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Exposes loaner records read from the company's Loaner table, with the matching item's
    /// descriptions joined in.
    /// </summary>
    [Entity("loaner", false, false)]
    public class Loaner : BaseEntity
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
            // The key here matches the one in the Entity attribute above, and the display name is
            // what users see when picking the entity.
            return Task.FromResult(new EntityMetadata("loaner", "Loaners", true, false)!)!;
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
            var result = new List<TableMetadata>();
            // The first entry is the FROM table; "{Company}" is left as a literal placeholder
            // because the doubled braces escape interpolation, so the company name is filled in by
            // the shared SQL later.
            result.Add(new TableMetadata($"{{Company}}$Loaner") { Alias = "Loaner" });
            // Left join on Item."No_" = Loaner."Item No_" so a loaner whose item number is blank
            // or has no matching item still appears, with empty item fields.
            result.Add(new TableMetadata($"{{Company}}$Item", "Loaner", JoinMethod.Left, new string[] { "No_", "Item No_" }) { Alias = "Item" });

            // The order matters: the base table must come first, because every later entry names
            // its join parent by alias.
            return result;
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
            // Each field names the alias it comes from, so "Loaner" and "Item" must match the
            // aliases set in GetTables; the final flag marks the fields offered by default.
            return Task.FromResult<List<FieldMetadata>?>(new List<FieldMetadata>() { 
                new FieldMetadata("Loaner", "No_", "Loaner number", FieldType.String, true),
                new FieldMetadata("Loaner", "Description", "Description", FieldType.String, true),
                new FieldMetadata("Loaner", "Item No_", "Item number", FieldType.String, true),
                new FieldMetadata("Loaner", "Serial No_", "Serial number", FieldType.String, true),
                new FieldMetadata("Loaner", "Description 2", "Description 2", FieldType.String,false),
                new FieldMetadata("Loaner", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
                new FieldMetadata("Loaner", "Last Date Modified", "Last date modified", FieldType.DateTime, false),
                new FieldMetadata("Loaner", "Blocked", "Blocked", FieldType.Bool, false),

                new FieldMetadata("Item", "Description", "Item description", FieldType.String, true),
                new FieldMetadata("Item", "Description 2", "Item description 2", FieldType.String, false),
            });
        }

        #endregion //Methods

        #endregion //Methods
    }
}
