/*
 * Where-clause templates for a dialect, read with Newtonsoft.Json. Format, the And and Or joiners,
 * ValueSeparator and every single-operator template must be present and non-null. The escape
 * settings and the OneOf text-matching variants are optional and stay null when omitted. Code
 * using this type therefore has to check those optional members before use.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class WhereSyntax
{
    [JsonProperty(Required = Required.Always)] public required string Format { get; set; }
    [JsonProperty(Required = Required.Always)] public required string And { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Or { get; set; }
    /// <summary>
    /// Unlike EscapeSyntax, where Quote and Wildcards are required, both escape members here are
    /// optional.
    /// </summary>
    public string? EscapeQuote { get; set; }
    public Dictionary<string, string>? EscapeWildcards { get; set; }
    [JsonProperty(Required = Required.Always)] public required string ValueSeparator { get; set; }
    /// <summary>
    /// Null tests, the six comparisons, Between, OneOf and their negations are all required.
    /// </summary>
    [JsonProperty(Required = Required.Always)] public required string IsNull { get; set; }
    [JsonProperty(Required = Required.Always)] public required string IsNotNull { get; set; }
    [JsonProperty(Required = Required.Always)] public required string IsEqual { get; set; }
    [JsonProperty(Required = Required.Always)] public required string DoesNotEqual { get; set; }
    [JsonProperty(Required = Required.Always)] public required string GreaterThan { get; set; }
    [JsonProperty(Required = Required.Always)] public required string LessThan { get; set; }
    [JsonProperty(Required = Required.Always)] public required string GreaterThanEquals { get; set; }
    [JsonProperty(Required = Required.Always)] public required string LessThanEquals { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Between { get; set; }
    [JsonProperty(Required = Required.Always)] public required string OneOf { get; set; }
    [JsonProperty(Required = Required.Always)] public required string NotBetween { get; set; }
    [JsonProperty(Required = Required.Always)] public required string NotOneOf { get; set; }
    /// <summary>
    /// The six text-matching templates, positive and negated, are required as well.
    /// </summary>
    [JsonProperty(Required = Required.Always)] public required string Contains { get; set; }
    [JsonProperty(Required = Required.Always)] public required string StartsWith { get; set; }
    [JsonProperty(Required = Required.Always)] public required string EndsWith { get; set; }
    [JsonProperty(Required = Required.Always)] public required string NotContains { get; set; }
    [JsonProperty(Required = Required.Always)] public required string NotStartsWith { get; set; }
    [JsonProperty(Required = Required.Always)] public required string NotEndsWith { get; set; }
    /// <summary>
    /// The OneOf forms of the text matchers are optional, so a dialect can supply single-value
    /// matching without them.
    /// </summary>
    public string? ContainsOneOf { get; set; }
    public string? StartsWithOneOf { get; set; }
    public string? EndsWithOneOf { get; set; }
    public string? NotContainsOneOf { get; set; }
    public string? NotStartsWithOneOf { get; set; }
    public string? NotEndsWithOneOf { get; set; }
}
