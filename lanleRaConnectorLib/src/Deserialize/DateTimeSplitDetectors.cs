using lanleRa.ConnectorLib.ActionSerializer;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Deserialize;

/// <summary>
/// Convenience factories for date/time split detectors.
/// </summary>
public static class DateTimeSplitDetectors
{
    /// <summary>
    /// Detects date/time split pairs by field-name suffix.
    /// </summary>
    /// <param name="dateSuffix">
    /// Suffix used by the date field of a split pair. Defaults to
    /// <c>".date"</c> for naming like <c>shipped.date</c> / <c>shipped.time</c>.
    /// </param>
    /// <param name="timeSuffix">
    /// Suffix used by the time field of a split pair. Defaults to
    /// <c>".time"</c>.
    /// </param>
    public static Func<string, DateTimeSplitResult?> Suffix(
        string dateSuffix = ".date",
        string timeSuffix = ".time",
        DateFormat inputFormat = DateFormat.CompactDate,
        string? inputPattern = null)
    {
        // One options instance is shared by every result the detector returns.
        DateTimeInputOptions inputOptions = new()
        {
            Format = inputFormat,
            Pattern = inputPattern
        };
        
        return fieldName =>
        {
            // The date suffix is checked first, so a name that matches both suffixes is treated as
            // the date part.
            if (fieldName.EndsWith(dateSuffix))
            {
                // The source path has the suffix removed, so "shipped.date" gives "shipped" and
                // both halves of a pair share one key.
                return new DateTimeSplitResult(
                    DateTimePart.Date,
                    fieldName[..^dateSuffix.Length],
                    inputOptions);
            }
            if (fieldName.EndsWith(timeSuffix))
            {
                return new DateTimeSplitResult(
                    DateTimePart.Time,
                    fieldName[..^timeSuffix.Length],
                    inputOptions);
            }


            return null;
        };
    }

    /// <summary>
    /// Detects date/time split pairs by field-name prefix.
    /// </summary>
    public static Func<string, DateTimeSplitResult?> Prefix(
        string datePrefix = "date.",
        string timePrefix = "time.",
        DateFormat inputFormat = DateFormat.CompactDate,
        string? inputPattern = null)
    {
        DateTimeInputOptions inputOptions = new()
        {
            Format = inputFormat,
            Pattern = inputPattern
        };
        
        return fieldName =>
        {
            // Unlike Suffix, the full field name is kept as the source path, so "date.x" and
            // "time.x" do not share a key.
            if (fieldName.StartsWith(datePrefix))
            {
                return new DateTimeSplitResult(
                    DateTimePart.Date,
                    fieldName,
                    inputOptions);
            }
            if (fieldName.StartsWith(timePrefix))
            {
                return new DateTimeSplitResult(
                    DateTimePart.Time,
                    fieldName,
                    inputOptions);
            }

            // Names that match neither prefix are not part of a split pair.
            return null;
        };
    }
}
