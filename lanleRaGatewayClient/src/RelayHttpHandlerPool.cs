/*
 * Caches one SocketsHttpHandler per relay URL so callers to the same relay share its connection
 * pool.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;

namespace lanleRa.Gateway.Client;

internal static class RelayHttpHandlerPool
{
    static readonly ConcurrentDictionary<string, HttpMessageHandler> _handlers =
        new(StringComparer.OrdinalIgnoreCase);

    internal static HttpMessageHandler Get(string relayUrl)
        => _handlers.GetOrAdd(NormalizeKey(relayUrl), _ => CreateHandler());

    static string NormalizeKey(string relayUrl) => relayUrl.Trim().TrimEnd('/');

    /// <summary>
    /// Pooled connections are replaced after 15 minutes, since cached handlers are never removed.
    /// </summary>
    static HttpMessageHandler CreateHandler() => new SocketsHttpHandler
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(15)
    };
}
