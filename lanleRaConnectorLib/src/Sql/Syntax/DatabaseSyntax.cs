/*
 * Deserialization target for one database dialect's SQL text templates, read with Newtonsoft.Json.
 * Members marked Required.Always must be present and non-null in the JSON or deserialization
 * throws. The C# required modifier also forces them in object initializers. Every other member is
 * left null when absent, so consuming code has to handle a dialect that omits it.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class DatabaseSyntax
{
    /// <summary>
    /// Name is the one identifying member that is always required.
    /// </summary>
    [JsonProperty(Required = Required.Always)] public required string Name { get; set; }
    public string? ConnectionStringFormat { get; set; }
    public string? TokenConnectionStringFormat { get; set; }
    public string? GetTableSql { get; set; }
    public string? GetTableWithSchemaSql { get; set; }
    public string? GetTableOnlySql { get; set; }
    public string? GetTableOnlyWithSchemaSql { get; set; }
    public string? GetViewOnlySql { get; set; }
    public string? GetViewOnlyWithSchemaSql { get; set; }
    public string? GetFieldSql { get; set; }
    public string? GetFieldWithSchemaSql { get; set; }
    public string? DefaultPort { get; set; }
    public string? PortFormat { get; set; }
    [JsonProperty(Required = Required.Always)] public required string SelectQueryFormat { get; set; }
    [JsonProperty(Required = Required.Always)] public required string FieldFormat { get; set; }
    [JsonProperty(Required = Required.Always)] public required string FieldFormatTable { get; set; }
    public string? FieldFormatServer { get; set; }
    [JsonProperty(Required = Required.Always)] public required string AllFields { get; set; }
    [JsonProperty(Required = Required.Always)] public required string Alias { get; set; }
    public string? TableAlias { get; set; }
    public string? ScriptFormat { get; set; }
    public string? ScriptAlias { get; set; }
    [JsonProperty(Required = Required.Always)] public required string TableFormat { get; set; }
    public string? ServerFormat { get; set; }
    public string? SchemaFormat { get; set; }
    public string? TopN { get; set; }
    /// <summary>
    /// A char, so the JSON value must be a single-character string.
    /// </summary>
    [JsonProperty(Required = Required.Always)] public required char FieldSeparator { get; set; }
    [JsonProperty(Required = Required.Always)] public required string TrueValue { get; set; }
    [JsonProperty(Required = Required.Always)] public required string FalseValue { get; set; }
    public string? YesNoFormat { get; set; }
    public string? SubstringFormat { get; set; }
    public string? DistinctFormat { get; set; }
    /// <summary>
    /// OrderBy, Where and Escape are required nested sections whose own required members are
    /// checked the same way.
    /// </summary>
    [JsonProperty(Required = Required.Always)] public required OrderBySyntax OrderBy { get; set; }
    /// <summary>
    /// Join, Date, TimeSpan and List are optional sections; a dialect without them deserializes
    /// them as null.
    /// </summary>
    public JoinSyntax? Join { get; set; }
    [JsonProperty(Required = Required.Always)] public required WhereSyntax Where { get; set; }
    public DateSyntax? Date { get; set; }
    public TimeSpanSyntax? TimeSpan { get; set; }
    public ListSyntax? List { get; set; }
    [JsonProperty(Required = Required.Always)] public required EscapeSyntax Escape { get; set; }
    public string? ValidateScript { get; set; }
    /// <summary>
    /// Optional map from string to string; null, not empty, when the JSON omits it.
    /// </summary>
    public Dictionary<string, string>? FieldTypes { get; set; }
}
