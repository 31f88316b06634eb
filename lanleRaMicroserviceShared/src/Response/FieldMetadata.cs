using System.Reflection;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A field of an entity: the table alias it comes from, its column, display name and type, or a
/// Script computing it. Type is FieldType by name. Visible marks the fields shown by default.
/// </summary>
public class FieldMetadata
{
    // .NET names a value that has aliases by any one of them; Type gives the name declared first,
    // the one its section of FieldType leads with (String, not DateFormula).
    private static readonly Dictionary<FieldType, string> TypeNames = typeof(FieldType).GetFields(BindingFlags.Public | BindingFlags.Static)
        .GroupBy(field => (FieldType)field.GetValue(null)!).ToDictionary(group => group.Key, group => group.First().Name);

    public FieldMetadata()
    {
    }

    public FieldMetadata(string alias, string field, string caption, FieldType fieldType = FieldType.String, bool visible = false,
        bool isPrimaryKey = false, bool isMandatory = false, bool isKeyField = false, bool primaryText = false)
        : this(field, caption, fieldType, visible, isPrimaryKey)
    {
        TableName = alias;
        IsMandatory = isMandatory;
        IsKeyField = isKeyField;
        PrimaryText = primaryText;
    }

    /// <summary>
    /// The names Campaign gives the first three. The type is nullable only so that calls giving a
    /// FieldType by position keep to the constructor above, where the fifth flag is visible.
    /// </summary>
    public FieldMetadata(string table, string name, string title, FieldType? fieldType, bool searchable = false)
        : this(table, name, title, fieldType ?? FieldType.String)
    {
        Searchable = searchable;
    }

    public FieldMetadata(string field, string caption, FieldType fieldType, bool visible = false, bool isPrimaryKey = false, bool isCalculated = false)
    {
        Field = field;
        Name = caption;
        FieldType = fieldType;
        DefaultField = visible;
        IsPrimaryKey = isPrimaryKey;
        IsCalculated = isCalculated;
    }

    public string TableName { get; set; }
    public string Field { get; set; }
    public string Name { get; set; }
    public FieldType FieldType { get; set; }
    public string Type { get => TypeNames[FieldType]; set => FieldType = Enum.Parse<FieldType>(value); }
    public string? Script { get; set; }
    public string? ScriptLanguage { get; set; }
    public string? SummaryMethod { get; set; }
    public int? DecimalPlaces { get; set; }
    public int? KeyNumber { get; set; }
    public bool? DefaultField { get; set; }
    public bool IsPrimaryKey { get; set; }
    public bool IsMandatory { get; set; }
    public bool IsKeyField { get; set; }
    public bool Searchable { get; set; }
    public bool PrimaryText { get; set; }
    public bool IsCalculated { get; set; }
    public List<FieldListItemMetadata>? ListItems { get; set; }
}

/// <summary>
/// One option of a list field: its stored value and its label.
/// </summary>
public class FieldListItemMetadata(long Value, string Text)
{
    /// <summary>
    /// The names Employee gives the two (Job gives Value and Text). An int value keeps this
    /// overload apart from the long one.
    /// </summary>
    public FieldListItemMetadata(int value, string text) : this((long)value, text)
    {
    }

    public long Value { get; set; } = Value;
    public string Label { get; set; } = Text;
}
