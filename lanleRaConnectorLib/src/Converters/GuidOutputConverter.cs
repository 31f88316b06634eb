/*
 * Accepts any text Guid.TryParse recognises, such as braced or unhyphenated forms, and returns it
 * in the lowercase hyphenated form. Anything else becomes null, while CanConvert still reports
 * null input as acceptable.
 */
namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Validates and normalizes GUID/UUID strings.
    /// </summary>
    public class GuidOutputConverter : IOutputConverter
    {
        public object Convert(object value)
        {
            if (value == null)
                return null;

            var raw = value.ToString();
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            return System.Guid.TryParse(raw, out var guid)
                ? guid.ToString()
                : null;
        }

        public bool CanConvert(object value)
        {
            if (value == null)
                return true;

            return System.Guid.TryParse(value.ToString(), out _);
        }
    }
}
