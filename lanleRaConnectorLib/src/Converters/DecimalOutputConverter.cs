/*
 * Reads a value as text in the configured culture, invariant by default, and returns it as a
 * decimal rounded to a fixed number of places. It returns null when the value cannot be read.
 */
using System.Globalization;

namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Rounds numeric values to a fixed number of decimal places.
    /// </summary>
    public class DecimalOutputConverter : IOutputConverter
    {
        private readonly int _decimalPlaces;
        private readonly CultureInfo _culture;

        public DecimalOutputConverter(int decimalPlaces = 2, CultureInfo culture = null)
        {
            _decimalPlaces = decimalPlaces;
            _culture = culture ?? CultureInfo.InvariantCulture;
        }

        public object Convert(object value)
        {
            if (value == null)
                return null;

            var raw = System.Convert.ToString(value, _culture);
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            if (!decimal.TryParse(raw, NumberStyles.Any, _culture, out var number))
                return null;

            // decimal.Round uses banker's rounding, so with two places 2.345 becomes 2.34 and
            // 2.355 becomes 2.36. A place count outside 0 to 28 throws.
            return decimal.Round(number, _decimalPlaces);
        }

        public bool CanConvert(object value)
        {
            if (value == null)
                return true;

            var raw = System.Convert.ToString(value, _culture);
            return decimal.TryParse(raw, NumberStyles.Any, _culture, out _);
        }
    }
}
