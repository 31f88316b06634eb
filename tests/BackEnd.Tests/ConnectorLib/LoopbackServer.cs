using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BackEnd.Tests.ConnectorLib;

public sealed record LoopbackRequest(string Method, string Path, NameValueCollection Headers, string Body)
{
    /// <summary>
    /// Path holds only path and query, so a host is prefixed to let Uri split off the query string.
    /// </summary>
    public NameValueCollection Query => System.Web.HttpUtility.ParseQueryString(new Uri("http://loopback" + Path).Query);
}

/// <summary>An HTTP server on 127.0.0.1 and a free port; respond sets the status and headers and returns the body.</summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public List<LoopbackRequest> Requests { get; } = [];
    public string Url { get; }

    public LoopbackServer(Func<LoopbackRequest, HttpListenerResponse, string> respond)
    {
        // Binding a TcpListener to port 0 lets the system choose a free port; it is stopped so
        // that HttpListener can take the port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var request = new LoopbackRequest(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                    context.Request.Headers, await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                // The request is recorded before respond runs, so a request whose handler throws
                // is still listed.
                lock (Requests) Requests.Add(request);
                context.Response.ContentType = "application/json";
                string body;
                try { body = respond(request, context.Response); }
                catch (Exception ex) { context.Response.StatusCode = 500; body = ex.Message; }
                var bytes = Encoding.UTF8.GetBytes(body);
                // Content length is the UTF-8 byte count, not the string length, so bodies with
                // non-ASCII text are framed correctly.
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
