/*
 * Checks for and lists the property names of a JSON object that begin with a given prefix.
 */
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Extensions;

public static class JObjectExtensions
{
    public static bool ContainsKeyThatStartsWith(this JObject data, string value)
    {
        // Uses the culture-sensitive StartsWith overload, and the match is case-sensitive.
        return data.Properties().Any(property => property.Name.StartsWith(value));
    }

    public static List<string> KeysThatStartsWith(this JObject data, string value)
    {
        return data.Properties().Where(property => property.Name.StartsWith(value)).Select(property => property.Name).ToList();
    }
}
