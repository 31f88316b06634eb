using System.Text.Json;

namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// The role of a chat message.
/// </summary>
public enum AiRole
{
    /// <summary>
    /// The user.
    /// </summary>
    User,

    /// <summary>
    /// The model.
    /// </summary>
    Assistant
}

/// <summary>
/// How a message content is sent.
/// </summary>
public enum AiContentStyle
{
    /// <summary>
    /// Parts: <c>{ type, text }</c> objects.
    /// </summary>
    Parts,

    /// <summary>
    /// Plain text.
    /// </summary>
    PlainText
}

/// <summary>
/// How the typed output schema constrains the model.
/// </summary>
public enum AiStructuredOutput
{
    /// <summary>
    /// The full JSON schema.
    /// </summary>
    JsonSchema,

    /// <summary>
    /// A strict subset of JSON schema.
    /// </summary>
    StrictJsonSchema,

    /// <summary>
    /// The JSON object mode with an example embedded in the prompt.
    /// </summary>
    JsonObjectWithExample
}
