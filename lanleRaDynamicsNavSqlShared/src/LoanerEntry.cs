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
    /// Exposes loaner entries, the lending records, joined to the loaner, customer, service header
    /// and service item they refer to.
    /// </summary>
    [Entity("loaner-entry", false, false)]
    public class LoanerEntry : BaseEntity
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
            return Task.FromResult(new EntityMetadata("loaner-entry", "Loaner entries", true, false)!)!;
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
            // "Entry" is the FROM alias that every join below links back to.
            result.Add(new TableMetadata($"{{Company}}$Loaner Entry") { Alias = "Entry" });
            // Left join on Loaner."No_" = Entry."Loaner No_", so an entry is kept even if its
            // loaner row is missing.
            result.Add(new TableMetadata($"{{Company}}$Loaner", "Entry", JoinMethod.Left, new string[] { "No_", "Loaner No_" }) { Alias = "Loaner" });
            // Left join on Customer."No_" = Entry."Customer No_"; an entry with no customer keeps
            // its row, and the customer fields are null.
            result.Add(new TableMetadata($"{{Company}}$Customer", "Entry", JoinMethod.Left, new string[] { "No_", "Customer No_" }) { Alias = "Customer" });

            // The key array holds pairs, parent column then joined column: "No_" with "Document
            // No_", and "Document Type" with "Document Type". Both pairs are needed, because a
            // quote and an order can share a number, and joining on the number alone would
            // duplicate rows.
            result.Add(new TableMetadata($"{{Company}}$Service Header", "Entry", JoinMethod.Left, new string[] { "No_", "Document No_", "Document Type", "Document Type" }) { Alias = "ServiceHeader" });
            // Left join on ServiceItem."No_" = Entry."Service Item No_", for the service item's
            // descriptions.
            result.Add(new TableMetadata($"{{Company}}$Service Item", "Entry", JoinMethod.Left, new string[] { "No_", "Service Item No_" }) { Alias = "ServiceItem" });

            // The join order follows this list, and every join depends only on the "Entry" base
            // added first.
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
            // null-forgiving operator to look up the Customer columns.
            string? company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            //Get column sets from dependent tables.
            var customerColumns = BaseEntity.GetColumnSet(company!, "Customer", service, credentials);

            //Build fields list.
            var fields = new List<FieldMetadata>() { 
                new FieldMetadata("Entry", "Entry No_", "Entry number", FieldType.Integer, true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("Entry", "Loaner No_", "Loaner number", FieldType.String, true),
                new FieldMetadata("Entry", "Document No_", "Document number", FieldType.String, false),
                new FieldMetadata("Entry", "Service Item Line No_", "Service item line number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Sum) },
                new FieldMetadata("Entry", "Service Item No_", "Service item number", FieldType.String, false),
                new FieldMetadata("Entry", "Service Item Group Code", "Service item group code", FieldType.String, false),
                new FieldMetadata("Entry", "Customer No_", "Customer number", FieldType.String, false),
                new FieldMetadata("Entry", "Date Lent", "Date lent", FieldType.DateTime, false),
                new FieldMetadata("Entry", "Time Lent", "Time lent", FieldType.Time, false),
                new FieldMetadata("Entry", "Date Received", "Date received", FieldType.DateTime, false),
                new FieldMetadata("Entry", "Time Received", "Time received", FieldType.Time, false),
                new FieldMetadata("Entry", "Lent", "Lent", FieldType.Bool, false),
                new FieldMetadata("Entry", "Document Type", "Document type", FieldType.Options, false) { 
                    ListItems = new List<FieldListItemMetadata>() { new FieldListItemMetadata(0, "Quote"), new FieldListItemMetadata(1, "Order") }
                },

                new FieldMetadata("Loaner", "Description", "Loaner description", FieldType.String, false),
                new FieldMetadata("Loaner", "Description 2", "Loaner description 2", FieldType.String, false),
                new FieldMetadata("Loaner", "Blocked", "Loaner blocked", FieldType.Bool, false),
                new FieldMetadata("Loaner", "Serial No_", "Loaner serial number", FieldType.String, false),
                new FieldMetadata("Loaner", "Unit of Measure Code", "Loaner unit of measure code", FieldType.String, false),

                new FieldMetadata("Customer", "Name", "Customer name", FieldType.String, false),
                new FieldMetadata("Customer", "Name 2", "Customer name 2", FieldType.String, false),
                new FieldMetadata("Customer", "Contact", "Customer contact", FieldType.String, false),
                new FieldMetadata("Customer", "Phone No_", "Customer phone", FieldType.Text, false),
                new FieldMetadata("Customer", "E-Mail", "Customer email", FieldType.MultiText, false),

                //Service Header Info
                new FieldMetadata("ServiceHeader", "Description", "Service header description", FieldType.String,false ),
                new FieldMetadata("ServiceHeader", "Expected Finishing Date", "Expected finishing date", FieldType.DateTime,false),
                new FieldMetadata("ServiceHeader", "Starting Date", "Starting date", FieldType.DateTime,false),
                new FieldMetadata("ServiceHeader", "Finishing Date", "Finishing date", FieldType.DateTime,false),
                new FieldMetadata("ServiceHeader", "Status", "Service header status", FieldType.Options, false) {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Pending"),
                        new FieldListItemMetadata(1, "In Process"),
                        new FieldListItemMetadata(2, "Finished"),
                        new FieldListItemMetadata(3, "On Hold"),
                    }
                },

                new FieldMetadata("ServiceItem", "Description", "Service item description", FieldType.String, false),
                new FieldMetadata("ServiceItem", "Description 2", "Service item description 2", FieldType.String, false),
            };

            //Optional fields
            if (customerColumns.Contains("Mobile Phone No_")) { fields.Add(new FieldMetadata("Customer", "Mobile Phone No_", "Customer mobile phone", FieldType.Text, false)); }

            // "Mobile Phone No_" is added only when the Customer table has that column, so it is
            // never offered where selecting it would fail.
            return Task.FromResult<List<FieldMetadata>?>(fields);
        }

        #endregion //Methods

        #endregion //Methods
    }
}
