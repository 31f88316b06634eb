using System.Globalization;
using lanleRa.ConnectorLib.Converters;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// The type defaults of the output converters.
/// </summary>
public class BodySerializerTypeDefaults
{
    /// <summary>
    /// The default number of decimal places.
    /// </summary>
    public int DecimalPlaces { get; init; } = 2;

    /// <summary>
    /// The default culture of number and decimal texts.
    /// </summary>
    public CultureInfo Culture { get; init; } = CultureInfo.InvariantCulture;

    /// <summary>
    /// The default date output format.
    /// </summary>
    public DateOutputFormat DateFormat { get; init; }

    /// <summary>
    /// The custom format text of date outputs.
    /// </summary>
    public string? CustomDateFormat { get; init; }

    /// <summary>
    /// The default boolean output format.
    /// </summary>
    public BooleanOutputFormat BooleanFormat { get; init; }
}

/// <summary>
/// The action serializer conversion options, inherited by every serializer.
/// </summary>
public abstract class ActionSerializerOptions
{
    /// <summary>
    /// How null input values are serialized.
    /// </summary>
    public NullHandling NullHandling { get; init; }

    /// <summary>
    /// The output converter type defaults.
    /// </summary>
    public BodySerializerTypeDefaults TypeDefaults { get; init; } = new();

    /// <summary>
    /// Overrides the output converters of fields, by field name, over the
    /// automatic choice by the field type.
    /// </summary>
    public Dictionary<string, IOutputConverter> FieldOverrides { get; init; } = new();

    /// <summary>
    /// Detects the fields that hold the date or the time part of a merged date time field.
    /// Returns <c>null</c> for a field that isn't part of a merge.
    /// </summary>
    public Func<string, DateTimeMergeResult?>? DateTimeMerge { get; init; }

    /// <summary>
    /// The name of the container the serialized values are wrapped in, when set.
    /// </summary>
    public string? Container { get; init; }
}

/// <summary>
/// The JSON body serializer options, inheriting the conversion options.
/// </summary>
public class BodySerializerOptions : ActionSerializerOptions { }
