using System.Reflection;

namespace lanleRa.Gateway.Shared;

/// <summary>
/// Gateway protocol version constants. Major must match between gateway and agent exactly - a
/// major mismatch produces ERR_PROTOCOL_MAJOR_MISMATCH and refuses the session. Minor is
/// negotiated downward; if agent (1.M) supports M &lt; gateway (1.N) then effective = 1.M.
/// AgentAssemblyVersion is derived from the entry assembly version at runtime so the .csproj
/// /Directory.Build.props is the single source - never duplicate it as a constant.
/// </summary>
public static class ProtocolVersion
{
    /// <summary>
    /// Changing Major breaks every agent of the other major; a compatible addition goes in Minor.
    /// </summary>
    public const int Major = 1;
    public const int Minor = 2;

    public const int MinSupportedMajor = 1;

    public static string AgentAssemblyVersion { get; } =
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
        ?? typeof(ProtocolVersion).Assembly.GetName().Version?.ToString()
        ?? "0.0.0.0";
}
