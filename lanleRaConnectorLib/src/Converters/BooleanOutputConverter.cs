/*
 * Turns loosely typed values into booleans and renders them as a bool, "Yes"/"No" or 1/0,
 * according to the format chosen at construction. Convert and CanConvert share ParseBoolean, so
 * Convert can render exactly the values CanConvert accepts. Unrecognised input yields null rather
 * than an error.
 */
namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Converts provider boolean-like values to a boolean or a display string.
    /// </summary>
    public class BooleanOutputConverter : IOutputConverter
    {
        private readonly BooleanOutputFormat _format;

        public BooleanOutputConverter(BooleanOutputFormat format = BooleanOutputFormat.TrueFalse)
        {
            _format = format;
        }

        public object Convert(object value)
        {
            var boolValue = ParseBoolean(value);
            if (!boolValue.HasValue)
                return null;

            return _format switch
            {
                BooleanOutputFormat.TrueFalse => boolValue.Value,
                BooleanOutputFormat.YesNo => boolValue.Value ? "Yes" : "No",
                BooleanOutputFormat.OneZero => boolValue.Value ? 1 : 0,
                _ => boolValue.Value
            };
        }

        public bool CanConvert(object value)
        {
            return ParseBoolean(value).HasValue;
        }

        private static bool? ParseBoolean(object value)
        {
            if (value == null)
                return null;

            var raw = value.ToString();
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            var normalized = raw.Trim().ToLowerInvariant();

            // Matching runs on the value's ToString after trimming and lower-casing, so " Y " or
            // "YES" become true and "0" becomes false. Any other text, such as "2", gives null.
            return normalized switch
            {
                "true" or "yes" or "1" or "y" => true,
                "false" or "no" or "0" or "n" => false,
                _ when bool.TryParse(raw, out var b) => b,
                _ => null
            };
        }
    }
}
