namespace lanleRa.ConnectorLib.Deserialize.Csv;

using System;
using System.Collections.Generic;
using lanleRa.ConnectorLib.Deserialize.JsonTyper;

public sealed class CsvDeserializerOptions
    {
    /// <summary>Output keys use the field's alias, when it has one, instead of its name.</summary>
    public bool UseAlias { get; set; } = false;

    /// <summary>
    /// Must match the source delimiter; a double quote here would clash with quoting.
    /// </summary>
    public char Delimiter { get; set; } = ',';

    public JsonDeserializerTypeDefaults? TypeDefaults { get; set; }

    public Dictionary<string, ITypeConverter>? FieldOverrides { get; set; }

    public Dictionary<string, string>? ColumnOverrides { get; set; }

    /// <summary>
    /// Controls header matching only; use StringComparer.OrdinalIgnoreCase to match "Name" against
    /// "name".
    /// </summary>
    public StringComparer HeaderComparer { get; set; } = StringComparer.Ordinal;

    /// <summary>
    /// When false, an empty cell is passed to the converter, which may throw or return a default.
    /// </summary>
    public bool EmptyCellAsNull { get; set; } = true;
    }
