/*
 * Holds an entity's ids and names, as read from entity lists and creation responses.
 */
namespace Sellario.DataLakeExporter.Helpers
{
    public class EntityResponseModel
    {
        public Guid EntityId { get; set; }
        public string? Name { get; set; }
        public string? ApiName { get; set; }
        public Guid ConnectorId { get; set; }
    }
}
