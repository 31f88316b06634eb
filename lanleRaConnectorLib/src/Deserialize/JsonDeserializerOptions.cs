using lanleRa.ConnectorLib.Deserialize.JsonTyper;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;
using lanleRa.Microservice.Shared.Enums;
using System.Globalization;


namespace lanleRa.ConnectorLib.Deserialize;



public class JsonDeserializerTypeDefaults
{
    public DateFormat DateFormat { get; set; } = DateFormat.CompactDate;

    public string? DatePattern { get; set; }

    public CurrencyInputFormat CurrencyFormat { get; set; }

    public CultureInfo CurrencyCulture { get; set; } = CultureInfo.InvariantCulture;

    public PercentageInputFormat PercentageFormat { get; set; }

    public CultureInfo PercentageCulture { get; set; } = CultureInfo.InvariantCulture;

    public TimeSpanUnit TimeSpanUnit { get; set; } = TimeSpanUnit.Minutes;

    public CultureInfo NumericCulture { get; set; } = CultureInfo.InvariantCulture;

    /// <summary>
    /// An array becomes a comma-separated list of its items; any other element is converted on its
    /// own.
    /// </summary>
    public Func<System.Text.Json.JsonElement, string> ArrayToString { get; set; } =
        arr => arr.ValueKind == System.Text.Json.JsonValueKind.Array
            ? string.Join(", ", arr.EnumerateArray().Select(ElementToString))
            : ElementToString(arr);

    /// <summary>
    /// When set, dates for which it returns true are emitted as null.
    /// </summary>
    public Func<DateTimeOffset, bool>? NullDateWhen { get; set; } = null;

    /// <summary>
    /// Null and undefined become empty text; objects and arrays keep their raw JSON.
    /// </summary>
    private static string ElementToString(System.Text.Json.JsonElement e) => e.ValueKind switch
    {
        System.Text.Json.JsonValueKind.String => e.GetString() ?? "",
        System.Text.Json.JsonValueKind.Number or System.Text.Json.JsonValueKind.True or System.Text.Json.JsonValueKind.False => e.ToString(),
        System.Text.Json.JsonValueKind.Null or System.Text.Json.JsonValueKind.Undefined => "",
        _ => e.GetRawText()
    };
}

public class JsonDeserializerOptions
{
    /// <summary>
    /// Standard .NET custom format strings are used for the split date and time outputs.
    /// </summary>
    public string DateOutputFormat { get; set; } = "yyyy-MM-dd";

    public string TimeOutputFormat { get; set; } = "HH:mm:ss";

    public JsonDeserializerTypeDefaults? TypeDefaults { get; set; }

    /// <summary>
    /// Converters keyed by field name that take the place of the type defaults.
    /// </summary>
    public Dictionary<string, ITypeConverter>? FieldOverrides { get; set; }

    /// <summary>
    /// If true, the Alias property's name takes priority over the Path/JsonPath name when generating the output json property
    /// </summary>
    public bool UseAlias { get; set; } = false;


    /// <summary>
    /// Transformation to apply to the JSON path. For example, if you want to convert all property names to camelCase, you can return the equivalent camelCase in this transformation function
    /// </summary>
    public Func<string, string>? PathTransform { get; set; }

    /// <summary>
    /// Detector for fields that hold the date or the time part of a split date/time pair.
    /// Return a DateTimeSplitResult to treat a field as part of a pair, or null otherwise.
    /// </summary>
    public Func<string, DateTimeSplitResult?>? DateTimeSplit { get; set; }

    /// <summary>
    /// Maps a field name to a JSON path that is used in its place.
    /// </summary>
    public Dictionary<string, string>? JsonPathOverrides { get; set; } = null;

    /// <summary>
    /// You can do more complex custom transformations of the returned (output) data here
    /// </summary>
    public Dictionary<string, Func<System.Text.Json.JsonElement, object?>>? CalculatedColumns { get; set; }

    /// <summary>
    /// You can add ad-hoc calculated columns of various types here
    /// </summary>
    public List<AdditionalFieldDefinition>? AdditionalFields { get; set; }
}

/// <summary>
/// Additional (pre-calculated) fields that should be added to the output data, based on another column
/// </summary>
public class AdditionalFieldDefinition
{
    /// <summary>
    /// Only Name is required; Path and JsonPath are optional ways to locate the source value.
    /// </summary>
    public required string Name { get; init; }
    public string? Alias { get; init; }
    public string? Path { get; init; }
    public string? JsonPath { get; init; }
    /// <summary>
    /// Without a converter, the value is read as a string.
    /// </summary>
    public ITypeConverter Converter { get; init; } = new StringConverter();
}

internal class DeserializerField
{
    public required string Name { get; init; }
    /// <summary>
    /// The final property name, resolved from the name, alias and path rules of the options.
    /// </summary>
    public required string OutputName { get; init; }
    public string? Path { get; init; }
    public string? JsonPath { get; init; }
    public required ITypeConverter Converter { get; init; }
}
