using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// A connector for the OpenAI Chat Completions wire format, under which most
/// "OpenAI compatible" endpoints work (OpenAI itself, Groq, OpenRouter, GitHub Models, ...).
///
/// The base owns the wire; subclasses override properties and the virtuals below to
/// describe what differs. Every operational detail — the URL, the key, a house header — is the
/// client's and arrives inside <see cref="AiContext"/>, so connectors never hardcode their
/// transport.
/// </summary>
public abstract class OpenAiCompatibleConnector : AiConnector
{
    protected OpenAiCompatibleConnector(IServiceProvider serviceProvider) : base(serviceProvider) { }

    /// <summary>Requests run against the client's service url, so these stay relative.</summary>
    protected virtual string CompletionsPath => "chat/completions";
    protected virtual string ModelsPath => "models";

    /// <summary>Providers differ on which listed models they want offered, so the filter belongs here.</summary>
    protected virtual bool IncludeModel(JObject model) => true;

    protected virtual AiModelMetadata? ToModel(JObject model)
    {
        var id = model.Value<string>("id");
        return id == null ? null : new AiModelMetadata { Name = id, ApiName = id };
    }

    /// <summary>The base writes the classic name; subclasses override it where the provider expects another.</summary>
    protected virtual string MaxTokensField => "max_tokens";

    protected virtual bool IsTruncated(string finishReason) => finishReason == "length";

    /// <summary>Newer OpenAI models reserve <c>developer</c> for instructions; everything else says <c>system</c>.</summary>
    protected virtual string SystemRole => "system";

    /// <summary>Writes every content part as <c>{ type = text }</c>; compatibles that take message content as a plain string override this.</summary>
    protected virtual AiContentStyle Content => AiContentStyle.Parts;

    /// <summary>Writes <c>json_schema</c>; <see cref="AiStructuredOutput.JsonObjectWithExample"/> asks with <c>{ type = json_object }</c> and copies the schema in as an example; <see cref="AiStructuredOutput.StrictJsonSchema"/> keeps the strict render for models that promise strict conformance.</summary>
    protected virtual AiStructuredOutput StructuredOutput => AiStructuredOutput.JsonSchema;

    /// <summary>Some endpoints reject two turns in a row from the same role.</summary>
    protected virtual bool AlternateRoles => false;

    protected virtual bool Tools => false;

    protected virtual decimal? DefaultTemperature => null;
    protected virtual decimal? DefaultTopP => null;

    /// <summary>Escape hatch for the rest — <c>store = false</c>, reasoning effort, service tiers and the like.</summary>
    protected virtual void CustomizeBody(JObject body, AiChat chat)
    {
    }

    /// <summary>Only for providers whose searches the model runs server-side.</summary>
    protected virtual List<ChatCompletionCitation>? ReadCitations(JObject response) => null;

    protected override async Task<List<AiModelMetadata>> ListModels(AiContext context)
    {
        var response = await context.Client.Query(new RestRequest(ModelsPath));
        // A reply without a data array lists no models instead of failing.
        var data = AiBody.Parse(response.Content)["data"] as JArray ?? [];
        return data.OfType<JObject>()
            .Where(IncludeModel)
            .Select(ToModel)
            .OfType<AiModelMetadata>()
            .ToList();
    }

    protected override async Task<AiReply> Complete(AiContext context, AiChat chat)
    {
        var body = Body(chat);
        CustomizeBody(body, chat);

        var request = new RestRequest(CompletionsPath, Method.Post);
        // Strips every property whose value is a JSON null, however deep, after CustomizeBody has
        // run, so a subclass can remove a field by setting it to null and optional message fields
        // such as an image url or an audio format are left out rather than sent as null.
        WithoutNulls(body);
        request.AddStringBody(body.ToString(Formatting.None), ContentType.Json);
        var response = await context.Client.Action(request);
        return Read(AiBody.Parse(response.Content), chat);
    }

    private JObject Body(AiChat chat)
    {
        var body = new JObject
        {
            ["model"] = chat.Model,
            ["messages"] = Messages(chat),
        };

        if (chat.MaxTokens != null)
        {
            body[MaxTokensField] = chat.MaxTokens;
        }

        // The chat's own value wins over the subclass default; when both are null the field is
        // left out.
        if ((chat.Temperature ?? DefaultTemperature) is {} temperature)
        {
            body["temperature"] = temperature;
        }

        if ((chat.TopP ?? DefaultTopP) is {} topP)
        {
            body["top_p"] = topP;
        }

        if (ResponseFormat(chat) is {} format)
        {
            body["response_format"] = format;
        }

        // Tools are sent only when the subclass opts in and the request yields at least one tool,
        // so tool_choice never appears without tools.
        if (Tools)
        {
            var tools = AiTools.FromMcpServers(chat.Request);
            if (tools.Count > 0)
            {
                body["tools"] = new JArray(tools.Select(tool => new JObject
                {
                    ["type"] = "function",
                    ["function"] = new JObject
                    {
                        ["name"] = tool.Name,
                        ["description"] = tool.Description,
                        ["parameters"] = tool.Parameters,
                    },
                }));
                body["tool_choice"] = "auto";
            }
        }

        return body;
    }

    private JArray Messages(AiChat chat)
    {
        var messages = new JArray();

        var system = SystemText(chat);
        if (system != null)
        {
            messages.Add(Message(SystemRole, TextContent(system)));
        }

        AiRole? previous = null;
        foreach (var turn in chat.Turns)
        {
            // Only same-role turns in a row get a filler; the filler takes the opposite role. For
            // example user, user becomes user, assistant with empty text, user. The system message
            // is not counted as a previous turn.
            if (AlternateRoles && previous == turn.Role)
            {
                // Compatibles that demand strict alternation get an empty turn in between.
                messages.Add(Message(RoleName(turn.Role == AiRole.User ? AiRole.Assistant : AiRole.User), TextContent("")));
            }

            messages.Add(Message(RoleName(turn.Role), MessageContent(turn.Message)));
            previous = turn.Role;
        }

        return messages;
    }

    private string? SystemText(AiChat chat)
    {
        // The schema is copied into the instructions only when the json_object style is chosen and
        // a schema exists; otherwise the caller's system text passes through, possibly null, in
        // which case no system message is written.
        if (StructuredOutput != AiStructuredOutput.JsonObjectWithExample || chat.Output.Schema == null)
        {
            return chat.System;
        }

        var example = AiSchema.Example(chat.Output.Schema).ToString(Formatting.Indented);
        return chat.System == null
            ? $"EXAMPLE JSON OUTPUT:\n\n{example}"
            : $"{chat.System}\n\nEXAMPLE JSON OUTPUT:\n\n{example}";
    }

    private JObject? ResponseFormat(AiChat chat)
    {
        if (chat.Output.Schema is not { } schema)
        {
            return null;
        }

        return StructuredOutput switch
        {
            AiStructuredOutput.StrictJsonSchema => new JObject
            {
                ["type"] = "json_schema",
                ["json_schema"] = new JObject
                {
                    ["name"] = "custom_schema",
                    ["strict"] = true,
                    ["schema"] = AiSchema.Strict(schema),
                },
            },
            AiStructuredOutput.JsonObjectWithExample => new JObject { ["type"] = "json_object" },
            _ => new JObject
            {
                ["type"] = "json_schema",
                ["json_schema"] = new JObject { ["name"] = "custom_schema", ["schema"] = schema },
            },
        };
    }

    private AiReply Read(JObject response, AiChat chat)
    {
        // Only the first choice is read; a missing or empty choices array is reported as no
        // response.
        var choice = (response["choices"] as JArray)?.FirstOrDefault() as JObject
                     ?? throw new ConnectorException("There was no response from the API");

        var finishReason = choice.Value<string>("finish_reason");
        // A filtered reply is raised as an error instead of being handed back as empty text.
        if (finishReason == "content_filter")
        {
            throw new ConnectorException("The provider's content filter blocked the reply.");
        }

        var message = choice["message"] as JObject;
        var toolCalls = message?["tool_calls"] as JArray;

        return new AiReply
        {
            Text = ContentText(message?["content"]),
            ToolUse = toolCalls?.OfType<JObject>()
                .Select(call => AiTools.ToToolUse(
                    call.SelectToken("function.name")?.ToString() ?? "",
                    call.Value<string>("id") ?? "",
                    Arguments(call.SelectToken("function.arguments")),
                    chat.Request))
                .ToList() is { Count: > 0 } calls ? calls : null,
            Truncated = IsTruncated(finishReason!),
            Citations = ReadCitations(response),
        };
    }

    private static string? ContentText(JToken? content) =>
        content switch
        {
            JArray parts => string.Concat(parts.OfType<JObject>()
                .Where(part => part.Value<string>("type") == "text")
                .Select(part => part.Value<string>("text"))),
            JValue { Type: JTokenType.String } text => text.Value<string>(),
            _ => null,
        };

    /// <summary>Also spelled out as re-encoded JSON, not just parsed object form.</summary>
    private static JObject? Arguments(JToken? arguments) =>
        arguments switch
        {
            JObject json => json,
            JValue { Type: JTokenType.String } text when !string.IsNullOrWhiteSpace(text.ToString()) =>
                AiBody.Parse(text.ToString()),
            _ => null,
        };

    private static void WithoutNulls(JObject body)
    {
        // The matches are copied into a list first, since removing properties while the descendant
        // walk is still running would change the sequence being enumerated.
        foreach (var property in body.DescendantsAndSelf().OfType<JProperty>()
                     .Where(p => p.Value is JValue { Value: null })
                     .ToList())
        {
            property.Remove();
        }
    }

    private static JObject Message(string role, JToken content) =>
        new() { ["role"] = role, ["content"] = content };

    /// <summary>
    /// Every role other than Assistant is sent as "user"; the system message takes SystemRole
    /// instead.
    /// </summary>
    private static string RoleName(AiRole role) => role switch
    {
        AiRole.Assistant => "assistant",
        _ => "user",
    };

    private JToken TextContent(string text) =>
        Content == AiContentStyle.PlainText ? text : new JArray { new JObject { ["type"] = "text", ["text"] = text } };

    /// <summary>
    /// In plain-text style a null content becomes an empty string, and image or audio turns are
    /// sent as their raw content text.
    /// </summary>
    private JToken MessageContent(ChatCompletionRequestMessage message) =>
        Content == AiContentStyle.PlainText ? (message.Content ?? "") : new JArray { Part(message) };

    private static JObject Part(ChatCompletionRequestMessage message) => message.Type switch
    {
        AiChatCompletionMessageType.ImageUrl => new JObject
        {
            ["type"] = "image_url",
            ["image_url"] = new JObject { ["url"] = message.Content },
        },
        AiChatCompletionMessageType.ImageBase64 => new JObject
        {
            ["type"] = "image_url",
            ["image_url"] = new JObject { ["url"] = $"data:{message.FileType};base64,{message.Content}" },
        },
        AiChatCompletionMessageType.Audio => new JObject
        {
            ["type"] = "input_audio",
            ["input_audio"] = new JObject
            {
                ["data"] = message.Content,
                ["format"] = message.FileType?.Split('/').LastOrDefault(),
            },
        },
        _ => new JObject { ["type"] = "text", ["text"] = message.Content },
    };
}
