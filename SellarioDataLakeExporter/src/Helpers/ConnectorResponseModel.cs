/*
 * Holds one connector's id, name and setup id, as read from connector lists.
 */
namespace Sellario.DataLakeExporter.Helpers
{
    public class ConnectorResponseModel
    {
        public Guid ConnectorId { get; set; }
        public string? Name { get; set; }
        public Guid ConnectorSetupId { get; set; }
    }
}
