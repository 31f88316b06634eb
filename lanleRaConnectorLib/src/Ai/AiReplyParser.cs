/*
 * Turns a model's text reply into rows keyed by the request's declared response properties. Parse
 * trims the reply, strips one surrounding code fence and parses the JSON. Blank text gives an
 * empty result, not an error. Unparseable text or a wrong top-level shape throws a
 * ConnectorException carrying AiErrors.InvalidJson and the raw reply. Array accepts a bare JSON
 * array or an object wrapping it under `data`, which is the shape AiSchema.For builds for array
 * replies; Object accepts only an object. Both keep only the declared fields, through Declared.
 */
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai
{
    // What the model sent back: its text, citations and tool calls.
    public sealed class AiReply
    {
        public string Text { get; init; }

        public List<ChatCompletionCitation> Citations { get; init; }

        // The MCP server tools the model asked to run.
        public List<ChatCompletionToolUse> ToolUse { get; init; }

        // The reply hit the token cap before it was finished.
        public bool Truncated { get; init; }
    }

    internal static class AiReplyParser
    {
        public static List<Dictionary<string, object?>> Array(string? text, List<ChatCompletionResponseProperty?>? properties)
        {
            JArray items = Parse(text) switch
            {
                null => new JArray(),
                JArray array => array,
                JObject wrapper => wrapper["data"] as JArray ?? throw Invalid(text),
                _ => throw Invalid(text)
            };

            // Elements that are not objects are dropped, so a reply of [1, {"a": 2}] yields one
            // row.
            return items.OfType<JObject>().Select(item => Declared(item, properties)).ToList();
        }

        public static Dictionary<string, object?> Object(string? text, List<ChatCompletionResponseProperty?>? properties)
        {
            return Parse(text) switch
            {
                null => new Dictionary<string, object?>(),
                JObject value => Declared(value, properties),
                _ => throw Invalid(text)
            };
        }

        // The declared properties only — case-insensitive exact match, no prefix fallback.
        private static Dictionary<string, object?> Declared(JObject value, List<ChatCompletionResponseProperty?>? properties)
        {
            Dictionary<string, object?> result = new();
            foreach (ChatCompletionResponseProperty property in AiSchema.Declared(properties))
            {
                // The exact-case key wins, and only then is a case-insensitive match tried. The
                // value is stored under the declared name's spelling, so a reply key `Price` fills
                // a declared `price`.
                JToken? token = value.GetValue(property.Name, StringComparison.Ordinal)
                    ?? value.GetValue(property.Name, StringComparison.OrdinalIgnoreCase);
                // Fields the reply lacks are left out of the dictionary rather than set to null,
                // and each stored value stays a JToken.
                if (token != null) result[property.Name] = token;
            }

            return result;
        }

        private static JToken Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;

            string json = Unfence(text);
            try { return JToken.Parse(json); }
            catch (JsonReaderException) { throw Invalid(text); }
        }

        private static ConnectorException Invalid(string text)
        {
            return new ConnectorException(AiErrors.InvalidJson, text, 0);
        }

        // Strips one fence around the whole reply and the language tag after the
        // opening one; an unfenced reply is only trimmed.
        private static string Unfence(string text)
        {
            string value = text.Trim();
            if (!value.StartsWith("```", StringComparison.Ordinal))
            {
                return value;
            }

            // Example: a reply of ```json, a newline, {"a":1}, a newline and ``` leaves json,
            // newline, {"a":1}, newline once both fences are cut. The letter loop then skips json,
            // and the trim gives {"a":1}. With no closing fence, the rest of the text is kept.
            string body = value[3..];
            int close = body.LastIndexOf("```", StringComparison.Ordinal);
            if (close >= 0)
            {
                body = body[..close];
            }

            int start = 0;
            while (start < body.Length && char.IsLetter(body[start]))
            {
                start++;
            }

            return body[start..].Trim();
        }
    }
}
