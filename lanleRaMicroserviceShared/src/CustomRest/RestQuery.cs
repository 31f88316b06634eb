using lanleRa.Microservice.Shared.Request;

namespace lanleRa.Microservice.Shared.CustomRest;

/// <summary>
/// A query a connector runs against its REST API.
/// </summary>
public class RestQuery : BaseRequest
{
}
