/*
 * Reads Strings/en-US.json under the content root at construction and resolves key parts through
 * the Translation extension.
 */
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

public class FlatFileLocalizationService : ILocalizationService
{
    public JObject Strings { get; }

    public FlatFileLocalizationService(IHostEnvironment env)
    {
        var filePath = System.IO.Path.Combine(env.ContentRootPath, "Strings", "en-US.json");
        Strings = JObject.Parse(File.ReadAllText(filePath));
    }

    public string Translate(params string[] keys)
    {
        // A missing or blank entry yields the "#string missing#" marker, not the key.
        return Strings.Translate(keys);
    }
}
