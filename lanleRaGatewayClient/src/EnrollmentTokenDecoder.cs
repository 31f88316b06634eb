using System;
using System.Text;
using System.Text.Json;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Decoded form of the enrollment token produced by the lanleRa-side pairing wizard. The wire format
/// is base64(JSON) with <c>{"serverUrl","clientId","clientSecret","commandSigningKey"}</c>; the
/// decoder below parses it. Fields are <c>init</c>-only so call sites can construct empty defaults
/// without going through JSON, and stay immutable after decode.
///
/// <para><b>Wizard schema note:</b> the wizard JSON key is <c>serverUrl</c>, while this type
/// exposes the value as the client's outbound relay-server URL via <see cref="RelayUrl"/>.</para>
/// </summary>
internal sealed class EnrollmentToken
{
    public string RelayUrl { get; init; } = "";
    public string ClientId { get; init; } = "";
    public string ClientSecret { get; init; } = "";
    public string CommandSigningKey { get; init; } = "";
}

internal static class EnrollmentTokenDecoder
{
    /// <summary>
    /// serverUrl is optional: a missing key or a JSON null gives an empty RelayUrl. clientId,
    /// clientSecret and commandSigningKey are required, and GetProperty throws KeyNotFoundException
    /// when one is absent.
    /// </summary>
    public static EnrollmentToken Decode(string base64Token)
    {
        // Bad base64 throws FormatException and bad JSON throws JsonException; neither is caught
        // here. The document is disposed on return, so every field is read out as a string before
        // then.
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64Token)));
        var root = doc.RootElement;

        return new EnrollmentToken
        {
            RelayUrl = root.TryGetProperty("serverUrl", out var r) ? r.GetString() ?? "" : "",
            ClientId = root.GetProperty("clientId").GetString()!,
            ClientSecret = root.GetProperty("clientSecret").GetString()!,
            CommandSigningKey = root.GetProperty("commandSigningKey").GetString()!,
        };
    }
}
