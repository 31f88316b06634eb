/*
 * List templates for a dialect; both Item and Case must be present.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class ListSyntax
{
    [JsonProperty(Required = Required.Always)] public required string Item { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Case { get; set; }
}
