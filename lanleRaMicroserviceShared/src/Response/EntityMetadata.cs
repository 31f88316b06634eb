using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// An entity a connector serves: Entity is its id in requests (also its Endpoint), Name its display
/// name.
/// </summary>
public class EntityMetadata
{
    public EntityMetadata()
    {
    }

    public EntityMetadata(string id, string label, bool startable = true, bool defaultEntity = false)
    {
        Entity = id;
        Endpoint = id;
        Name = label;
        Startable = startable;
        DefaultEntity = defaultEntity;
    }

    public string Entity { get; set; }
    public string? Endpoint { get; set; }
    public string Name { get; set; }
    public string? Company { get; set; }
    public string? ItemName { get; set; }
    public string? ItemSingular { get; set; }
    public FileFormat? FileFormat { get; set; }
    public bool Startable { get; set; }
    public bool DefaultEntity { get; set; }
}
