using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Request;

public class ChatCompletionRequest : BaseRequest
{
    public string Model { get; set; }
    public int? MaxTokens { get; set; }
    public decimal? Temperature { get; set; }
    public decimal? TopP { get; set; }
    public string? Prompt { get; set; }
    public string? SystemPrompt { get; set; }
    public List<ChatCompletionRequestMessage>? Messages { get; set; }
    public AiChatResponseFormat ResponseFormat { get; set; }
    public List<ChatCompletionResponseProperty>? ResponseProperties { get; set; }
    public List<ChatCompletionRequestMcpServer>? McpServers { get; set; }
}

public class ChatCompletionRequestMessage
{
    public AiChatCompletionMessageRole Role { get; set; }
    public AiChatCompletionMessageType Type { get; set; }
    public string Content { get; set; }
    public string? FileType { get; set; }
}

/// <summary>
/// A property the reply must carry when the response format is Object or Array.
/// </summary>
public class ChatCompletionResponseProperty
{
    public string Name { get; set; }
    public FieldType Type { get; set; }
    public bool? Required { get; set; }
    public List<string>? EnumValues { get; set; }
}

public class ChatCompletionRequestMcpServer
{
    public List<ChatCompletionRequestMcpTool>? Tools { get; set; }
}

public class ChatCompletionRequestMcpTool
{
    public string Name { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public List<ChatCompletionRequestMcpToolParameter>? Parameters { get; set; }
}

public class ChatCompletionRequestMcpToolParameter
{
    public string Name { get; set; }
    public string? Description { get; set; }
    public FieldType? Type { get; set; }
    public List<string>? Options { get; set; }
    public bool? Required { get; set; }
}

/// <summary>
/// A file for the AI provider; Data holds its text packed by CompressionHelper.
/// </summary>
public class ChatUploadRequest : BaseRequest
{
    public string Data { get; set; }
    public string Model { get; set; }
}

public class ChatCleanupRequest : BaseRequest
{
    public List<string>? FileIds { get; set; }
}
