using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace lanleRa.Gateway.Shared;

/// <summary>
/// Reads and writes the encrypted gateway agent configuration file.
///
/// File format: JSON config serialised as UTF-8 then wrapped with Windows DPAPI
/// (DataProtectionScope.LocalMachine).  The file can only be decrypted on the machine
/// that created it.  Distributing the file to another machine will cause a
/// CryptographicException at the consumer, which should surface a clear "config invalid,
/// re-enroll" error.
///
/// The gateway service must run as SYSTEM (the default for a .ps1-installed service) so
/// LocalMachine DPAPI key material is accessible.
/// </summary>
public static class GatewayConfigFile
{
    // Entropy hardens the protected blob against a third party that can write under
    // ProgramData\lanleRa Solutions\ decrypting the config as SYSTEM. Both the agent (writer) and
    // ConfigApp (reader) embed the same constant, so it does not affect cross-machine portability.
    private static readonly byte[] _entropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>Write config to an encrypted file, overwriting any existing file via an atomic
    /// temp-file + rename so a concurrent reader never sees a partially-written blob.</summary>
    public static void WriteToPath(string filePath, GatewayAgentConfig config)
    {
        // GetDirectoryName returns empty or null for a bare file name, in which case the current
        // directory is used and nothing is created.
        var dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        var json = JsonSerializer.Serialize(config);
        var encrypted = Protect(Encoding.UTF8.GetBytes(json));
        // A fixed temp name means two concurrent writers to the same path share one temp file; the
        // last Move wins.
        var tempPath = filePath + ".tmp";
        File.WriteAllBytes(tempPath, encrypted);
        // The rename is the commit point; writing straight to filePath could leave a truncated
        // blob that fails to decrypt on the next read.
        File.Move(tempPath, filePath, overwrite: true);
    }

    /// <summary>
    /// Read and decrypt config from an encrypted file.
    ///
    /// Returns null when the file does not exist (ConfigApp should show a "no drivers
    /// configured" prompt).  Throws <see cref="InvalidOperationException"/> when the file
    /// exists but cannot be decrypted (wrong machine or tampered file).
    /// </summary>
    public static GatewayAgentConfig? ReadFromPath(string filePath)
    {
        // A missing file is a normal state (no connection yet) and returns null; every other
        // failure throws.
        if (!File.Exists(filePath))
            return null;

        // Read outside the try so I/O and access errors propagate unchanged rather than being
        // reported as a key mismatch.
        var encrypted = File.ReadAllBytes(filePath);
        GatewayAgentConfig? config;
        try
        {
            var json = Encoding.UTF8.GetString(Unprotect(encrypted));
            config = JsonSerializer.Deserialize<GatewayAgentConfig>(json);
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException or DecoderFallbackException)
        {
            // Only decryption, JSON and UTF-8 failures are rewrapped; the inner exception is kept
            // for diagnosis.
            throw new InvalidOperationException(
                $"Connection file '{filePath}' could not be decrypted or parsed. " +
                "This is usually a DPAPI key mismatch (the file was copied from another machine " +
                "or the OS was reinstalled) or a corrupted file. " +
                "Re-enroll this connection to generate new credentials.", ex);
        }

        // Unprotect returns null when the decrypted payload JSON-deserializes to the JSON literal
        // "null" (possible if the file was crafted by a third party bypassing DPAPI's integrity).
        // Throw a readable error rather than let the caller hit a NullReferenceException downstream.
        if (config == null)
            throw new InvalidOperationException(
                $"Connection file '{filePath}' decrypted to empty content. " +
                "Re-enroll this connection to generate new credentials.");

        return config;
    }

    /// <summary>
    /// The entropy must match the one used at write time, or Unprotect fails with
    /// CryptographicException.
    /// </summary>
    private static byte[] Protect(byte[] data) => ProtectedData.Protect(data, _entropy, DataProtectionScope.LocalMachine);
    private static byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, _entropy, DataProtectionScope.LocalMachine);
}
