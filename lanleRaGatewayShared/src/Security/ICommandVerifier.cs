/*
 * Contract for verifying a command envelope, with an optional clock offset.
 */
namespace lanleRa.Gateway.Shared.Security;

public interface ICommandVerifier
{
    bool Verify(Models.CommandEnvelope command, long clockOffsetSeconds = 0);
    int ReplayCacheWindowSeconds { get; }
}
