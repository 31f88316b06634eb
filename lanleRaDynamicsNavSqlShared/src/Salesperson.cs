/*
 * Exposes the salesperson entity as one table plus a field list that depends on which columns the
 * database holds. GetTables gives the table the alias Salesperson, and GetFields tags every field
 * with that same alias. GetFields reads the column set first. It then adds the optional commission
 * field only when its column exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("salesperson")]
    public class Salesperson : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("salesperson", "Salespeople", true));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$Salesperson_Purchaser")
                {
                    Alias = "Salesperson"
                }
            };
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // The table name is passed without the {Company}$ prefix, and the company goes in as a
            // separate argument.
            var columns = GetColumnSet(company, "Salesperson_Purchaser", service, credentials);

            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("Salesperson", "Code", "Code", FieldType.String, true),
                new FieldMetadata("Salesperson", "Name", "Name", FieldType.String, true),
                new FieldMetadata("Salesperson", "E-Mail", "Email", FieldType.String, true),
                new FieldMetadata("Salesperson", "Phone No_", "Phone number", FieldType.String, true),
                new FieldMetadata("Salesperson", "Job Title", "Job title", FieldType.String),
            };

            // When this column is absent, Commission percent is left out of the list rather than
            // pointing at a column the table lacks.
            if (columns.Contains("Commission _"))
            {
                fields.Add(new FieldMetadata("Salesperson", "Commission _", "Commission percent", FieldType.Decimal));
            }

            return Task.FromResult(fields);
        }
    }
}
