using System;
using System.Globalization;
using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Converts JSON values to decimal percentages with explicit input format handling.
///
/// Input format determines how numeric values are interpreted:
/// - Fraction (default): 0.05 = 5%, 1.25 = 125%
/// - WholeNumber: 5 = 5%, 125 = 125%
///
/// Supports both JSON numbers and percentage strings with configurable culture.
/// Also supports raw text input from flat-file parsers (CSV, fixed-width).
/// </summary>
public class PercentageConverter : ITypeConverter
{
    private readonly PercentageInputFormat _format;
    private readonly CultureInfo _culture;

    /// <summary>
    /// Creates a percentage converter.
    /// </summary>
    /// <param name="format">How to interpret numeric values (default: Fraction).</param>
    /// <param name="culture">Culture for parsing percentage strings (default: Invariant).</param>
    public PercentageConverter(
        PercentageInputFormat format = PercentageInputFormat.Fraction,
        CultureInfo? culture = null)
    {
        _format = format;
        // A null culture falls back to invariant parsing, so "1.5" reads as one and a half and
        // "1,5" is not read that way.
        _culture = culture ?? CultureInfo.InvariantCulture;
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            // Any kind other than string or number, including null and booleans, yields null
            // rather than an error.
            decimal? raw = value.ValueKind switch
            {
                JsonValueKind.String => ParsePercentageString(value.GetString()),
                JsonValueKind.Number => value.GetDecimal(),
                _ => null
            };

            return Scale(raw);
        }
        catch
        {
            // Overflow from GetDecimal or from scaling turns into null, so callers see a missing
            // value, never an exception.
            return null;
        }
    }

    public object? Convert(string text)
    {
        try
        {
            return Scale(ParsePercentageString(text));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// With WholeNumber, "5%" and 5 both become 0.05; with Fraction, 0.05 stays 0.05, and "5%"
    /// also becomes 0.05, since a percent sign marks a whole-number percentage.
    /// </summary>
    private decimal? Scale(decimal? rawValue) => _format switch
    {
        PercentageInputFormat.Fraction => rawValue, // Already decimal
        PercentageInputFormat.WholeNumber => rawValue / 100m,
        _ => null
    };

    private decimal? ParsePercentageString(string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
            return null;

        // Strip % symbol and parse
        var cleaned = str.Replace("%", "").Trim();

        // NumberStyles.Any lets through currency symbols, thousands separators, exponents and
        // parentheses, so "(5)" parses as -5.
        if (!decimal.TryParse(cleaned, NumberStyles.Any, _culture, out var decimalValue))
            return null;

        // A percent sign marks a whole-number percentage, which Fraction does not rescale.
        return str.Contains('%') && _format == PercentageInputFormat.Fraction ? decimalValue / 100m : decimalValue;
    }
}
