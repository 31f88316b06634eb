using lanleRa.ConnectorLib.Converters;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// Which part of a merged date and time one field holds.
/// </summary>
public enum DateTimePart
{
    /// <summary>
    /// The date part.
    /// </summary>
    Date,

    /// <summary>
    /// The time-of-day part.
    /// </summary>
    Time
}

/// <summary>
/// The output format of a merged date time field.
/// </summary>
public class DateTimeOutputOptions
{
    /// <summary>
    /// The date output format.
    /// </summary>
    public DateOutputFormat Format { get; init; }

    /// <summary>
    /// The custom format text.
    /// </summary>
    public string? CustomFormat { get; init; }
}

/// <summary>
/// The part and the output field of one field that is merged into a date time output field.
/// <c>OutputOptions</c> overrides the global date format for the field.
/// </summary>
/// <param name="Part">The part this field holds.</param>
/// <param name="OutputField">The output field (the name without its suffix or prefix).</param>
/// <param name="OutputOptions">The output format of the field, overriding the global one.</param>
public record DateTimeMergeResult(DateTimePart Part, string OutputField, DateTimeOutputOptions? OutputOptions = null);

/// <summary>
/// Detectors the action serializers plug into their conversion options.
/// </summary>
public static class DateTimeMergeDetectors
{
    /// <summary>
    /// Detects the date and time parts of the fields ending with a suffix, by
    /// default <c>.date</c> and <c>.time</c>.
    /// </summary>
    /// <param name="dateSuffix">The date field suffix.</param>
    /// <param name="timeSuffix">The time field suffix.</param>
    /// <param name="outputOptions">The output format applied to every detected date time.</param>
    public static Func<string, DateTimeMergeResult?> Suffix(string dateSuffix = ".date", string timeSuffix = ".time", DateTimeOutputOptions? outputOptions = null)
    {
        // The date suffix is tested first, so a name ending with both suffixes is treated as a
        // date part.
        return fieldName =>
        {
            // Stripping the suffix gives the output field: "start.date" merges into "start".
            // EndsWith here uses the current culture.
            if (fieldName.EndsWith(dateSuffix)) { return new DateTimeMergeResult(DateTimePart.Date, fieldName[..^dateSuffix.Length], outputOptions); }

            if (fieldName.EndsWith(timeSuffix)) { return new DateTimeMergeResult(DateTimePart.Time, fieldName[..^timeSuffix.Length], outputOptions); }

            return null;
        };
    }

    /// <summary>
    /// Detects the date and time parts of the fields starting with a prefix,
    /// by default <c>date.</c> and <c>time.</c>.
    /// </summary>
    /// <param name="datePrefix">The date field prefix.</param>
    /// <param name="timePrefix">The time field prefix.</param>
    /// <param name="outputOptions">The output format applied to every detected date time.</param>
    public static Func<string, DateTimeMergeResult?> Prefix(string datePrefix = "date.", string timePrefix = "time.", DateTimeOutputOptions? outputOptions = null)
    {
        return fieldName =>
        {
            // A name equal to the prefix alone yields an empty output field name.
            if (fieldName.StartsWith(datePrefix)) { return new DateTimeMergeResult(DateTimePart.Date, fieldName[datePrefix.Length..], outputOptions); }

            if (fieldName.StartsWith(timePrefix)) { return new DateTimeMergeResult(DateTimePart.Time, fieldName[timePrefix.Length..], outputOptions); }

            return null;
        };
    }
}
