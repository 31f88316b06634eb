using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Request;

public class MetadataRequest : BaseRequest
{
    public MetadataType Type { get; set; }
    public string? Entity { get; set; }
    public string? Action { get; set; }
    public string? Script { get; set; }
    public string? Company { get; set; }
    public bool RemoveEmpty { get; set; }
    public bool? IncludeViews { get; set; }
}
