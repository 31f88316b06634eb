using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A field of an entity: the table alias it comes from, its column, display name and type, or a
/// Script computing it. Type is FieldType by name. Visible marks the fields shown by default.
/// </summary>
public class FieldMetadata
{
    public FieldMetadata()
    {
    }

    public FieldMetadata(string alias, string field, string caption, FieldType fieldType = FieldType.String, bool visible = false)
        : this(field, caption, fieldType, visible)
    {
        TableName = alias;
    }

    public FieldMetadata(string field, string caption, FieldType fieldType, bool visible = false)
    {
        Field = field;
        Name = caption;
        FieldType = fieldType;
        DefaultField = visible;
    }

    public string TableName { get; set; }
    public string Field { get; set; }
    public string Name { get; set; }
    public FieldType FieldType { get; set; }
    public string Type { get => FieldType.ToString(); set => FieldType = Enum.Parse<FieldType>(value); }
    public string? Script { get; set; }
    public string? ScriptLanguage { get; set; }
    public string? SummaryMethod { get; set; }
    public int? DecimalPlaces { get; set; }
    public int? KeyNumber { get; set; }
    public bool? DefaultField { get; set; }
    public List<FieldListItemMetadata>? ListItems { get; set; }
}

/// <summary>
/// One option of a list field: its stored value and its label.
/// </summary>
public class FieldListItemMetadata(long Value, string Text)
{
    public long Value { get; set; } = Value;
    public string Label { get; set; } = Text;
}
