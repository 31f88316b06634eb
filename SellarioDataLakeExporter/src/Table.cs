/*
 * Pairs an optional database name with optional entity metadata.
 */
using lanleRa.Microservice.Shared.Response;

namespace Sellario.DataLakeExporter
{
    internal class Table
    {
        public string? Database { get; set; }
        public EntityMetadata? Entity { get; set; }
    }
}
