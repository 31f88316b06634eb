namespace lanleRa.Microservice.Shared.Response;

public class ActionResponse : BaseResponse
{
}

/// <summary>
/// A downloaded file, or the Error that stopped it (Status "error").
/// </summary>
public class FileContentResponse : BaseResponse
{
    public byte[]? Data { get; set; }
    public string? MimeType { get; set; }
    public string? FileName { get; set; }
    public string? Error { get; set; }

    public static FileContentResponse FromBytes(byte[] data, string mimeType, string fileName) =>
        new() { Status = "ok", Data = data, MimeType = mimeType, FileName = fileName };

    public static FileContentResponse Failed(string error) => new() { Status = "error", Error = error };
}

public class QueryBuilderResponse : BaseResponse
{
}

public class ErrorResponse : BaseResponse
{
    public string? ErrorDescription { get; set; }
}

public class CountResponse : BaseResponse
{
}

public class SplitQueryResponse : BaseResponse
{
}

public class ConnectorUploadSessionResponse : BaseResponse
{
}

public class RunIntegrationResponse : BaseResponse
{
}

public class SendMessageResponse : BaseResponse
{
}

public class GetMessageRecipientResponse : BaseResponse
{
    public List<string> Recipients { get; set; } = [];
}

public class ExportTelemetryResponse : BaseResponse
{
}

public class TrackingResponse : BaseResponse
{
}

/// <summary>
/// A file passed to or from a connector.
/// </summary>
public class ConnectorFile
{
}
