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

    public EntityMetadata(string requestUrl, string pluralName, bool visible = false, bool writable = false, bool canGetEntitiesList = false,
        bool incremental = false, bool isInIntercompanyBatchInterface = false, bool isInCoinsightIntercompanyInterface = false)
    {
        Entity = requestUrl;
        Endpoint = requestUrl;
        Name = pluralName;
        Visible = visible;
        Writable = writable;
        CanGetEntitiesList = canGetEntitiesList;
        Incremental = incremental;
        IsInIntercompanyBatchInterface = isInIntercompanyBatchInterface;
        IsInCoinsightIntercompanyInterface = isInCoinsightIntercompanyInterface;
    }

    public EntityMetadata(string name, string displayName)
        : this(requestUrl: name, pluralName: displayName)
    {
    }

    /// <summary>
    /// The names Vendor, VendorItem and VendorComment give the four. The flags are nullable only so
    /// that positional (…, …, true, false) calls keep to the first constructor, as visible and
    /// writable.
    /// </summary>
    public EntityMetadata(string id, string label, bool? startable, bool? defaultEntity)
        : this(requestUrl: id, pluralName: label)
    {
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
    public bool Visible { get; set; }
    public bool Writable { get; set; }
    public bool CanGetEntitiesList { get; set; }
    public bool Incremental { get; set; }
    public bool IsInIntercompanyBatchInterface { get; set; }
    public bool IsInCoinsightIntercompanyInterface { get; set; }
    public bool? Startable { get; set; }
    public bool? DefaultEntity { get; set; }
}
