namespace lanleRa.Microservice.Shared.Request;

/// <summary>
/// What every connector request carries: the connection's service settings and credentials, and
/// the ids used to refresh and store its OAuth token.
/// </summary>
public class BaseRequest
{
    public Dictionary<string, string> Service { get; set; }
    public Dictionary<string, string> Credentials { get; set; }
    public string? RefreshTokenUrl { get; set; }
    public Guid? ConnectorId { get; set; }
    public Guid? UserId { get; set; }
    public Guid? ConnectorAuthId { get; set; }
}
