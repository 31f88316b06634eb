/*
 * Converts JSON numbers, numeric strings and booleans to nullable decimals. String parsing follows
 * a culture that defaults to invariant.
 */
using System.Text.Json;
using System.Globalization;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class DecimalConverter : ITypeConverter
{
    private readonly CultureInfo _culture;

    public DecimalConverter(CultureInfo? culture = null)
    {
        _culture = culture ?? CultureInfo.InvariantCulture;
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            // true and false map to 1 and 0. Numbers beyond decimal's range throw in GetDecimal
            // and are returned as null by the catch.
            decimal? result = value.ValueKind switch
            {
                JsonValueKind.Number => value.GetDecimal(),
                JsonValueKind.String => ParseString(value.GetString()),
                JsonValueKind.True   => decimal.One,
                JsonValueKind.False  => decimal.Zero,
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

    private decimal? ParseString(string? str)
    {
        if (string.IsNullOrWhiteSpace(str)) return null;
        // NumberStyles.Any allows thousands separators, exponents and parentheses, so "(1,200)"
        // parses to -1200 under the invariant culture.
        decimal? style = decimal.TryParse(str, NumberStyles.Any, _culture, out var dv) ? dv : null;
        return style;
    }
}
