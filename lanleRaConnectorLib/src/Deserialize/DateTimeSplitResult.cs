using lanleRa.ConnectorLib.ActionSerializer;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Deserialize;

/// <summary>
/// Output of a date/time split detector.
/// </summary>
/// <param name="Part">Whether the matched field is the date or the time of a split pair.</param>
/// <param name="SourcePath">The original JSON path or field name that was matched.</param>
public record DateTimeSplitResult(DateTimePart Part, string SourcePath, DateTimeInputOptions? InputOptions = null);

/// <summary>
/// Tells how the raw split date or time text is parsed; Pattern, when set, goes with Format.
/// </summary>
public class DateTimeInputOptions
{
    public DateFormat Format { get; init; } = DateFormat.CompactDate;
    
    public string? Pattern { get; init; }
}
