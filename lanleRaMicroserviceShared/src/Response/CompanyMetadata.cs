namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A company: its display Name, the Database (table prefix) holding its data, and its id.
/// </summary>
public class CompanyMetadata
{
    public CompanyMetadata()
    {
    }

    public CompanyMetadata(string displayName, string database)
    {
        Name = displayName;
        Database = database;
    }

    public string Name { get; set; }
    public string Database { get; set; }
    public string? CompanyId { get; set; }
}
