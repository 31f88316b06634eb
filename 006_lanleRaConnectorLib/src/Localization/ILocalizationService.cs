using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

/// <summary>
/// Flat label lookup from a single strings file.
/// </summary>
public interface ILocalizationService
{
    public JObject Strings { get; }

    public string Translate(params string[] keys);
}
