/*
 * Reads Strings/en-US/connector.json under the content root once, at construction, and resolves
 * dotted keys by walking nested JSON objects.
 */
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

public class ConnectorLocalizationService : IConnectorLocalizationService
{
    public JObject Strings { get; }

    public ConnectorLocalizationService(IHostEnvironment env)
    {
        var filePath = System.IO.Path.Combine(env.ContentRootPath, "Strings", "en-US", "connector.json");
        Strings = JObject.Parse(File.ReadAllText(filePath));
    }

    public string Translate(params string[] keys)
    {
        var key = string.Join(".", keys);
        JToken? token = Strings;
        foreach (var part in key.Split('.'))
        {
            // A missing step or a non-string end returns the joined key. With {"a":{"b":"x"}},
            // Translate("a","b") gives "x"; with {"a":{"b":1}} it gives "a.b".
            if (token is not JObject obj || !obj.TryGetValue(part, out token))
                return key;
        }
        return token?.Type == JTokenType.String ? token.ToString() : key;
    }
}
