using System.Globalization;
using Newtonsoft.Json.Linq;
using lanleRa.ConnectorLib.Converters;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// Shared contract of the action serializers: turns the action's input values into the
/// converted <c>(path, value)</c> pairs, so <see cref="BodySerializer"/> and
/// <see cref="FormSerializer"/> only decide about the output shape.
/// </summary>
internal static class ActionValues
{
    /// <summary>
    /// Converts the action's input values into <c>(path, value)</c> pairs.
    /// </summary>
    /// <param name="input">The action's input values.</param>
    /// <param name="fields">The action's declared fields.</param>
    /// <param name="options">The serializer options.</param>
    public static List<(string Path, object? Value)> Convert(JObject input, IEnumerable<ActionField> fields, ActionSerializerOptions options)
    {
        var result = new List<(string Path, object? Value)> { };
        var dateTimes = new Dictionary<string, (object? Date, object? Time, DateTimeMergeResult Result)>();

        foreach (var field in fields)
        {
            // A field the detector claims never goes through its own converter; only its merged
            // output field is written.
            var merge = options.DateTimeMerge?.Invoke(field.Field);
            if (merge != null)
            {
                var token = input[field.Field];
                // Empty tokens and whitespace-only text both count as a missing part, so a blank
                // time merges like an absent one.
                var raw = IsEmpty(token) ? null : GetRawValue(token!);
                if (IsBlank(raw)) { raw = null; }

                // The first part seen seeds the entry; whichever part comes later also replaces
                // Result, so the output options of the last matching field win.
                var current = dateTimes.GetValueOrDefault(merge.OutputField, (Date: null, Time: null, Result: merge))!;
                dateTimes[merge.OutputField] = merge.Part == DateTimePart.Date
                    ? current with { Date = raw, Result = merge }
                    : current with { Time = raw, Result = merge };

                continue;
            }

            // A per-field override beats the type default, even for types that would otherwise
            // fall back to the string converter.
            var converter = options.FieldOverrides.GetValueOrDefault(field.Field)
                            ?? GetConverter(field.FieldType, options.TypeDefaults);

            Add(result, field.Field, ConvertToken(input[field.Field], converter, field), options);
        }

        // Merged fields are added after all plain fields, so they come last in the output, in the
        // order their first part was seen.
        foreach (var (_, (date, time, merge)) in dateTimes)
        {
            var dateTimeScope = new DateOutputConverter(
                merge.OutputOptions?.Format ?? options.TypeDefaults.DateFormat,
                merge.OutputOptions?.CustomFormat ?? options.TypeDefaults.CustomDateFormat);
            // A missing date defaults to 0001-01-01 and a missing time to midnight; only both
            // missing yields null, which Add then drops or keeps.
            var merged = CombineDateTime(date, time, merge.OutputField);
            Add(result, merge.OutputField, merged is null ? null : dateTimeScope.Convert(merged.Value), options);
        }

        return result;
    }

    /// <summary>
    /// Resolves the output converter of a field type.
    /// </summary>
    /// <param name="fieldType">The field type.</param>
    /// <param name="defaults">The type defaults.</param>
    public static IOutputConverter GetConverter(FieldType fieldType, BodySerializerTypeDefaults defaults) => fieldType switch
    {
        FieldType.String => new StringOutputConverter(),
        FieldType.Color => new StringOutputConverter(),
        FieldType.File => new StringOutputConverter(),
        FieldType.Secret => new StringOutputConverter(),
        FieldType.Email => new StringOutputConverter(),
        FieldType.Password => new StringOutputConverter(),
        FieldType.Phone => new StringOutputConverter(),
        FieldType.Text => new StringOutputConverter(),
        FieldType.Url => new StringOutputConverter(),
        FieldType.Date or FieldType.DateTime => new DateOutputConverter(defaults.DateFormat, defaults.CustomDateFormat),
        FieldType.ComboBox => new StringOutputConverter(),
        FieldType.Number or FieldType.LongInt => new IntegerOutputConverter(defaults.Culture),
        FieldType.Decimal or FieldType.Double => new DecimalOutputConverter(defaults.DecimalPlaces, defaults.Culture),
        FieldType.Money => new DecimalOutputConverter(2, defaults.Culture),
        FieldType.Percentage => new DecimalOutputConverter(defaults.DecimalPlaces, defaults.Culture),
        FieldType.Boolean => new BooleanOutputConverter(defaults.BooleanFormat),
        FieldType.Guid => new GuidOutputConverter(),
        _ => new StringOutputConverter()
    };

    /// <summary>
    /// Adds a converted value; a <c>null</c> value is dropped unless null values are included.
    /// </summary>
    /// <param name="result">The serialized values.</param>
    /// <param name="path">The path of the field.</param>
    /// <param name="value">The converted value.</param>
    /// <param name="options">The serializer options.</param>
    private static void Add(List<(string Path, object? Value)> result, string path, object? value, ActionSerializerOptions options)
    {
        // Blank values reach here as null too, so NullHandling decides alike for missing, empty
        // and blank input.
        if (value != null || options.NullHandling == NullHandling.IncludeNull)
        {
            result.Add((path, value));
        }
    }

    /// <summary>
    /// Converts a token with the field's converter. An array becomes a flat scalar collection,
    /// skipping empty items; an array of containers or an object is rejected.
    /// </summary>
    /// <param name="token">The source token.</param>
    /// <param name="converter">The scalar output converter.</param>
    /// <param name="field">The action's field.</param>
    private static object? ConvertToken(JToken? token, IOutputConverter converter, ActionField field)
    {
        if (IsEmpty(token)) { return null; }

        if (token is JArray array)
        {
            // Nested containers are rejected before any item is converted, so one bad item fails
            // the whole field instead of being skipped.
            if (array.Any(t => t is JContainer)) { throw InvalidValue(field.Field, "a list of lists or objects can't be sent"); }

            // Items that convert to null are dropped by OfType, so ["", "x"] yields a single-item
            // list.
            var items = array.Where(t => !IsEmpty(t)).Select(t => ConvertScalar(t, converter, field)).OfType<object>().ToList();

            // An array whose items all drop out counts as empty, not as an empty list.
            return items.Count > 0 ? items : null;
        }

        if (token is JObject) { throw InvalidValue(field.Field, "an object can't be sent; map its properties to separate fields"); }

        return ConvertScalar(token, converter, field);
    }

    /// <summary>
    /// Converts a scalar and throws when it doesn't fit its converter: a blank value counts as
    /// empty, but a value that can't be converted fails instead of becoming <c>null</c>.
    /// </summary>
    /// <param name="token">The scalar token.</param>
    /// <param name="converter">The scalar output converter.</param>
    /// <param name="field">The action's field.</param>
    private static object? ConvertScalar(JToken token, IOutputConverter converter, ActionField field)
    {
        var raw = GetRawValue(token);
        var converted = converter.Convert(raw);

        // Null from the converter is accepted only for blank text or when the converter reports it
        // can convert; any other null is an error.
        if (converted is null && !IsBlank(raw) && !converter.CanConvert(raw))
        {
            throw InvalidValue(field.Field, $"'{token}' is not a valid {field.FieldType} value");
        }

        return converted;
    }

    /// <summary>
    /// Combines a date and a time of day into one offset in UTC: each part is a
    /// <see cref="DateTime"/>, a <see cref="DateTimeOffset"/>, a <see cref="TimeSpan"/> (time only)
    /// or their text form.
    /// </summary>
    /// <param name="date">The date part.</param>
    /// <param name="time">The time part.</param>
    /// <param name="outputField">The output field, for errors.</param>
    private static DateTimeOffset? CombineDateTime(object? date, object? time, string outputField)
    {
        if (date is null && time is null) { return null; }

        var fromDate = date switch
        {
            null => default,
            DateTime dateTime => DateOnly.FromDateTime(DateOutputConverter.ToUtc(dateTime)),
            DateTimeOffset dateTimeOffset => DateOnly.FromDateTime(dateTimeOffset.UtcDateTime),
            _ => DateOnly.TryParse(System.Convert.ToString(date, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, out var parsedDate)
                ? parsedDate
                : throw InvalidValue(outputField, $"'{date}' is not a valid date")
        };

        var fromTime = time switch
        {
            null => default,
            DateTime dateTime => TimeOnly.FromDateTime(DateOutputConverter.ToUtc(dateTime)),
            DateTimeOffset dateTimeOffset => TimeOnly.FromDateTime(dateTimeOffset.UtcDateTime),
            TimeSpan timeSpan => TimeOnly.FromTimeSpan(timeSpan),
            _ => TimeOnly.TryParse(System.Convert.ToString(time, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, out var parsedTime)
                ? parsedTime
                : throw InvalidValue(outputField, $"'{time}' is not a valid time")
        };

        // The result is always marked UTC with a zero offset, whatever the parts carried; e.g.
        // 2024-05-01 with 14:30 gives 2024-05-01T14:30:00+00:00.
        return new DateTimeOffset(fromDate.ToDateTime(fromTime), TimeSpan.Zero);
    }

    /// <summary>
    /// The exception of a value that can't be serialized.
    /// </summary>
    /// <param name="field">The field name.</param>
    /// <param name="reason">Why it can't be serialized.</param>
    private static ConnectorException InvalidValue(string field, string reason)
    {
        return new ConnectorException("Invalid value", $"{field}: {reason}.");
    }

    /// <summary>
    /// A raw value that's only blank (whitespace) text.
    /// </summary>
    private static bool IsBlank(object? raw) => raw is string text && string.IsNullOrWhiteSpace(text);

    /// <summary>
    /// Whether a value is undefined, <c>null</c>, an empty text or an empty array.
    /// </summary>
    /// <param name="value">The value.</param>
    private static bool IsEmpty(JToken? value) => value is null or { Type: JTokenType.Undefined or JTokenType.Null }
                                                  || (value.Type is JTokenType.String && string.IsNullOrEmpty(value.ToString()))
                                                  || (value is JArray array && array.Count == 0);

    /// <summary>
    /// The raw value of a scalar token.
    /// </summary>
    /// <param name="token">The scalar token.</param>
    private static object? GetRawValue(JToken token) => token.Type switch
    {
        JTokenType.String => token.Value<string>(),
        JTokenType.Integer => token.Value<long>(),
        JTokenType.Float => token.Value<decimal>(),
        JTokenType.Boolean => token.Value<bool>(),
        JTokenType.Date => ((JValue)token).Value,
        JTokenType.Guid => token.Value<Guid>(),
        JTokenType.TimeSpan => token.Value<TimeSpan>(),
        _ => token.ToString()
    };
}
