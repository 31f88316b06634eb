namespace lanleRa.Gateway.Shared;

/// <summary>
/// Defaults, ceilings, and buffer constants for gateway timeout resolution. Pure logic,
/// no Windows or OS dependencies - covered by unit tests. Resolution locks into one
/// connection at Open() (first call wins); see lanleRa.Gateway.Agent for gateway settings load order.
/// </summary>
public static class GatewayTimeouts
{
    /// <summary>Default per-request ceiling when no operator setting is present.</summary>
    public const int DefaultMaxCommandTimeoutSeconds = 3600;

    /// <summary>
    /// Extra seconds the relay allows beyond Phase 2 command execution for Phase 3 (agent-first
    /// error bubble-back). Keeps outer Phase 1 deadline past downstream Phase 2.
    /// </summary>
    public const int RelayExecutionBufferSeconds = 30;

    /// <summary>
    /// Extra seconds ConfigApp / retail clients wait beyond the effective policy timeout so
    /// long-running commands get a clean policy error instead of an HTTP deadline cut.
    /// </summary>
    public const int ClientRequestBufferSeconds = 60;

    /// <summary>
    /// Resolve effective per-request command timeout (seconds).
    /// -1 = use gateway default; 0 = use max (no server-side bound from this driver);
    /// >0 = client-requested value, clamped to [1, max].
    /// </summary>
    public static int ResolveCommandTimeoutSeconds(int requested, int defaultSeconds, int maxSeconds)
    {
        // A zero or negative ceiling from settings falls back to 3600, so the result is always at
        // least 1.
        if (maxSeconds <= 0)
            maxSeconds = DefaultMaxCommandTimeoutSeconds;

        int effective;
        // Any negative request means default, not only -1; a non-positive default falls back to
        // the ceiling.
        if (requested < 0)
            effective = defaultSeconds > 0 ? defaultSeconds : maxSeconds;
        else if (requested == 0)
            effective = maxSeconds;
        else
            effective = requested;

        // Final clamp: with max 3600, a request of 5000 gives 3600, and a default of 1200 stays
        // 1200.
        if (effective <= 0 || effective > maxSeconds)
            effective = maxSeconds;

        return effective;
    }

    /// <summary>Client HttpClient.Timeout - slightly above effective timeout.</summary>
    public static int ClientHttpDeadlineSeconds(int effectiveSeconds) =>
        effectiveSeconds + ClientRequestBufferSeconds;

    /// <summary>
    /// Relay Phase 2 deadline - matches effective command timeout plus small buffer for WS round-trip.
    /// </summary>
    public static int RelayPhase2Seconds(int effectiveSeconds) =>
        effectiveSeconds + RelayExecutionBufferSeconds;
}
