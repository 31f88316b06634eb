/*
 * Contract for the connector-wide string table and its dotted-key lookup.
 */
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Localization;

public interface IConnectorLocalizationService
{
    JObject Strings { get; }
    string Translate(params string[] keys);
}
