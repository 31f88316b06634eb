/*
 * Normalises dates that arrive as DateTimeOffset, DateTime or text into one DateTimeOffset. It
 * then renders that as an ISO round-trip string, a plain date, Unix seconds or milliseconds, or a
 * custom pattern. Parse does the reading for both Convert and CanConvert, and ToUtc decides how a
 * DateTime without an offset is placed in time.
 */
using System.Globalization;

namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Converts DateTime/date-string values into normalized date output.
    /// </summary>
    public class DateOutputConverter : IOutputConverter
    {
        private readonly DateOutputFormat _format;
        private readonly string _customFormat;

        public DateOutputConverter(DateOutputFormat format = DateOutputFormat.Iso8601, string customFormat = null)
        {
            _format = format;
            _customFormat = customFormat;
        }

        public object Convert(object value)
        {
            var date = Parse(value);
            if (!date.HasValue)
                return null;

            var dateValue = date.Value;

            return _format switch
            {
                DateOutputFormat.Iso8601 => dateValue.ToString("O", CultureInfo.InvariantCulture),
                DateOutputFormat.DateOnly => dateValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                DateOutputFormat.EpochSeconds => dateValue.ToUnixTimeSeconds(),
                DateOutputFormat.EpochMilliseconds => dateValue.ToUnixTimeMilliseconds(),
                DateOutputFormat.Custom => dateValue.ToString(_customFormat ?? "yyyy-MM-dd", CultureInfo.InvariantCulture),
                _ => dateValue.ToString("O", CultureInfo.InvariantCulture)
            };
        }

        public bool CanConvert(object value)
        {
            // Null counts as convertible here even though Convert returns null for it. Text that
            // cannot be parsed returns false.
            return value == null || Parse(value).HasValue;
        }

        private static DateTimeOffset? Parse(object value)
        {
            if (value == null)
                return null;

            if (value is DateTimeOffset dto)
                return dto;

            if (value is DateTime dt)
                return new DateTimeOffset(ToUtc(dt));

            var raw = System.Convert.ToString(value, CultureInfo.InvariantCulture);

            if (string.IsNullOrWhiteSpace(raw))
                return null;

            // AssumeUniversal makes text with no offset mean UTC, while text with an explicit
            // offset keeps it.
            if (!DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed))
                return null;

            return parsed;
        }

        /// <summary>
        /// Unspecified kind is taken as already UTC rather than local time, so the same wall-clock
        /// value gives the same instant on any machine. Only Local values are shifted.
        /// </summary>
        internal static DateTime ToUtc(DateTime value)
        {
            return value.Kind switch
            {
                DateTimeKind.Unspecified => DateTime.SpecifyKind(value, DateTimeKind.Utc),
                DateTimeKind.Local => value.ToUniversalTime(),
                _ => value
            };
        }
    }
}
