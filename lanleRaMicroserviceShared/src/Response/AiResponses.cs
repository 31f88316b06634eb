using Newtonsoft.Json.Linq;

namespace lanleRa.Microservice.Shared.Response;

public class ChatCompletionResponse : BaseResponse
{
    public string? ChatResponse { get; set; }
    public Dictionary<string, object>? ObjectData { get; set; }
    public List<Dictionary<string, object>>? ArrayData { get; set; }
    public List<ChatCompletionToolUse>? ToolUse { get; set; }
    public List<ChatCompletionCitation>? Citations { get; set; }
}

public class ChatCompletionToolUse
{
    public string ToolId { get; set; }
    public string Name { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public JObject Parameters { get; set; }
}

public class ChatCompletionCitation
{
}

public class ChatUploadResponse : BaseResponse
{
    public string? FileId { get; set; }
    public string? Error { get; set; }
}

public class ChatCleanupResponse : BaseResponse
{
    public List<string> FailedDeleteFileIds { get; set; } = [];
}
