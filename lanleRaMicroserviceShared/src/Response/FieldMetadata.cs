using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A field of an entity: the table it comes from, its column, display name and type.
/// </summary>
public class FieldMetadata
{
    public FieldMetadata()
    {
    }

    public FieldMetadata(string tableName, string field, string name, FieldType fieldType)
    {
        TableName = tableName;
        Field = field;
        Name = name;
        FieldType = fieldType;
    }

    public string TableName { get; set; }
    public string Field { get; set; }
    public string Name { get; set; }
    public FieldType FieldType { get; set; }
}
