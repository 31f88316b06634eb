using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace lanleRa.Gateway.Shared;

/// <summary>
/// Agent-wide operational settings that are still per-machine but shared across every
/// registered driver/connection endpoint. Per-driver connection settings live in
/// <see cref="GatewayAgentConfig"/>. Separate from per-driver config so a shared machine
/// does not copy the same tuning values into each driver registration.
/// </summary>
/// <remarks>
/// <para>
/// Storage mirrors <see cref="GatewayConfigFile"/>: UTF-8 JSON encrypted with Windows DPAPI
/// (DataProtectionScope.LocalMachine), written atomically via temp-file + rename.
/// </para>
/// <para>
/// The per-request SQL command timeout is policy, not a per-client wire field. Callers send
/// <c>Timeout=-1</c> (use gateway <see cref="CommandTimeoutSeconds"/>) or <c>Timeout=0</c>
/// (clamp to <see cref="MaxCommandTimeoutSeconds"/>). Relay uses the same resolved value for
/// its own server-side deadline, independent of client HTTP.Timeout.
/// </para>
/// </remarks>
public class GatewaySettings
{
    /// <summary>WebSocket URL of the lanleRa Solutions relay. Empty with <see cref="ProxyUrl"/> for direct mode.</summary>
    public string ServerUrl { get; set; } = "";

    /// <summary>
    /// Default per-request SQL command timeout (seconds) when the client passes
    /// <c>Timeout=-1</c>. Operator tuning; not per-driver.
    /// </summary>
    public int CommandTimeoutSeconds { get; set; } = 1200;

    /// <summary>
    /// Per-request ceiling (seconds) when the client passes <c>Timeout=0</c> and when any
    /// effective value would otherwise exceed this bound.
    /// </summary>
    public int MaxCommandTimeoutSeconds { get; set; } = GatewayTimeouts.DefaultMaxCommandTimeoutSeconds;

    /// <summary>Direct gateway base URL when <see cref="ServerUrl"/> is empty. Set to http://localhost:9600 during local testing.</summary>
    public string ProxyUrl { get; set; } = "";
}

/// <summary>
/// Same storage contract as GatewayConfigFile: a missing file gives null, an unreadable file throws
/// InvalidOperationException.
/// </summary>
public static class GatewaySettingsFile
{
    // Shared with GatewayConfigFile - see comment there. Both sides embed the same constant.
    private static readonly byte[] _entropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>
    /// Writes the whole settings object, so any field left at its default overwrites the stored
    /// value.
    /// </summary>
    public static void WriteToPath(string filePath, GatewaySettings settings)
    {
        var dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        var json = JsonSerializer.Serialize(settings);
        var encrypted = Protect(Encoding.UTF8.GetBytes(json));
        var tempPath = filePath + ".tmp";
        File.WriteAllBytes(tempPath, encrypted);
        // Atomic replace through the temp file so a reader sees either the old or the new blob,
        // never a partial one.
        File.Move(tempPath, filePath, overwrite: true);
    }

    /// <summary>
    /// Callers treat null as "no settings saved" and fall back to GatewaySettings defaults.
    /// </summary>
    public static GatewaySettings? ReadFromPath(string filePath)
    {
        if (!File.Exists(filePath))
            return null;

        // File I/O errors are outside the try and surface as their own exception types.
        var encrypted = File.ReadAllBytes(filePath);
        GatewaySettings? settings;
        try
        {
            var json = Encoding.UTF8.GetString(Unprotect(encrypted));
            settings = JsonSerializer.Deserialize<GatewaySettings>(json);
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException or DecoderFallbackException)
        {
            // Decryption, parse and encoding failures become one readable error with the cause
            // kept as InnerException.
            throw new InvalidOperationException(
                $"Gateway settings file '{filePath}' could not be decrypted or parsed. " +
                "This is usually a DPAPI key mismatch (machine change / OS reinstall) or a corrupted file. " +
                "Open ConfigApp's Advanced Settings to re-save gateway settings.", ex);
        }

        // Unprotect returns null when the decrypted payload JSON-deserializes to the JSON literal
        // "null" (possible if the file was crafted by a third party bypassing DPAPI's integrity).
        // Throw a readable error rather than let the caller hit a NullReferenceException downstream.
        if (settings == null)
            throw new InvalidOperationException(
                $"Gateway settings file '{filePath}' decrypted to empty content. " +
                "Re-save gateway settings in ConfigApp.");

        return settings;
    }

    /// <summary>
    /// Uses the same scope and entropy as GatewayConfigFile, so both files share the same machine
    /// binding.
    /// </summary>
    private static byte[] Protect(byte[] data) => ProtectedData.Protect(data, _entropy, DataProtectionScope.LocalMachine);
    private static byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, _entropy, DataProtectionScope.LocalMachine);
}
