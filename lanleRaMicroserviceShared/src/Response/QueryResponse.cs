using Newtonsoft.Json.Linq;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// Rows of a query: packed in CompressedData (see CompressionHelper) when IsCompressed, else in
/// Data.
/// </summary>
public class QueryResponse : BaseResponse
{
    public bool IsCompressed { get; set; }
    public string? CompressedData { get; set; }
    public List<JObject>? Data { get; set; }
}
