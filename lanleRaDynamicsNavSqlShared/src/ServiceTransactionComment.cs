/*
 * Describes a service transaction comment entity to the connector: its identifier and display
 * name, the two Dynamics NAV SQL tables it reads, and the fields it exposes. GetTables makes the
 * comment line table the base and joins the service header to it on the order number. GetFields
 * names each column by the table aliases that GetTables sets, so the two methods must agree on
 * "Comment" and "Header".
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The route name here matches the identifier returned by GetEntityMetadata; change both
    /// together.
    /// </summary>
    [lanleRa.ConnectorLib.Routing.EntityAttribute("service-transaction-comment", false, false)]
    public class ServiceTransactionComment : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // Builds the metadata synchronously and wraps it in a completed task.
            return Task.FromResult(new EntityMetadata("service-transaction-comment", "Service transaction comments", true, false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();
            // The company argument is not used; the table name keeps the literal {Company} token.
            tables.Add(new TableMetadata("{Company}$Service Comment Line") { Alias = "Comment" });
            // Joins to the "Comment" alias with JoinMethod.Inner on the No_ column of both tables,
            // so each comment line pairs with the header that has the same order number.
            tables.Add(new TableMetadata("{Company}$Service Header", "Comment", JoinMethod.Inner, ["No_", "No_"]) { Alias = "Header" });
            return tables;
        }

        /// <summary>
        /// The first argument of each field is a table alias from GetTables. Picklist fields map
        /// stored integers to labels, for example Status 2 is "Finished". Both line-number fields
        /// set SummaryMethod to the enum's name as a string, "None".
        /// </summary>
        public override async Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var res = new List<FieldMetadata>()
            {
            new FieldMetadata("Comment","No_","Service order number",FieldType.Text,true),
            new FieldMetadata("Comment","Table Line No_","Table line number",FieldType.Number,true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
            new FieldMetadata("Comment","Line No_","Line number",FieldType.Number,true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)},
            new FieldMetadata("Comment","Date","Date",FieldType.DateTime,true),
            new FieldMetadata("Comment","Comment","Comment",FieldType.Text,true),
            new FieldMetadata("Comment","Type","Type",FieldType.List,false) //lists of fields need to be manually added below.. This is a "picklist" variety
            {
                 ListItems = new List<FieldListItemMetadata>()
                  {
                      new FieldListItemMetadata(0, "General"),new FieldListItemMetadata(1, "Fault"),new FieldListItemMetadata(2, "Resolution"),new FieldListItemMetadata(3, "Accessory"),new FieldListItemMetadata(4, "Internal"),new FieldListItemMetadata(5, "Service item loaner"),
                  }
            },
           new FieldMetadata("Comment","Table Name","Table name",FieldType.List,false) //lists of fields need to be manually added below.. This is a "picklist" variety
            {
                 ListItems = new List<FieldListItemMetadata>()
                  {
                      new FieldListItemMetadata(0, "Service Header"),new FieldListItemMetadata(1, "Service Item Worksheet"),new FieldListItemMetadata(2, "Loaner"),
                  }
           },

           new FieldMetadata("Header","Customer No_","Customer number",FieldType.Text,false),
           new FieldMetadata("Header","Name","Customer name",FieldType.Text,false),
           new FieldMetadata("Header","Description","Service header description",FieldType.Text,false),
           new FieldMetadata("Header","Status","Status",FieldType.List,false) //lists of fields need to be manually added below.. This is a "picklist" variety
            {
                 ListItems = new List<FieldListItemMetadata>()
                  {
                      new FieldListItemMetadata(0, "Pending"),new FieldListItemMetadata(1, "In Process"),new FieldListItemMetadata(2, "Finished"),new FieldListItemMetadata(3, "On Hold")
                  }
            },
           new FieldMetadata("Header","Phone No_","Phone number",FieldType.Phone,false),
           new FieldMetadata("Header","E-Mail","Email",FieldType.Email,false),
            };
            // Each call builds and returns a new list.
            return res;
        }
    }
}
