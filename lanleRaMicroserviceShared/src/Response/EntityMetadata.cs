namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// An entity a connector serves: Entity is its id in requests, Name its display name.
/// </summary>
public class EntityMetadata
{
    public EntityMetadata()
    {
    }

    public EntityMetadata(string entity, string name)
    {
        Entity = entity;
        Name = name;
    }

    public string Entity { get; set; }
    public string Name { get; set; }
}
