/*
 * Two lookup contracts: a flat table translated by key parts, and a per-type variant that reports
 * its file name and whether strings loaded.
 */
using lanleRa.ConnectorLib.Routing;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

public interface ILocalizationService
{
    public JObject Strings { get; }

    public string Translate(params string[] keys);
}

public interface ILocalizationService<T>
{
    string? EntityName { get; }
    bool IsEnabled { get; }
    string GetLabel(params string[] keys);
}
