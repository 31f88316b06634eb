/*
 * Bridges Newtonsoft.Json into the response handling and into System.Text.Json.
 * NewtonsoftResponseHandler deserializes bodies with JsonConvert after rejecting HTML bodies.
 * NewtonsoftTokenJsonConverter lets System.Text.Json read and write JToken members by
 * round-tripping their raw JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Text.Json.Serialization;

namespace lanleRa.ConnectorLib.Rest
{
  /// <summary>
  /// Deserializes a response using Newtonsoft.Json. Use where the target type contains
  /// Newtonsoft.Json.Linq.JToken members.
  /// </summary>
  public class NewtonsoftResponseHandler(JsonSerializerSettings? settings = null) : IResponseHandler
  {
    /// <summary>
    /// An empty or null body yields default(T) rather than an exception.
    /// </summary>
    public T? Deserialize<T>(RestResponse response) => string.IsNullOrEmpty(response.Content) ? default : JsonConvert.DeserializeObject<T>(response.Content!, settings);

    public void ValidateContent(RestClient client, RestResponse response)
    {
      if (string.IsNullOrEmpty(response.Content))
        return;

      // Leading whitespace is skipped first, so a body that starts with "<" after blank lines is
      // still rejected as HTML.
      if (response.Content.TrimStart().StartsWith('<'))
        throw new ConnectorException("Unexpected response", "Received HTML instead of JSON");
    }
  }

  /// <summary>
  /// Serializes/deserializes {@code JToken}-typed members by delegating to Newtonsoft.Json,
  /// since {@code System.Text.Json} cannot handle the Newtonsoft.Json.Linq type.
  /// </summary>
  public sealed class NewtonsoftTokenJsonConverter : JsonConverterFactory
  {
    public override bool CanConvert(Type typeToConvert) => typeof(JToken).IsAssignableFrom(typeToConvert);

    /// <summary>
    /// Builds a closed TokenConverter for the exact JToken subtype requested, for example
    /// TokenConverter&lt;JObject&gt;.
    /// </summary>
    public override System.Text.Json.Serialization.JsonConverter CreateConverter(Type typeToConvert, System.Text.Json.JsonSerializerOptions options) => (System.Text.Json.Serialization.JsonConverter)Activator.CreateInstance(
        typeof(TokenConverter<>).MakeGenericType(typeToConvert))!;

    private sealed class TokenConverter<T> : System.Text.Json.Serialization.JsonConverter<T> where T : JToken
    {
      public override T? Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
      {
        using var document = System.Text.Json.JsonDocument.ParseValue(ref reader);
        // The raw text is reparsed by Newtonsoft and cast to the requested subtype, so an array
        // arriving for a JObject member fails the cast.
        return (T)JToken.Parse(document.RootElement.GetRawText());
      }

      public override void Write(System.Text.Json.Utf8JsonWriter writer, T value, System.Text.Json.JsonSerializerOptions options) => writer.WriteRawValue(value.ToString(Formatting.None));
    }
  }
}
