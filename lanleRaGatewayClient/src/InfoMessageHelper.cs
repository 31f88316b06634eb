/*
 * Turns the informational frames received from the server into a single
 * GatewayInfoMessageEventArgs by copying each frame, field by field and in arrival order, into a
 * GatewayInfoMessageError.
 */
namespace lanleRa.Gateway.Client;

internal static class InfoMessageHelper
{
    /// <summary>
    /// A null list and an empty list both throw, so the returned args always hold at least one
    /// error.
    /// </summary>
    public static GatewayInfoMessageEventArgs Build(IReadOnlyList<InfoFrameData>? frames)
    {
        ArgumentNullException.ThrowIfNull(frames, nameof(frames));

        if (frames.Count == 0)
        {
            throw new ArgumentException("At least one frame is required.", nameof(frames));
        }

        // Sized to the frame count because exactly one error is added per frame.
        var errors = new List<GatewayInfoMessageError>(frames.Count);

        foreach (var frame in frames)
        {
            errors.Add(new GatewayInfoMessageError(
                frame.Number,
                frame.State,
                frame.Class,
                frame.LineNumber,
                frame.Procedure,
                frame.Server,
                frame.Message));
        }

        // The source is always reported as "lanleRa.Gateway".
        return new GatewayInfoMessageEventArgs(errors, "lanleRa.Gateway");
    }

    /// <summary>One informational message frame received from the server.</summary>
    internal readonly record struct InfoFrameData(
        int Number,
        byte State,
        byte Class,
        int LineNumber,
        string Procedure,
        string Server,
        string Message);
}
