/*
 * Builds a reusable row reader once and then applies it to any number of JSON inputs. The
 * constructor resolves every query field and additional field to three things: an output column
 * name, a source location (a relative path or an absolute JsonPath) and a converter. It compiles
 * the locations into a flattening table and keeps the converters keyed by output name. Each
 * Deserialize call flattens the document with that table, then passes the flat rows through
 * JsonTyper with the same converters, so both stored fields must agree on column names. Overloads
 * that parse their own input collect all rows before the parsed document is disposed.
 */
using lanleRa.ConnectorLib.ActionSerializer;
using System.Text.Json;
using lanleRa.Microservice.Shared.Query;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;
using lanleRa.ConnectorLib.Deserialize.JsonTyper;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

namespace lanleRa.ConnectorLib.Deserialize;

/// <summary>
/// Deserializes a JSON document into rows described by a flat array of <c>QueryFieldModel</c>.
/// Each field is routed into the flatten + type pipeline by its entry in
/// <c>JsonPathOverrides</c> (absolute — overrides the source-array prefix) or, when that
/// is absent, its path relative to <c>sourceArray</c>.
/// </summary>
public class JsonDeserializer
{
    /// <summary>
    /// Compiled once in the constructor and shared read-only by every Deserialize call.
    /// </summary>
    private readonly JsonFlattenerCompiledTable _compiledTable;
    /// <summary>
    /// Maps each output column name to its converter. JsonTyper loops over this map to build each
    /// row, so its keys decide which columns appear.
    /// </summary>
    private readonly Dictionary<string, ITypeConverter> _converters;

    public JsonDeserializer(
        string sourceArray,
        IEnumerable<QueryFieldModel> fields,
        JsonDeserializerOptions? options = null)
    {
        options ??= new JsonDeserializerOptions();
        var typeDefaults = options.TypeDefaults ?? new JsonDeserializerTypeDefaults();

        var fieldOverrides = options.FieldOverrides ?? new Dictionary<string, ITypeConverter>();
        var jsonPathOverrides = options.JsonPathOverrides ?? new Dictionary<string, string>();
        var calculatedColumns = options.CalculatedColumns
            ?? new Dictionary<string, Func<JsonElement, object?>>();

        // Query fields are resolved first so that their output names can shadow additional fields
        // below.
        var queryFields = fields
            .Select(f => MapQueryField(f, options, typeDefaults, fieldOverrides, jsonPathOverrides, calculatedColumns))
            .ToList();

        var queryOutputNames = queryFields.Select(f => f.OutputName).ToHashSet();
        // An additional field whose output name matches a query field's is dropped, so the query
        // field wins. Duplicate output names within either list reach ToDictionary below and make
        // it throw.
        var additionalFields = (options.AdditionalFields ?? new List<AdditionalFieldDefinition>())
            .Select(af => MapAdditionalField(af, options, typeDefaults))
            .Where(f => !queryOutputNames.Contains(f.OutputName));

        var allFields = queryFields.Concat(additionalFields).ToList();

        var table = new TableDefinition
        {
            SourceArray = sourceArray,
            Fields = allFields.Select(f =>
            {
                var field = new FieldDefinition { Name = f.OutputName };
                // JsonPath is already complete and absolute; never let the
                // source-array prefix leak in.
                if (f.JsonPath != null)
                    field.JsonPath = f.JsonPath;
                else
                    field.Path = f.Path;
                return field;
            }).ToList(),
        };

        _compiledTable = JsonFlattener.JsonFlattener.Compile(table);
        // The keys must be the same OutputName values given to the table above, because JsonTyper
        // looks up flattened values by that name.
        _converters = allFields.ToDictionary(f => f.OutputName, f => f.Converter);
    }

    private static DeserializerField MapQueryField(
        QueryFieldModel field,
        JsonDeserializerOptions options,
        JsonDeserializerTypeDefaults typeDefaults,
        Dictionary<string, ITypeConverter> fieldOverrides,
        Dictionary<string, string> jsonPathOverrides,
        Dictionary<string, Func<JsonElement, object?>> calculatedColumns)
    {
        // Lookups use different keys. Calculated columns and JsonPath overrides use the source
        // name, while converter overrides use the output name. For example, Name "created" with
        // Alias "createdAt" and UseAlias set needs FieldOverrides["createdAt"] but
        // CalculatedColumns["created"].
        var outputName = GetOutputName(field.Name, field.Alias, options.UseAlias);

        // Calculated columns bypass the converter pipeline entirely: the
        // CalculatedConverter runs the caller's function against the whole
        // source item.
        ITypeConverter converter;
        // A calculated column takes precedence over a converter override and is never wrapped for
        // date/time splitting.
        if (calculatedColumns.TryGetValue(field.Name, out var calc))
        {
            converter = new CalculatedConverter(calc);
        }
        else if (fieldOverrides.TryGetValue(outputName, out var overrideConverter))
        {
            converter = WrapWithDateTimeSplitIfNeeded(overrideConverter, field.Name, options);
        }
        else
        {
            var baseConverter = TypeConverterFactory.DefaultConverterFor(field, typeDefaults);
            converter = WrapWithDateTimeSplitIfNeeded(baseConverter, field.Name, options);
        }

        // A JsonPath override replaces the relative path entirely, so Path is left null and the
        // table builder uses only JsonPath.
        jsonPathOverrides.TryGetValue(field.Name, out var jsonPathOverride);

        return new DeserializerField
        {
            Name = field.Name,
            OutputName = outputName,
            Path = jsonPathOverrides.ContainsKey(field.Name) ? null : GetFieldPath(field.Name, options),
            JsonPath = jsonPathOverride,
            Converter = converter,
        };
    }

    private static DeserializerField MapAdditionalField(
        AdditionalFieldDefinition field,
        JsonDeserializerOptions options,
        JsonDeserializerTypeDefaults typeDefaults)
    {
        var outputName = GetOutputName(field.Name, field.Alias, options.UseAlias);
        // Without an explicit converter, an additional field is read as a string.
        var converter = field.Converter
            ?? new StringConverter(typeDefaults.ArrayToString);

        return new DeserializerField
        {
            Name = field.Name,
            OutputName = outputName,
            Path = field.JsonPath != null
                ? null
                : GetFieldPath(field.Path ?? field.Name, options),
            JsonPath = field.JsonPath,
            Converter = converter,
        };
    }

    public IEnumerable<Dictionary<string, object?>> Deserialize(
        Newtonsoft.Json.Linq.JObject json)
    {
        // Newtonsoft input is re-serialized compactly and parsed with System.Text.Json, which the
        // flattener needs. The using disposes doc on return, so Materialize must enumerate every
        // row first.
        using var doc = JsonDocument.Parse(json.ToString(Newtonsoft.Json.Formatting.None));
        return Materialize(doc);
    }

    public IEnumerable<Dictionary<string, object?>> Deserialize(
        Newtonsoft.Json.Linq.JArray json)
    {
        using var doc = JsonDocument.Parse(json.ToString(Newtonsoft.Json.Formatting.None));
        return Materialize(doc);
    }

    public IEnumerable<Dictionary<string, object?>> Deserialize(string json)
    {
        using var doc = JsonDocument.Parse(json);
        return Materialize(doc);
    }

    /// <summary>
    /// Returns a lazy sequence that flattens and types rows only as they are enumerated, so the
    /// caller must keep doc alive until it is done.
    /// </summary>
    public IEnumerable<Dictionary<string, object?>> Deserialize(JsonDocument doc)
    {
        var flatRows = JsonFlattener.JsonFlattener.Flatten(doc, _compiledTable);
        return JsonTyper.JsonTyper.TypeRows(flatRows, _converters);
    }

    /// <summary>
    /// ToList runs the lazy pipeline to completion while the document is still alive.
    /// </summary>
    private List<Dictionary<string, object?>> Materialize(JsonDocument doc)
    {
        return this.Deserialize(doc).ToList();
    }

    private static string GetFieldPath(string fieldName, JsonDeserializerOptions options)
    {
        // DateTimeSplit may point the field at another source property, and PathTransform then
        // applies to that rewritten name. For example, a split config with SourcePath "start" for
        // field "start_date" yields PathTransform("start"). With neither option set, the field
        // name is the path.
        var rewritten = options.DateTimeSplit?.Invoke(fieldName)?.SourcePath ?? fieldName;
        return options.PathTransform?.Invoke(rewritten) ?? rewritten;
    }

    private static ITypeConverter WrapWithDateTimeSplitIfNeeded(
        ITypeConverter converter,
        string fieldName,
        JsonDeserializerOptions options)
    {
        if (options.DateTimeSplit == null)
            return converter;

        // DateTimeSplit is called with the source field name and returns null for fields that are
        // not split.
        var config = options.DateTimeSplit(fieldName);
        if (config == null)
            return converter;

        var inputOptions = config.InputOptions ?? new DateTimeInputOptions();
        // The output format follows the extracted part: DateOutputFormat for Date,
        // TimeOutputFormat otherwise.
        var outputFormat = config.Part == DateTimePart.Date
            ? options.DateOutputFormat
            : options.TimeOutputFormat;

        return new DateTimePartExtractor(
            inner: converter,
            part: config.Part,
            inputFormat: inputOptions.Format,
            inputPattern: inputOptions.Pattern,
            outputFormat: outputFormat
        );
    }

    /// <summary>
    /// The alias is used only when UseAlias is set and an alias exists; otherwise the field name is
    /// used.
    /// </summary>
    private static string GetOutputName(string name, string? alias, bool useAlias)
        => useAlias && alias != null ? alias : name;
}
