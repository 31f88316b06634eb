/*
 * Converts a JSON value or raw text into a UTC DateTimeOffset according to one configured
 * DateFormat, returning null rather than throwing when the input cannot be read. Both Convert
 * overloads send text through ParseText and pass every parsed value through NullIfExcluded. JSON
 * numbers are read as epochs only for the two Unix formats.
 */
using System.Text.Json;
using System.Globalization;

using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class DateConverter : ITypeConverter
{
    private readonly DateFormat        _format;
    private readonly string?           _pattern;
    private readonly Func<DateTimeOffset, bool>? _nullWhen;

    /// <summary>
    /// Text without an offset is taken as UTC, and text with an offset is shifted to UTC; for
    /// example, a time given at +02:00 comes back two hours earlier with a zero offset.
    /// </summary>
    private const DateTimeStyles Utc = DateTimeStyles.AdjustToUniversal
                                     | DateTimeStyles.AssumeUniversal;

    /// <summary>
    /// The pattern is read only by the Custom format, which falls back to yyyy-MM-dd when it is
    /// null.
    /// </summary>
    public DateConverter(DateFormat? format = null, string? pattern = null,
                        Func<DateTimeOffset, bool>? nullWhen = null)
    {
        this._pattern = pattern;
        this._nullWhen = nullWhen;
        // When no format is given, the default is Iso8601.
        _format  = format.GetValueOrDefault(DateFormat.Iso8601);
    }

    public object? Convert(JsonElement value)
    {
        try
        {
            // A number under a non-Unix format matches none of the guarded arms and gives null. A
            // string under a Unix format reaches ParseText, which reads it as a long epoch.
            DateTimeOffset? result = _format switch
            {
                DateFormat.UnixSeconds when
                    value.ValueKind == JsonValueKind.Number =>
                    DateTimeOffset.FromUnixTimeSeconds(value.GetInt64()),

                DateFormat.UnixMilliseconds when
                    value.ValueKind == JsonValueKind.Number =>
                    DateTimeOffset.FromUnixTimeMilliseconds(value.GetInt64()),

                _ when value.ValueKind == JsonValueKind.String =>
                    ParseText(value.GetString()),

                _ => null,
            };
            // The exclusion predicate runs after parsing and applies to every input path.
            return NullIfExcluded(result);
        }
        catch
        {
            // Out-of-range epochs and unparsable text throw inside the parse calls; all of these
            // give null.
            return null;
        }
    }

    public object? Convert(string? text)
    {
        try
        {
            return NullIfExcluded(ParseText(text));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null text throws in the Parse and ParseExact arms, and the callers catch that; for the Unix
    /// arms TryParse simply fails and gives null. CompactDate tries a general parse before the
    /// exact yyyyMMdd form.
    /// </summary>
    private DateTimeOffset? ParseText(string? str) => _format switch
    {
        DateFormat.Iso8601 => DateTimeOffset.Parse(str!, CultureInfo.InvariantCulture, Utc),
        DateFormat.CompactDate => DateTimeOffset.TryParse(str, CultureInfo.InvariantCulture, Utc, out var any) ? any : DateTimeOffset.ParseExact(str!, "yyyyMMdd", CultureInfo.InvariantCulture, Utc),
        DateFormat.UnixSeconds => long.TryParse(str, out var epoch)
            ? DateTimeOffset.FromUnixTimeSeconds(epoch) : null,
        DateFormat.UnixMilliseconds => long.TryParse(str, out var epochMs)
            ? DateTimeOffset.FromUnixTimeMilliseconds(epochMs) : null,
        DateFormat.Custom => DateTimeOffset.ParseExact(str!, _pattern ?? "yyyy-MM-dd", CultureInfo.InvariantCulture, Utc),
        _ => null
    };

    /// A value matching the caller-supplied exclusion predicate converts to
    /// null. Exclusion only, never substitution.
    private DateTimeOffset? NullIfExcluded(DateTimeOffset? result)
        => result.HasValue && (_nullWhen?.Invoke(result.Value) ?? false) ? null : result;
}
