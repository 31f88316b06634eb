using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

public static class Translation
{
    /// <summary>
    /// Returned when the path resolves to nothing, null or whitespace.
    /// </summary>
    public const string MissingString = "#string missing#";
    public const string ErrorString = "#error#";

    /// <summary>
    /// Translate method with a JSON path string.
    /// e.g. JObject.Parse("{\"name\": \"Sample\"}").Translate("name");
    /// or JObject.Parse("{\"details\": {\"name\": \"Sample\" }}").Translate("details.name");
    /// </summary>
    public static string Translate(this JObject strings, string path)
    {
        try
        {
            var result = (string?)strings.SelectToken(path);
            return string.IsNullOrWhiteSpace(result)
                ? MissingString
                : result;
        }
        catch (Exception e)
        {
            // A bad path or a non-string token reports the exception message instead of throwing.
            return $"{ErrorString} - {e.Message}";
        }
    }

    /// <summary>
    /// Translate method with an array parameter for JSON path.
    /// e.g to do JObject.Parse("{\"details\": {\"name\": \"Sample\" }}").Translate("details.name);
    /// you would do JObject.Parse("{\"details\": {\"name\": \"Sample\" }}").Translate("details", "name");
    /// </summary>
    /// <param name="strings">The JObject to search</param>
    /// <param name="paths">Property path(s) to search, joined by .</param>
    public static string Translate(this JObject strings, params string[] paths)
    {
        var path = string.Join(".", paths);
        return Translate(strings, path);
    }
}
