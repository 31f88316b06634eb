using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Query;

/// <summary>
/// A field a query names. Rows carry it under Alias when set, else under Name.
/// </summary>
public class QueryFieldModel
{
    public string Name { get; set; }
    public string? Alias { get; set; }
    public string? TableName { get; set; }
    public string? Script { get; set; }
    public FieldType Type { get; set; }
    public TimeSpanUnit? BaseUnit { get; set; }
}
