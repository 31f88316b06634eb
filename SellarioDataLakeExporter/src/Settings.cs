namespace Sellario.DataLakeExporter;

/// <summary>
/// Everything the program keeps between runs; each part starts filled so it can be read at once.
/// </summary>
public class Settings
{
    public DatabaseSettings Database { get; set; } = new();
    public SellarioSettings Sellario { get; set; } = new();
    public DataLakeSettings DataLake { get; set; } = new();
}

public class DatabaseSettings
{
    public string? Type { get; set; }
    public string? Server { get; set; }
    public string? Port { get; set; }
    public string? Database { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? Schema { get; set; }
    public string? Version { get; set; }
    public bool IsValid { get; set; }
}

public class SellarioSettings
{
    public string? Api { get; set; }
    public string? Token { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime TokenExpiresAt { get; set; }
    public bool IsValid { get; set; }
}

public class DataLakeSettings
{
    public Guid? ConnectorId { get; set; }
    public Guid? ConnectorSetupId { get; set; }
    public bool? Zip { get; set; }
    public string? StorageAccount { get; set; }
    public string? SharedKey { get; set; }
    public string? ListContainer { get; set; }
    public string? TableContainer { get; set; }
    public string? Region { get; set; }
    public string? Bucket { get; set; }
    public string? AccessKey { get; set; }
    public string? SecretKey { get; set; }
    public bool IsValid { get; set; }
}
