/*
 * Checks that an ECDSA signature over correlation id, method, issue time and transaction id
 * verifies with the matching public key. It also checks that verification fails once any signed
 * field changes, the signature is not Base64, or the verifier's clock moves past the freshness
 * window.
 */
using lanleRa.Gateway.Shared.Models;
using lanleRa.Gateway.Shared.Security;

namespace BackEnd.Tests.Gateway;

public class CommandSigningTests
{
    [Fact]
    public void SignedEnvelopeVerifiesAndAChangedOneDoesNot()
    {
        var keys = EcdsaCommandSigner.GenerateKeyPair();
        using var privateKey = EcdsaCommandSigner.LoadPrivateKey(keys.PrivateKey);
        var issuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var envelope = new CommandEnvelope
        {
            CorrelationId = "c-1", Method = "db-execute", IssuedAt = issuedAt, TransactionId = "tx-9",
            Signature = EcdsaCommandSigner.Sign("c-1", "db-execute", issuedAt, privateKey, "tx-9"),
        };
        using var verifier = new EcdsaCommandVerifier(keys.PublicKey);

        Assert.True(verifier.Verify(envelope));
        // A with-expression copies the record with one member changed, so each assertion tampers
        // with exactly one input; a null TransactionId differs from the signed "tx-9".
        Assert.False(verifier.Verify(envelope with { Method = "db-nonquery" }));
        Assert.False(verifier.Verify(envelope with { TransactionId = null }));
        Assert.False(verifier.Verify(envelope with { Signature = "not*base64" }));
        // Outside the freshness window a valid signature is refused.
        Assert.False(verifier.Verify(envelope, clockOffsetSeconds: EcdsaCommandSigner.MaxAgeSeconds + 5));
    }
}
