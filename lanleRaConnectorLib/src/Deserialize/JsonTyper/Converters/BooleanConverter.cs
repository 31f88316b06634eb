/*
 * Turns JSON or text values into nullable booleans, returning null instead of throwing for
 * anything it cannot interpret.
 */
using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class BooleanConverter : ITypeConverter
{
    public object? Convert(JsonElement value)
    {
        try
        {
            // Any non-zero number is true, so 2 and -0.5 give true while 0 and 0.0 give false.
            // Numbers beyond decimal's range throw in GetDecimal and become null through the
            // catch.
            return value.ValueKind switch
            {
                JsonValueKind.True           => true,
                JsonValueKind.False          => false,
                JsonValueKind.Number         => value.GetDecimal() != 0m,
                JsonValueKind.String         => ParseBoolString(value.GetString()),
                _                            => null
            };
        }
        catch
        {
            return null;
        }
    }

    public object? Convert(string? text) => ParseBoolString(text);

    private static bool? ParseBoolString(string? str)
    {
        if (string.IsNullOrWhiteSpace(str)) return null;
        // Matching against the fixed tokens is case-insensitive, so "YES" gives true and "maybe"
        // gives null.
        return str.ToLowerInvariant() switch
        {
            "true" or "yes" or "y" or "1" or "on"  => true,
            "false" or "no" or "n" or "0" or "off" => false,
            _                                       => null
        };
    }
}
