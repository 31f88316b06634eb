namespace lanleRa.Gateway.Shared;

/// <summary>
/// Single source of truth for the on-disk locations the gateway agent uses.
///
/// Layout (under %ProgramData% by default):
///   lanleRa Solutions\Gateway\connections\*.dat   - one per registered connection
///   lanleRa Solutions\Gateway\gateway-settings.dat - operational tuning (timeouts, proxy)
///
/// Every component derives paths from these helpers so agent, enroll, and ConfigApp never drift
/// apart. The GATEWAY_* environment variables are test/automation overrides (integration harness).
/// </summary>
public static class GatewayPaths
{
    /// <summary>Folder holding one encrypted config file per registered connection (<c>&lt;name&gt;.dat</c>).</summary>
    public static string GetConnectionsFolder()
    {
        // A blank or whitespace override is ignored and the ProgramData default is used.
        var overridePath = Environment.GetEnvironmentVariable("GATEWAY_CONNECTIONS_FOLDER");
        if (!string.IsNullOrWhiteSpace(overridePath))
            return overridePath;

        // CommonApplicationData is machine-wide, matching the LocalMachine DPAPI scope, so any
        // account on the machine resolves the same folder.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "lanleRa Solutions", "Gateway", "connections");
    }

    /// <summary>Encrypted agent operational settings file, shared by all connections.</summary>
    public static string GetSettingsFilePath()
    {
        // Overrides the full file path, not a folder; the directory is created on first write.
        var overridePath = Environment.GetEnvironmentVariable("GATEWAY_SETTINGS_FILE");
        if (!string.IsNullOrWhiteSpace(overridePath))
            return overridePath;

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "lanleRa Solutions", "Gateway", "gateway-settings.dat");
    }

    /// <summary>Folder holding the agent's file logs.</summary>
    public static string GetLogsFolder()
    {
        // Each folder override is read on every call, so changing the variable mid-process changes
        // the result.
        var overridePath = Environment.GetEnvironmentVariable("GATEWAY_LOGS_FOLDER");
        if (!string.IsNullOrWhiteSpace(overridePath))
            return overridePath;

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "lanleRa Solutions", "Gateway", "logs");
    }
}
