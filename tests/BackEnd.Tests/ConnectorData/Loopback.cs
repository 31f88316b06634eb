using System.Net;
using System.Net.Sockets;
using System.Text;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

/// <summary>An HTTP server on 127.0.0.1 and a free port, answering each request with the handler's body.</summary>
internal sealed class Loopback : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; }
    /// <summary>Each request as "path?query body".</summary>
    public List<string> Requests { get; } = [];

    public Loopback(Func<HttpListenerContext, string, string> handler)
    {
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
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                lock (Requests) Requests.Add((context.Request.RawUrl + " " + body).TrimEnd());
                var reply = Encoding.UTF8.GetBytes(handler(context, body));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();

    /// <summary>The query parameters of a request, decoded, in order.</summary>
    public static List<string> Query(RestRequest request) =>
        [.. new RestClient("http://127.0.0.1/").BuildUri(request).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString)];
}
