namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// One level of a connector's folder tree, with the path of items walked to reach it.
/// </summary>
public class DirectoryResponse : BaseResponse
{
    public string? Error { get; set; }
    public List<DirectoryEntry> DirectoryEntries { get; set; } = [];
    public List<PathItem> Path { get; set; } = [];
}

/// <summary>
/// A folder or file; Type is the DirectoryEntryType name.
/// </summary>
public class DirectoryEntry
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public string Type { get; set; }
    public List<DirectoryEntry> Children { get; set; } = [];
    public bool ChildrenLoaded { get; set; }
}

public class PathItem(string id, string name)
{
    public string Id { get; set; } = id;
    public string Name { get; set; } = name;
    public bool ChildrenLoaded { get; set; }
}
