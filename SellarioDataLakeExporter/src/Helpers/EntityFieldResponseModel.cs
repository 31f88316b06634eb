/*
 * Holds one entity field's id and name, as read from field lists.
 */
namespace Sellario.DataLakeExporter.Helpers
{
    public class EntityFieldResponseModel
    {
        public Guid EntityFieldId { get; set; }
        public string? Name { get; set; }
    }
}
