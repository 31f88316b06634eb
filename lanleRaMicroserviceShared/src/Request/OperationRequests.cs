namespace lanleRa.Microservice.Shared.Request;

public class ValidateRequest : BaseRequest
{
}

public class ActionRequest : BaseRequest
{
    public string Action { get; set; }
}

public class RestActionRequest : BaseRequest
{
}

public class DownloadFileRequest : BaseRequest
{
    public string File { get; set; }
    public string? Company { get; set; }
}

public class QueryBuilderRequest : BaseRequest
{
}

public class ValidateCalculationRequest : BaseRequest
{
}

public class ValidateScriptRequest : BaseRequest
{
}

public class CreateDataSourceRequest : BaseRequest
{
}

public class SplitQueryRequest : BaseRequest
{
}

public class ConnectorUploadRequest : BaseRequest
{
}

public class RunIntegrationRequest : BaseRequest
{
}

public class SendMessageRequest : BaseRequest
{
}

public class GetMessageRecipientRequest : BaseRequest
{
}

public class ExportTelemetryRequest : BaseRequest
{
}

public class TrackingRequest : BaseRequest
{
}

public class DirectoryEntriesRequest : BaseRequest
{
    /// <summary>
    /// When set, Path holds folder names from the root, and the tree down to it is loaded.
    /// </summary>
    public bool Initialize { get; set; }
    public string Path { get; set; }
    public bool? FoldersOnly { get; set; }
}
