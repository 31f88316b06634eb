using System.Text.Json;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Converts JSON values to TimeSpan.
/// Handles duration values in various formats.
/// </summary>
public class TimeSpanConverter : ITypeConverter
{
    private readonly TimeSpanUnit _unit;

    /// <summary>
    /// Creates a timespan converter.
    /// </summary>
    /// <param name="unit">
    /// How to interpret JSON numbers (seconds, minutes, hours or days) and which text format to expect
    /// ("mm:ss", "h:mm" or .NET TimeSpan format). Default: Seconds.
    /// </param>
    public TimeSpanConverter(TimeSpanUnit unit = TimeSpanUnit.Seconds)
    {
        _unit = unit;
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            // Handle numeric (number of seconds/minutes/hours/days)
            if (value.ValueKind == JsonValueKind.Number)
            {
                // Numbers are read as double, so 1.5 with Minutes gives 90 seconds.
                var numValue = value.GetDouble();

                // MinuteSecond, HourMinute and HourMinuteSecond have no numeric meaning here, so
                // numbers in those modes give null.
                return _unit switch
                {
                    TimeSpanUnit.Seconds => TimeSpan.FromSeconds(numValue),
                    TimeSpanUnit.Minutes => TimeSpan.FromMinutes(numValue),
                    TimeSpanUnit.Hours => TimeSpan.FromHours(numValue),
                    TimeSpanUnit.Days => TimeSpan.FromDays(numValue),
                    _ => null
                };
            }

            // Handle string formats
            return value.ValueKind == JsonValueKind.String
                ? ParseText(value.GetString())
                : null;
        }
        catch
        {
            // FromSeconds and the others throw for NaN or values beyond the TimeSpan range; this
            // turns such input into null.
            return null;
        }
    }

    public object? Convert(string text)
    {
        try
        {
            return ParseText(text);
        }
        catch
        {
            return null;
        }
    }

    private TimeSpan? ParseText(string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
            return null;

        // Try explicit formats based on unit
        switch (_unit)
        {
            case TimeSpanUnit.MinuteSecond:
                return ParseMinuteSecond(str);

            case TimeSpanUnit.HourMinute:
                return ParseHourMinute(str);

            case TimeSpanUnit.HourMinuteSecond:
                // TimeSpan.TryParse expects format: hh:mm:ss.fff
                return TimeSpan.TryParse(str, out var tsValue) ? tsValue : null;

            default:
                // A plain integer is read in the configured unit
                if (int.TryParse(str, out var num))
                {
                    TimeSpan? fromNumber = _unit switch
                    {
                        TimeSpanUnit.Seconds => TimeSpan.FromSeconds(num),
                        TimeSpanUnit.Minutes => TimeSpan.FromMinutes(num),
                        TimeSpanUnit.Hours => TimeSpan.FromHours(num),
                        TimeSpanUnit.Days => TimeSpan.FromDays(num),
                        _ => null
                    };
                    if (fromNumber != null)
                        return fromNumber;
                }

                // Otherwise try .NET's TimeSpan format
                return TimeSpan.TryParse(str, out var parsed) ? parsed : null;
        }
    }

    /// <summary>
    /// Parses minute:second format: "mm:ss" → TimeSpan.
    /// </summary>
    /// <param name="str">Input string in "mm:ss" format.</param>
    /// <returns>Parsed TimeSpan, or null if format doesn't match.</returns>
    private static TimeSpan? ParseMinuteSecond(string str)
    {
        var parts = str.Split(':');
        if (parts.Length != 2)
            return null;

        if (!int.TryParse(parts[0], out var min))
            return null;

        if (!int.TryParse(parts[1], out var sec))
            return null;

        // The constructor normalizes overflow, so "90:75" gives 1:31:15; a negative part
        // subtracts.
        return new TimeSpan(0, min, sec);
    }

    /// <summary>
    /// Parses hour:minute format: "h:mm" → TimeSpan.
    /// </summary>
    /// <param name="str">Input string in "h:mm" or "hh:mm" format.</param>
    /// <returns>Parsed TimeSpan, or null if format doesn't match.</returns>
    private static TimeSpan? ParseHourMinute(string str)
    {
        var parts = str.Split(':');
        if (parts.Length != 2)
            return null;

        if (!int.TryParse(parts[0], out var h))
            return null;

        if (!int.TryParse(parts[1], out var m))
            return null;

        // Minutes above 59 carry into hours, so "1:90" gives 2:30.
        return new TimeSpan(h, m, 0);
    }
}
