/*
 * Join templates for a dialect. Format, Equality, And and Inner must be present; Left, Right and
 * Outer may be omitted and then stay null.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class JoinSyntax
{
    [JsonProperty(Required = Required.Always)] public required string Format { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Equality { get; set; }
    [JsonProperty(Required = Required.Always)] public required string And { get; set; }
    public string? Left { get; set; }
    public string? Right { get; set; }
    public string? Outer { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Inner { get; set; }
}
