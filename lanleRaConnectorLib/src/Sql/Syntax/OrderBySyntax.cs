/*
 * Order-by templates for a dialect. Format, ItemFormat, Ascending and Descending must all be
 * present, or deserialization throws.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class OrderBySyntax
{
    [JsonProperty(Required = Required.Always)] public required string Format { get; set; }
    [JsonProperty(Required = Required.Always)] public required string ItemFormat { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Ascending { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Descending { get; set; }
}
