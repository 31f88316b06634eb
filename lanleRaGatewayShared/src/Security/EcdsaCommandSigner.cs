using System.Security.Cryptography;

namespace lanleRa.Gateway.Shared.Security;

/// <summary>
/// Base64 key pair returned by <see cref="EcdsaCommandSigner.GenerateKeyPair"/>.
/// </summary>
public record GatewayKeyPair(string PrivateKey, string PublicKey);

/// <summary>
/// Static helper that signs and verifies Gateway agent commands using
/// ECDSA P-256 (NIST secp256r1) with SHA-256.
/// </summary>
/// <remarks>
/// Signing payload format:  <c>"{correlationId}|{method}|{issuedAt}"</c>, optionally
///                          followed by <c>|{transactionId}</c> and <c>|{bulkSessionId}</c>.
/// Signature encoding:      Base64url (no padding) of the raw IEEE-P1363
///                          fixed-length concatenation (R ∥ S, 64 bytes total).
/// </remarks>
public static class EcdsaCommandSigner
{
    /// <summary>Maximum difference, in seconds, between a <see cref="Models.CommandEnvelope.IssuedAt"/>
    /// and the verifier's clock. Commands outside this window are rejected even if the
    /// signature is valid — this also bounds replay of captured valid envelopes.</summary>
    public const int MaxAgeSeconds = 60;

    // ── Sign ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Returns a Base64url-encoded ECDSA P-256 signature over the canonical signing
    /// payload: correlationId|method|issuedAt[|txId[|bulkSessionId]].
    /// </summary>
    /// <param name="correlationId">CommandEnvelope.CorrelationId</param>
    /// <param name="method">CommandEnvelope.Method</param>
    /// <param name="issuedAt">CommandEnvelope.IssuedAt (Unix seconds)</param>
    /// <param name="privateKey">ECDsa instance loaded with a P-256 private key</param>
    /// <param name="transactionId">CommandEnvelope.TransactionId (null for non-tx commands)</param>
    /// <param name="bulkSessionId">CommandEnvelope.BulkSessionId (null for non-bulk commands)</param>
    public static string Sign(string correlationId, string method, long issuedAt, ECDsa privateKey, string? transactionId = null, string? bulkSessionId = null)
    {
        var payload = BuildSigningPayload(correlationId, method, issuedAt, transactionId, bulkSessionId);
        var bytes   = System.Text.Encoding.UTF8.GetBytes(payload);
        // P1363 format yields a fixed 64-byte R‖S signature rather than variable-length DER,
        // matching the verifier's format.
        var sig     = privateKey.SignData(bytes, HashAlgorithmName.SHA256,
                          DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return Base64UrlEncode(sig);
    }

    // ── Verify ────────────────────────────────────────────────────────────

    /// <summary>
    /// Verifies that <paramref name="command"/>'s IssuedAt lies within
    /// <see cref="MaxAgeSeconds"/> of the local clock and that its signature is a valid
    /// ECDSA P-256 SHA-256 signature over its correlation id, method, issue time and,
    /// when present, transaction and bulk-session ids, using the supplied public key.
    /// </summary>
    public static bool Verify(Models.CommandEnvelope command, ECDsa publicKey, long clockOffsetSeconds = 0)
    {
        // Freshness window: a correctly-signed envelope captured off the wire
        // must not be replayable indefinitely. clockOffsetSeconds (default 0)
        // is added to the local system clock to compensate for clock skew.
        if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffsetSeconds - command.IssuedAt) > MaxAgeSeconds)
            return false;

        byte[] sigBytes;
        // Malformed Base64url yields false rather than an exception, so bad input is treated the
        // same as a wrong signature.
        try { sigBytes = Base64UrlDecode(command.Signature); }
        catch (FormatException) { return false; }

        // The payload is rebuilt from the envelope's own fields, so any altered id, method or
        // timestamp changes the bytes and fails verification.
        var payload = BuildSigningPayload(
            command.CorrelationId, command.Method, command.IssuedAt,
            command.TransactionId, command.BulkSessionId);
        var bytes   = System.Text.Encoding.UTF8.GetBytes(payload);

        return publicKey.VerifyData(bytes, sigBytes,
            HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
    }

    // ── Canonical signing payload ─────────────────────────────────────────

    /// <summary>
    /// Builds the canonical string that is fed into the ECDSA signer / verifier.
    /// Optional transactionId and bulkSessionId are appended so that they are
    /// covered by the signature.
    /// </summary>
    private static string BuildSigningPayload(
        string correlationId, string method, long issuedAt,
        string? transactionId, string? bulkSessionId)
    {
        // bulkSessionId appended after transactionId; when bulkSessionId is present a null transactionId is written as an empty string
        if (bulkSessionId is not null)
            return $"{correlationId}|{method}|{issuedAt}|{transactionId ?? ""}|{bulkSessionId}";
        if (transactionId is not null)
            return $"{correlationId}|{method}|{issuedAt}|{transactionId}";
        return $"{correlationId}|{method}|{issuedAt}";
    }

    // ── Key operations ───────────────────────────────────────────────────

    /// <summary>Generates a new ECDSA P-256 key pair and returns them as Base64-encoded
    /// PKCS#8 (private) and SubjectPublicKeyInfo (public) strings.</summary>
    public static GatewayKeyPair GenerateKeyPair()
    {
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        return new GatewayKeyPair(
            PrivateKey: Convert.ToBase64String(ecdsa.ExportPkcs8PrivateKey()),
            PublicKey:  Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo()));
    }

    /// <summary>Deserialises a Base64-encoded PKCS#8 private key into an ECDsa instance.</summary>
    public static ECDsa LoadPrivateKey(string base64Pkcs8)
    {
        var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        try
        {
            ecdsa.ImportPkcs8PrivateKey(Convert.FromBase64String(base64Pkcs8), out _);
            // Checked after import because the imported key's curve replaces the one passed to
            // Create, so a key of another size would otherwise be accepted.
            if (ecdsa.KeySize != 256)
                throw new InvalidOperationException(
                    $"Expected P-256 (256-bit) private key but got {ecdsa.KeySize}-bit. " +
                    "Regenerate the key pair with EcdsaCommandSigner.GenerateKeyPair().");
            return ecdsa;
        }
        catch { ecdsa.Dispose(); throw; }
    }

    /// <summary>Deserialises a Base64-encoded SubjectPublicKeyInfo public key into an ECDsa instance.</summary>
    public static ECDsa LoadPublicKey(string base64Spki)
    {
        var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        try
        {
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64Spki), out _);
            if (ecdsa.KeySize != 256)
                throw new InvalidOperationException(
                    $"Expected P-256 (256-bit) public key but got {ecdsa.KeySize}-bit. " +
                    "Regenerate the key pair with EcdsaCommandSigner.GenerateKeyPair().");
            return ecdsa;
        }
        catch { ecdsa.Dispose(); throw; }
    }

    // ── Base64url helpers (RFC 4648 §5) ───────────────────────────────────

    private static string Base64UrlEncode(byte[] bytes)
        => Convert.ToBase64String(bytes)
                  .TrimEnd('=')
                  .Replace('+', '-')
                  .Replace('/', '_');

    private static byte[] Base64UrlDecode(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the padding that Base64UrlEncode trimmed; a length remainder of 1 is left as is
        // and makes FromBase64String throw FormatException.
        switch (s.Length % 4)
        {
            case 2: s += "=="; break;
            case 3: s += "=";  break;
        }
        return Convert.FromBase64String(s);
    }
}
