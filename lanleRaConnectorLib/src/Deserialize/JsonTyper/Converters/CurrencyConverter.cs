/*
 * Parses monetary amounts from JSON numbers or strings into decimals, then applies the configured
 * input format. Strings lose common currency symbols before culture-aware parsing, and any failure
 * or exception yields null.
 */
using System.Text.Json;
using System.Globalization;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class CurrencyConverter : ITypeConverter
{
    private readonly CurrencyInputFormat _format;
    private readonly CultureInfo _culture;

    public CurrencyConverter(
        CurrencyInputFormat        format   = CurrencyInputFormat.Decimal,
        CultureInfo?               culture  = null)
    {
        this._format = format;
        // Defaults to the invariant culture, where "." is the decimal separator and "," groups
        // thousands.
        _culture  = culture ?? CultureInfo.InvariantCulture;
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            decimal? rawValue = value.ValueKind switch
            {
                JsonValueKind.String => ParseCurrencyString(value.GetString()),
                JsonValueKind.Number => value.GetDecimal(),
                _                    => null
            };
            return Scale(rawValue);
        }
        catch
        {
            return null;
        }
    }

    public object? Convert(string? text)
    {
        try
        {
            return Scale(ParseCurrencyString(text));
        }
        catch
        {
            return null;
        }
    }

    private object? Scale(decimal? rawValue)
    {
        if (rawValue == null) return null;

        // Cents divides by 100, so 1999 becomes 19.99. An undefined format value yields null.
        return this._format switch
        {
            CurrencyInputFormat.Decimal => CurrencyPrecision.Normalize(rawValue.Value),
            CurrencyInputFormat.Cents   => rawValue.Value / 100m,
            _                           => null
        };
    }

    private decimal? ParseCurrencyString(string? str)
    {
        if (string.IsNullOrWhiteSpace(str)) return null;
        // Only $, € and £ are stripped; anything else is left to NumberStyles.Currency and the
        // culture. For example, "$1,234.50" becomes "1,234.50" and parses to 1234.50 under the
        // invariant culture.
        var cleaned = str.Replace("$", "").Replace("€", "").Replace("£", "").Trim();
        return decimal.TryParse(cleaned, NumberStyles.Currency, _culture, out var v) ? v : null;
    }
}
