/*
 * Tests whether an EntityType value shares at least one set bit with flags.
 */
using lanleRa.Microservice.Shared.Enums;

namespace Sellario.DataLakeExporter.Helpers;

public static class EntityTypeExtensions
{
    public static bool HasAnyFlag(this EntityType value, EntityType flags) 
    {
        return (value & flags) != 0; 
    }
}
