/*
 * Carries one source-to-destination column pairing for the bulk-copy endpoint as an immutable
 * record with init-only properties. The explicit constructor and Deconstruct build it and take it
 * apart positionally, in the same order: source ordinal, source name, destination ordinal,
 * destination name.
 */
namespace lanleRa.Gateway.Client;

/// <summary>Serializable column mapping used by the bulk-copy endpoint.</summary>
internal sealed record BulkColumnMappingDto
{
    public BulkColumnMappingDto(int SourceOrdinal, string SourceName, int DestinationOrdinal, string DestinationName)
    {
        // The parameters share the property names, so "this." is what picks the property; without
        // it each argument would be assigned to itself and the properties would stay at their
        // defaults.
        this.SourceOrdinal = SourceOrdinal;
        this.SourceName = SourceName;
        this.DestinationOrdinal = DestinationOrdinal;
        this.DestinationName = DestinationName;
    }
    /// <summary>Source column ordinal (zero-based).</summary>
    public int SourceOrdinal { get; init; }
    /// <summary>Source column name.</summary>
    public string SourceName { get; init; }
    /// <summary>Destination column ordinal (zero-based).</summary>
    public int DestinationOrdinal { get; init; }
    /// <summary>Destination column name.</summary>
    public string DestinationName { get; init; }

    /// <summary>
    /// Supports positional deconstruction, e.g. var (srcOrd, srcName, dstOrd, dstName) = mapping,
    /// with out parameters in constructor order.
    /// </summary>
    public void Deconstruct(out int SourceOrdinal, out string SourceName, out int DestinationOrdinal, out string DestinationName)
    {
        SourceOrdinal = this.SourceOrdinal;
        SourceName = this.SourceName;
        DestinationOrdinal = this.DestinationOrdinal;
        DestinationName = this.DestinationName;
    }
}
