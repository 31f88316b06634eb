using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai;

/// <summary>One conversation turn, owned by the connector rather than Sellario's DTO.</summary>
public sealed record AiTurn(AiRole Role, ChatCompletionRequestMessage Message);

/// <summary>What the model must produce.</summary>
public sealed record AiOutput(AiChatResponseFormat Format, JObject Schema);

/// <summary>
/// A typed view over a ChatCompletionRequest: a single prompt and a message list merged into
/// one turn list, with the system prompt kept apart and the sampling values passed through.
/// </summary>
public sealed class AiChat
{
    private AiChat(ChatCompletionRequest request, string? system,
                   IReadOnlyList<AiTurn> turns, AiOutput output)
    {
        Request = request; System = system; Turns = turns; Output = output;
    }

    public string  Model                  => Request.Model;
    public string? System                 { get; }
    public IReadOnlyList<AiTurn> Turns    { get; }
    public AiOutput Output                { get; }

    /// <summary>Null means "do not send" — never 0, which is a valid instruction.</summary>
    public int?     MaxTokens             => Request.MaxTokens;
    /// <summary>Null means "do not send" — never 0, which is a valid instruction.</summary>
    public decimal? Temperature           => Request.Temperature;
    /// <summary>Null means "do not send" — never 0, which is a valid instruction.</summary>
    public decimal? TopP                  => Request.TopP;
    public ChatCompletionRequest Request  { get; }

    /// <summary>
    /// The prompt, when present, always becomes the first turn, ahead of any supplied messages.
    /// </summary>
    public static AiChat From(ChatCompletionRequest request)
    {
        var turns = new List<AiTurn>();

        if (!string.IsNullOrWhiteSpace(request.Prompt))
            turns.Add(new AiTurn(AiRole.User, new ChatCompletionRequestMessage
            {
                Role    = AiChatCompletionMessageRole.User,
                Type    = AiChatCompletionMessageType.Text,
                Content = request.Prompt,
            }));

        // A null message list is treated as empty.
        foreach (var message in request.Messages ?? new List<ChatCompletionRequestMessage>())
        {
            // Only Assistant keeps its role. Every other role, system included, is carried as a
            // User turn.
            var role = message.Role == AiChatCompletionMessageRole.Assistant ? AiRole.Assistant : AiRole.User;
            turns.Add(new AiTurn(role, message));
        }

        // A blank system prompt is normalised to null, so providers can test for null alone.
        var system = string.IsNullOrWhiteSpace(request.SystemPrompt) ? null : request.SystemPrompt;

        return new AiChat(
            request,
            system,
            turns.AsReadOnly(),
            new AiOutput(request.ResponseFormat, AiSchema.For(request)));
    }
}
