using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Converts JSON values to TimeOnly (time-of-day, no date component).
/// </summary>
public class TimeConverter : ITypeConverter
{
    public object? Convert(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.String => ParseText(value.GetString()),
            _ => null
        };
    }

    public object? Convert(string text)
    {
        return ParseText(text);
    }

    private static TimeOnly? ParseText(string? str)
    {
        // Both TryParse calls use the current culture, so "2:30 PM" and dates in day/month order
        // depend on the machine's settings.
        if (string.IsNullOrWhiteSpace(str))
            return null;

        // TimeOnly.TryParse handles common formats like:
        // - "14:30"
        // - "14:30:00"
        // - "2:30 PM"
        // - "14:30:00.123"
        if (TimeOnly.TryParse(str, out var timeOnly))
            return timeOnly;

        // Fallback: try parsing as DateTime and extract time portion
        if (DateTime.TryParse(str, out var dateTime))
            return TimeOnly.FromDateTime(dateTime);

        return null;
    }
}
