/*
 * Holds one connection's credentials, database login and provider choice, which GatewayConfigFile
 * serialises to JSON and encrypts with DPAPI.
 */
using System.Text.Json.Serialization;

namespace lanleRa.Gateway.Shared;

public class GatewayAgentConfig
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    public string CommandSigningKey { get; set; } = "";
    public string CommandVerificationKey { get; set; } = "";
    public string DbServer { get; set; } = "";
    public string DbUsername { get; set; } = "";
    public string DbPassword { get; set; } = "";
    public bool TrustServerCertificate { get; set; } = true;

    public SqlAuthMode AuthMode { get; set; }

    public ProviderKind Provider { get; set; }

    /// <summary>
    /// Derived rather than stored, so it is kept out of the JSON. An empty DbUsername falls back to
    /// integrated security even when AuthMode is not Windows.
    /// </summary>
    [JsonIgnore]
    public bool UsesIntegratedSecurity => AuthMode == SqlAuthMode.Windows || string.IsNullOrEmpty(DbUsername);
}
