namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// The shape a chat completion reply is parsed into; Text returns the reply as it is.
/// </summary>
public enum AiChatResponseFormat
{
    Text,
    Object,
    Array,
}

public enum AiChatCompletionMessageRole
{
    User,
    Assistant,
    System,
}

public enum AiChatCompletionMessageType
{
    Text,
    ImageUrl,
    ImageBase64,
    Audio,
}
