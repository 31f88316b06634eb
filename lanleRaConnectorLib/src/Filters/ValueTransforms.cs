using System;
using System.Globalization;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Factory methods that produce <see cref="Func{String, String}"/> transforms for use
/// with <see cref="MappingActions.TransformInput"/>. Each method returns a closure that
/// converts a source value string from one representation to another.
/// </summary>
public static class ValueTransforms
{
    /// <summary>
    /// Inputs without an offset are read as UTC and the result is kept in UTC, so output does not
    /// depend on the server time zone.
    /// </summary>
    private const DateTimeStyles Utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Returns a transform that formats a date string using the specified <paramref name="format"/> strategy.
    /// </summary>
    /// <param name="format">The output format to apply.</param>
    /// <param name="pattern">The .NET date format string used when <paramref name="format"/> is <see cref="DateFormat.Custom"/>. Defaults to <c>"yyyy-MM-dd"</c>.</param>
    public static Func<string, string?> Date(DateFormat format = DateFormat.Custom, string pattern = "yyyy-MM-dd")
        => value =>
        {
            // Empty input becomes null, while unparsable input is passed through unchanged.
            if (string.IsNullOrEmpty(value)) return null;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, Utc, out var parsed)) return value;
            return format switch
            {
                DateFormat.Iso8601      => parsed.ToString("o", CultureInfo.InvariantCulture),
                DateFormat.UnixSeconds  => ((long)(parsed.ToUniversalTime() - Epoch).TotalSeconds).ToString(),
                DateFormat.UnixMillis   => ((long)(parsed.ToUniversalTime() - Epoch).TotalMilliseconds).ToString(),
                DateFormat.Custom       => parsed.ToString(pattern, CultureInfo.InvariantCulture),
                _                       => value
            };
        };

    /// <summary>
    /// Returns a transform that converts a recognised truthy/falsy string to custom string representations.
    /// </summary>
    /// <param name="trueValue">The string emitted when the input is truthy. Defaults to <c>"true"</c>.</param>
    /// <param name="falseValue">The string emitted when the input is falsy. Defaults to <c>"false"</c>.</param>
    public static Func<string, string?> Boolean(string trueValue = "true", string falseValue = "false")
        => value =>
        {
            // Any input not in the truthy set, including null and empty, maps to falseValue.
            var isTrue = value?.ToLowerInvariant() is "1" or "true" or "yes" or "y";
            return isTrue ? trueValue : falseValue;
        };

    /// <summary>
    /// Returns a transform that rescales a currency amount to the representation expected by the target.
    /// </summary>
    /// <param name="format">Sets the input format: decimal or cents.</param>
    public static Func<string, string?> Currency(CurrencyInputFormat format = CurrencyInputFormat.Decimal)
        => value =>
        {
            if (string.IsNullOrEmpty(value)) return null;
            // Numbers that do not parse are returned as they are rather than rejected.
            if (!decimal.TryParse(value, CultureInfo.InvariantCulture, out var parsed))
                return value;
            // Cents truncates toward zero, so 12.345 becomes 1234 and -1.999 becomes -199.
            return format switch
            {
                CurrencyInputFormat.Decimal => parsed.ToString(CultureInfo.InvariantCulture),
                CurrencyInputFormat.Cents   => ((long)(parsed * 100)).ToString(),
                _                           => value
            };
        };

    /// <summary>
    /// Returns the value unchanged. Use as a placeholder when no transformation is needed.
    /// </summary>
    public static string Passthrough(string value) => value;

    /// <summary>
    /// Returns a transform that snaps a date string to the beginning of its UTC day (<c>00:00:00</c>).
    /// </summary>
    /// <param name="pattern">The .NET date format string used for the output. Defaults to <c>"s"</c> (<c>yyyy-MM-ddTHH:mm:ss</c>).</param>
    public static Func<string, string?> BeginOfDay(string pattern = "s")
        => value =>
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, Utc, out var parsed)) return value;
            return parsed.Date.ToString(pattern, CultureInfo.InvariantCulture);
        };

    /// <summary>
    /// Returns a transform that snaps a date string to the end of its UTC day (<c>23:59:59.9999999</c>).
    /// </summary>
    /// <param name="pattern">The .NET date format string used for the output. Defaults to <c>"s"</c> (<c>yyyy-MM-ddTHH:mm:ss</c>).</param>
    public static Func<string, string?> EndOfDay(string pattern = "s")
        => value =>
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, Utc, out var parsed)) return value;
            // One tick before the next midnight gives the last instant of the day, but the default
            // "s" pattern drops fractions, printing 23:59:59.
            return parsed.Date.AddDays(1).AddTicks(-1).ToString(pattern, CultureInfo.InvariantCulture);
        };
}
