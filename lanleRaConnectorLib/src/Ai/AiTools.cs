/*
 * Converts between the request's MCP server tools and a provider-neutral tool format.
 * FromMcpServers flattens every server's tools into definitions whose Parameters is an object JSON
 * Schema built from the tool's parameter list. ToToolUse takes a tool call a provider parsed from
 * the model and fills in the matching tool's Title and Description from the same request. Null
 * server or tool lists count as empty throughout.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai
{
    public sealed record AiToolDefinition(string Name, string? Description, JObject Parameters);

    // The wire-side shape every tool-calling provider needs: the request's
    // MCP tools as a JSON Schema for the model to call, and the model's call
    // back as the domain type when it picks one.
    public static class AiTools
    {
        public static List<AiToolDefinition> FromMcpServers(ChatCompletionRequest request)
        {
            return McpTools(request).Select(tool => new AiToolDefinition(tool.Name, tool.Description, Parameters(tool))).ToList();
        }

        public static ChatCompletionToolUse ToToolUse(string name, string? toolId, JObject parameters, ChatCompletionRequest request)
        {
            // Picks the first tool with that exact, case-sensitive name across all servers. An
            // unknown name still yields a tool use, with null Title and Description, and null
            // parameters become an empty object.
            ChatCompletionRequestMcpTool? tool = McpTools(request).FirstOrDefault(t => t.Name == name);
            return new ChatCompletionToolUse
            {
                Name = name,
                ToolId = toolId,
                Parameters = parameters ?? new JObject(),
                Title = tool?.Title,
                Description = tool?.Description
            };
        }

        private static IEnumerable<ChatCompletionRequestMcpTool> McpTools(ChatCompletionRequest request)
        {
            return (request.McpServers ?? new()).SelectMany(server => server.Tools ?? new());
        }

        private static JObject Parameters(ChatCompletionRequestMcpTool tool)
        {
            List<ChatCompletionRequestMcpToolParameter> parameters = tool.Parameters ?? new();
            JObject properties = new();
            foreach (ChatCompletionRequestMcpToolParameter parameter in parameters)
            {
                // Options become an `enum` on top of the mapped type. A later parameter with the
                // same name replaces the earlier entry in properties.
                JObject schema = new() { ["type"] = Type(parameter.Type) };
                if (!string.IsNullOrWhiteSpace(parameter.Description)) schema["description"] = parameter.Description;
                if (parameter.Options is { Count: > 0 }) schema["enum"] = new JArray(parameter.Options);
                properties[parameter.Name] = schema;
            }

            return new JObject
            {
                ["type"] = "object",
                ["properties"] = properties,
                ["required"] = new JArray(parameters.Where(p => p.Required == true).Select(p => p.Name))
            };
        }

        /// <summary>
        /// FieldType.List, null and every other unmapped type become string; a List's choices reach
        /// the schema through Options instead.
        /// </summary>
        private static string Type(FieldType? type) => type switch
        {
            FieldType.Integer => "integer",
            FieldType.Decimal => "number",
            FieldType.Bool => "boolean",
            _ => "string"
        };
    }
}
