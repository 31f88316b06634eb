using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Exposes service comment lines that belong to loaners, joined to the loaner they describe.
    /// </summary>
    [Entity("loaner-comment", false, false)]
    public class LoanerComment : BaseEntity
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
            return Task.FromResult(new EntityMetadata("loaner-comment", "Loaner comments", true, false)!)!;
        }

        #endregion //Methods

        #region Private 

        /// <summary>
        /// Gets the advanced T-SQL for loaners.
        /// </summary>
        /// <param name="company">The company name.</param>
        private static string GetCommentLineScript(string company) => $"SELECT * FROM [{company?.Replace("]", "]]")}$Service Comment Line] WHERE [Table Name] = 2";
        #endregion //Methods

        /// <summary>
        /// Gets the SQL that is to be run to find relevant tables. Please note that Alias indicates the FROM part and the Include Aliases indicate inner joins.
        /// Please note that the company name is "abstracted" by our own internal SQL. Therefor the SQL provided should have the value: "{Company}" where the company name would normally be.
        /// Aliases get surrounded as this: [Alias].Field.
        /// </summary>
        /// <param name="request">The request containing the current credentials, service configuration and the company name to use.</param>
        /// <returns>A list containing the tables and how they relate to each other. You should ALWAYS take the lastest entry.</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var result = new List<TableMetadata>();
            // The base entry is a raw SELECT rather than a table name, aliased "Comment", so only
            // loaner comment lines reach the joins and fields below.
            result.Add(new TableMetadata(null) { Script = GetCommentLineScript(company), Alias = "Comment" });
            // Left join on Loaner."No_" = Comment."No_", so a comment whose loaner number has no
            // matching loaner row is kept, with empty loaner fields.
            result.Add(new TableMetadata($"{{Company}}$Loaner", "Comment", JoinMethod.Left, new string[] { "No_", "No_" }) { Alias = "Loaner" });

            // The order matters: the comment query is the FROM source, and the loaner join names
            // it by its "Comment" alias.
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
            // The company name must not be null here, because it is passed on with the
            // null-forgiving operator to look up the Loaner columns.
            string? company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;
            
            // The Loaner column set is read so that fields which exist only in some databases are
            // offered only where the column is there.
            var columns = BaseEntity.GetColumnSet(company!, "Loaner", service, credentials);

            //Worth a mention, comment has the same line numbers.
            var fields = new List<FieldMetadata>() { 
                new FieldMetadata("Comment", "No_", "Loaner number", FieldType.String, true),
                new FieldMetadata("Comment", "Line No_", "Line number", FieldType.Integer, true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("Comment", "Date", "Date", FieldType.DateTime, true),
                new FieldMetadata("Comment", "Comment", "Comment", FieldType.String, true),
                new FieldMetadata("Comment", "Table Name", "Table name", FieldType.Options, false) {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Service Header"),
                        new FieldListItemMetadata(1, "Service Item Worksheet"),
                        new FieldListItemMetadata(2, "Loaner"),
                    }
                },
                new FieldMetadata("Loaner", "Description", "Loaner description", FieldType.String, false),
                new FieldMetadata("Loaner", "Description 2", "Loaner description 2", FieldType.String,false),
                new FieldMetadata("Loaner", "Item No_", "Loaner item number", FieldType.String,false),
                new FieldMetadata("Loaner", "Blocked", "Loaner blocked", FieldType.Bool,false),
                new FieldMetadata("Loaner", "Serial No_", "Loaner serial number", FieldType.String,false),
            };


            //Optional columns
            if (columns.Contains("Lent")) { fields.Add(new FieldMetadata("Loaner", "Lent", "Loaner lent", FieldType.Bool, false)); }


            // The fixed fields come first, then any optional ones found in the column check, so
            // the list grows only when the database has the extra column.
            return Task.FromResult<List<FieldMetadata>?>(fields);
        }

        #endregion //Methods
    }
}
