using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Request;

/// <summary>
/// One field of an action's input, by name and type.
/// </summary>
public class ActionField
{
    public string Field { get; set; }
    public FieldType FieldType { get; set; }
}
