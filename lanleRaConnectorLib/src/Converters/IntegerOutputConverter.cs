/*
 * Reads a value as culture-formatted text and returns it as a long, trying an exact integer parse
 * first and a decimal parse second.
 */
using System.Globalization;

namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Converts numeric/string values into long integers.
    /// </summary>
    public class IntegerOutputConverter : IOutputConverter
    {
        private readonly CultureInfo _culture;

        public IntegerOutputConverter(CultureInfo culture = null)
        {
            _culture = culture ?? CultureInfo.InvariantCulture;
        }

        public object Convert(object value)
        {
            if (value == null)
                return null;

            var raw = System.Convert.ToString(value, _culture);
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            if (long.TryParse(raw, NumberStyles.Any, _culture, out var number))
                return number;

            // Fractional text that the long parse rejects goes through decimal and is truncated
            // toward zero, so "12.7" gives 12 and "-12.7" gives -12. A value outside the long
            // range throws OverflowException on the cast.
            if (decimal.TryParse(raw, NumberStyles.Any, _culture, out var decimalValue))
                return (long)decimalValue;

            return null;
        }

        public bool CanConvert(object value)
        {
            if (value == null)
                return true;

            var raw = System.Convert.ToString(value, _culture);
            return long.TryParse(raw, NumberStyles.Any, _culture, out _)
                   || decimal.TryParse(raw, NumberStyles.Any, _culture, out _);
        }
    }
}
