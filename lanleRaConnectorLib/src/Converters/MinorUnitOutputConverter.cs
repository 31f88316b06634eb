/*
 * Turns an amount in major units into a whole count of minor units by scaling it by ten to the
 * configured number of places (two by default) and rounding. Input that cannot be read gives null.
 */
using System.Globalization;

namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Converts major-unit values into minor units (cents/pence) as long integers.
    /// </summary>
    public class MinorUnitOutputConverter : IOutputConverter
    {
        private readonly int _decimalPlaces;
        private readonly CultureInfo _culture;

        public MinorUnitOutputConverter(int decimalPlaces = 2, CultureInfo culture = null)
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

            var factor = (decimal)System.Math.Pow(10, _decimalPlaces);
            // Midpoints round away from zero, so with two places "12.345" becomes 1234.5 and then
            // 1235, and "-0.005" becomes -1. A result beyond the long range throws
            // OverflowException.
            return (long)System.Math.Round(number * factor, MidpointRounding.AwayFromZero);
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
