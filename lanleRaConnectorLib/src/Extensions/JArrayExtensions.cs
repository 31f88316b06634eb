/*
 * Joins JSON array contents into one comma-separated string of distinct, sorted values, built from
 * whole items or from one named property per object.
 */
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Extensions;

public static class JArrayExtensions
{
    /// <summary>
    /// A null array gives an empty string here, while the property overload gives null.
    /// </summary>
    public static string ToCsv(this JArray? data)
        => data?.Select(item => item.ToString()).ToCsv() ?? string.Empty;

    public static string? ToCsv(this JArray? data, string property)
    {
        if (data == null)
        {
            return null;
        }

        List<string> output = new List<string>();
        foreach (JObject item in data.OfType<JObject>())
        {
            // Items that are not objects are skipped, and so are objects where the property is
            // missing or JSON null.
            if (item.TryGetValue(property, out JToken? value) && value.Type != JTokenType.Null)
            {
                output.Add(value.ToString());
            }
        }

        return output.ToCsv();
    }

    private static string ToCsv(this IEnumerable<string> data)
    {
        // Duplicates are dropped before sorting, so ["b","a","b"] gives "a, b".
        return string.Join(", ", data.Distinct().Order());
    }
}
