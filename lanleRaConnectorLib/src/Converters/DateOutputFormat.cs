using lanleRa.ConnectorLib.ActionSerializer;

namespace lanleRa.ConnectorLib.Converters;

/// <summary>
/// How a date value is serialized.
/// </summary>
public enum DateOutputFormat
{
    /// <summary>
    /// ISO 8601.
    /// </summary>
    Iso8601,

    /// <summary>
    /// Unix time in seconds.
    /// </summary>
    EpochSeconds,

    /// <summary>
    /// Unix time in milliseconds.
    /// </summary>
    EpochMilliseconds,

    /// <summary>
    /// The date only, e.g. <c>2024-05-01</c>.
    /// </summary>
    DateOnly,

    /// <summary>
    /// A custom format text.
    /// </summary>
    Custom
}
