/*
 * Describes the organization level entity as a single table with no joins, exposing only its code
 * and description, both of which pass true as the fifth field argument.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("organization-level")]
    public class OrganizationLevel : BaseEntity
    {
        /// <summary>
        /// The metadata is fixed, so it is returned as a completed task.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "organization-level",
                "Organization levels",
                true,
                false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // The alias is OrganizationalLevel rather than the class name, and both fields below
            // use this alias. The {Company} text stays literal because of the escaped braces.
            tables.Add(new TableMetadata($"{{Company}}$Organizational Level")
            {
                Alias = "OrganizationalLevel"
            });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var fields = new List<FieldMetadata>();

            fields.Add(new FieldMetadata("OrganizationalLevel", "Code", "Code", FieldType.String, true));
            fields.Add(new FieldMetadata("OrganizationalLevel", "Description", "Description", FieldType.String, true));

            return Task.FromResult(fields);
        }
    }
}
