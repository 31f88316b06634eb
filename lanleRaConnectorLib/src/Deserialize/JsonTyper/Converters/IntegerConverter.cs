/*
 * Converts JSON numbers, numeric strings and booleans to nullable 64-bit integers, with
 * culture-aware string parsing.
 */
using System.Text.Json;
using System.Globalization;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class IntegerConverter : ITypeConverter
{
    private readonly CultureInfo _culture;

    public IntegerConverter(CultureInfo? culture = null)
    {
        _culture = culture ?? CultureInfo.InvariantCulture;
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            // The decimal-to-long cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
            // Values outside long's range throw and become null.
            long? result = value.ValueKind switch
            {
                JsonValueKind.Number => (long)value.GetDecimal(),
                JsonValueKind.String => ParseString(value.GetString()),
                JsonValueKind.True   => 1,
                JsonValueKind.False  => 0,
                _                    => null
            };
            return result;
        }
        catch
        {
            return null;
        }
    }

    public object? Convert(string? text) => ParseString(text);

    private long? ParseString(string? str)
    {
        if (string.IsNullOrWhiteSpace(str)) return null;
        // Strings are not truncated: with NumberStyles.Any, "3.0" parses but "3.5" fails and
        // yields null.
        long? style = long.TryParse(str, NumberStyles.Any, _culture, out var lv) ? lv : null;
        return style;
    }
}
