/*
 * Escaping settings for a dialect: Quote and the Wildcards map must be present, while EndBracket
 * and EscapeClause are null when omitted.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class EscapeSyntax
{
    [JsonProperty(Required = Required.Always)] public required string Quote { get; set; }
    [JsonProperty(Required = Required.Always)] public required Dictionary<string, string> Wildcards { get; set; }
    public string? EndBracket { get; set; }
    public string? EscapeClause { get; set; }
}
