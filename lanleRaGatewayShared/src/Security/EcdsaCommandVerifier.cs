using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Shared.Security;

/// <summary>
/// ECDSA P-256 command verifier. Instantiate with the SubjectPublicKeyInfo (Base64)
/// of the key pair whose private key the <see cref="EcdsaCommandSigner"/> signer uses.
/// </summary>
public sealed class EcdsaCommandVerifier : ICommandVerifier, IDisposable
{
    /// <summary>
    /// Owned by this instance and released in Dispose.
    /// </summary>
    private readonly System.Security.Cryptography.ECDsa _key;

    public EcdsaCommandVerifier(string base64SpkiPublicKey)
    {
        _key = EcdsaCommandSigner.LoadPublicKey(base64SpkiPublicKey);
    }

    public bool Verify(CommandEnvelope command, long clockOffsetSeconds = 0)
        => EcdsaCommandSigner.Verify(command, _key, clockOffsetSeconds);

    /// <summary>
    /// Replay entries need to be kept no longer than the signer's freshness window, since older
    /// envelopes already fail Verify.
    /// </summary>
    public int ReplayCacheWindowSeconds => EcdsaCommandSigner.MaxAgeSeconds;

    public void Dispose() => _key.Dispose();
}
