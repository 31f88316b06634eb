/*
 * Tests ConnectorPipeline, which wraps a TestConnector in a chain of IConnectorMiddleware and runs
 * each step around the connector call. Step turns a lambda into middleware, so a test can record
 * what each step sees or answer on its own. One test checks call order and that
 * CredentialBindingMiddleware swaps in its configured credentials for the steps inside it, leaving
 * the caller's dictionary unchanged. The other checks that a step returning its own response is
 * what the caller gets.
 */
using lanleRa.ConnectorLib;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests.ConnectorLib;

public class ConnectorPipelineTests
{
    private sealed class Step(Func<BaseRequest, Func<Task<object?>>, Task<object?>> body) : IConnectorMiddleware
    {
        /// <summary>
        /// The lambda's next works on object?, so the typed next is boxed through it and the step's
        /// result is cast back to TResponse; a step returning another type makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public async Task<TResponse> InvokeAsync<TResponse>(BaseRequest request, Func<Task<TResponse>> next) =>
            (TResponse)(await body(request, async () => await next()))!;
    }

    private readonly TestConnector _inner = new(new ServiceCollection().BuildServiceProvider());

    [Fact]
    public async Task Middleware_runs_in_order_around_the_call_with_bound_credentials()
    {
        var seen = new List<string>();
        // Each recorded step logs its name with the ApiKey it sees, then passes the request on
        // unchanged.
        Step Record(string name) => new((request, next) =>
        {
            seen.Add(name + ":" + request.Credentials["ApiKey"]);
            return next();
        });
        var pipeline = new ConnectorPipeline(_inner, Record("outer"),
            new CredentialBindingMiddleware(credentials: new Dictionary<string, string> { ["ApiKey"] = "configured" }), Record("inner"));
        var callerCredentials = new Dictionary<string, string> { ["ApiKey"] = "caller" };

        var response = await pipeline.Validate(new ValidateRequest { Credentials = callerCredentials });

        // Middleware arguments run outer to inner: "outer" sees the caller's key, and "inner",
        // placed after the binding step, sees the configured one.
        Assert.Equal(["outer:caller", "inner:configured"], seen);
        Assert.Equal("configured", response.Message);
        Assert.Equal("caller", callerCredentials["ApiKey"]);
    }

    [Fact]
    public async Task Middleware_can_answer_without_calling_the_connector()
    {
        var pipeline = new ConnectorPipeline(_inner,
            new Step((_, _) => Task.FromResult<object?>(new ValidateResponse(false, "blocked"))));

        // The inner connector would throw: the request carries no credentials.
        var response = await pipeline.Validate(new ValidateRequest());

        Assert.Equal("error", response.Status);
        Assert.Equal("blocked", response.Message);
    }
}
