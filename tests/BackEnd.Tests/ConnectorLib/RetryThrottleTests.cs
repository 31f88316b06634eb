/*
 * Tests the retry policy of SellarioRestClient and the Throttle helper. The retry test uses a 1 ms
 * initial delay and no jitter so that retries run at once, and counts the attempts each path
 * receives. The throttle test counts how many tasks run at the same time.
 */
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace BackEnd.Tests.ConnectorLib;

public class RetryThrottleTests
{
    [Fact]
    public async Task Busy_replies_are_retried_and_server_errors_only_for_queries()
    {
        var busyCalls = 0;
        using var server = new LoopbackServer((request, response) =>
        {
            // Only the first /busy call gets 429 with Retry-After 0; every later call succeeds.
            var busy = request.Path == "/busy" && ++busyCalls == 1;
            if (busy) response.AddHeader("Retry-After", "0");
            response.StatusCode = busy ? 429 : request.Path == "/down" ? 503 : 200;
            return "{}";
        });
        using var client = new SellarioRestClient(new SellarioRestClientOptions
        {
            RestClientOptions = new RestClientOptions(server.Url),
            RetryOptions = new RetryOptions { InitialDelay = TimeSpan.FromMilliseconds(1), MaxJitter = TimeSpan.Zero },
        });

        await client.Action(new RestRequest("busy", Method.Post));
        await Assert.ThrowsAsync<ConnectorException>(() => client.Query(new RestRequest("down")));
        await Assert.ThrowsAsync<ConnectorException>(() => client.Action(new RestRequest("down", Method.Post)));

        // /busy is sent twice, because the 429 is retried even for a POST action.
        Assert.Equal(2, server.Requests.Count(r => r.Path == "/busy"));
        // Both /down calls fail with 503; together the query and the action make four attempts.
        Assert.Equal(4, server.Requests.Count(r => r.Path == "/down"));
    }

    [Fact]
    public async Task Throttle_runs_at_most_the_given_number_at_once()
    {
        var running = 0;
        var peak = 0;
        // Six tasks go through Throttle(2); results come back in input order, each number times
        // 10.
        var results = await new Throttle(2).WhenAll(Enumerable.Range(1, 6).Select(n => (Func<Task<int>>)(async () =>
        {
            var now = Interlocked.Increment(ref running);
            // The lock keeps the read and update of peak together; Interlocked covers only the
            // counter.
            lock (this) peak = Math.Max(peak, now);
            await Task.Delay(20);
            Interlocked.Decrement(ref running);
            return n * 10;
        })));

        Assert.Equal([10, 20, 30, 40, 50, 60], results);
        Assert.Equal(2, peak);
    }
}
