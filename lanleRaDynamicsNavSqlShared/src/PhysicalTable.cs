/*
 * Exposes any database table as an entity whose route embeds the table name. Its fields come from
 * the database at request time rather than from a fixed list, and no joins are added.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("table-{TableName}")]
    public class PhysicalTable : BaseEntity
    {
        public string TableName { get; set; } = "";

        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // EntityName serves as the entity's name and TableName as its label.
            return Task.FromResult(new EntityMetadata(
                EntityName,
                TableName,
                true,
                false));
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Field discovery is keyed by EntityName, and only the Fields member of the helper's
            // result is returned.
            var fields = DatabaseHelper.GetTableFields(
                request.Service, request.Credentials, EntityName,
                request.Company, false, false,
                false, true).Fields;

            return Task.FromResult(fields);
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // TableName is used as given, with no {Company} prefix and no alias.
            return new List<TableMetadata>
            {
                new TableMetadata(TableName)
            };
        }
    }
}
