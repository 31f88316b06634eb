namespace lanleRa.Microservice.Shared.Response;

public class ActionResponse : BaseResponse
{
}

public class FileContentResponse : BaseResponse
{
}

public class QueryBuilderResponse : BaseResponse
{
}

public class ErrorResponse : BaseResponse
{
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
