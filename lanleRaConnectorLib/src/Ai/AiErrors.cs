using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace lanleRa.ConnectorLib.Ai
{
    public static class AiErrors
    {
        public const string NotEnoughOutputTokens = "Not enough output tokens. You need to increase the output tokens in the tone modifier to complete this request.";
        public const string NoResponse = "There was no response from the API";
        public const string InvalidJson = "The model's reply was not valid JSON.";
        public const string ContentFiltered = "The provider's content filter blocked the reply.";

        public static ConnectorException FromErrorObject(string content)
        {
            // The error must be a JSON object under `error`; a string or array there yields null,
            // so callers can fall back to another reading.
            JObject? error = Parse(content)?["error"] as JObject;
            if (error == null) return null;

            // The label comes from `type` or `code`, the description from `message`, which may be
            // null.
            return new ConnectorException(Label(error), Text(error["message"]), 0);
        }

        // An error object on the HTTP response, so the provider's refusal or key error
        // is reported instead of a bare 'No response'.
        public static ConnectorException FromErrorObject(RestResponse response)
        {
            return FromErrorObject(response.Content);
        }

        // A top-level `message` body, for providers that return an error as `{message, type}`.
        public static ConnectorException FromMessageObject(string content)
        {
            // Unlike FromErrorObject, a body without a text or integer `message` is not treated as
            // an error, whatever else it holds.
            JObject? error = Parse(content);
            string? message = Text(error?["message"]);
            if (message == null) return null;

            return new ConnectorException(Label(error), message, 0);
        }

        private static JObject Parse(string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return null;
            // Only a JSON object is accepted; arrays and scalars parse but return null, and
            // malformed text returns null instead of throwing.
            try { return JToken.Parse(content) as JObject; }
            catch (JsonReaderException) { return null; }
        }

        private static string Label(JObject error)
        {
            // The first of `type` and `code` that holds text; a JSON null there
            // must not turn into a label.
            return new[] { error["type"], error["code"] }
                .Select(Text)
                .FirstOrDefault(label => !string.IsNullOrWhiteSpace(label))
                ?? "Error";
        }

        // JSON null must not become the text "null".
        private static string Text(JToken token)
        {
            // An integer counts as text so that numeric error codes still give a label, for
            // example `code: 429` becomes "429".
            return token?.Type is JTokenType.String or JTokenType.Integer ? token.ToString() : null;
        }
    }
}
