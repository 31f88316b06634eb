/*
 * Starts an Azurite blob server and a moto S3 server as child processes on loopback ports chosen
 * at construction, then points the program's endpoint environment variables at them. It waits
 * until each one accepts TCP connections, then creates the "lists" and "tables" containers and the
 * S3 bucket. Container builds shared-key clients for tests to read what the program wrote. Dispose
 * kills both process trees and deletes Azurite's temporary data folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Azure.Storage;
using Azure.Storage.Blobs;

namespace BackEnd.Tests.Export;

/// <summary>
/// Azurite (Azure Blob, from stubs/storage) and moto (S3) on free loopback ports, with the containers
/// and bucket a user creates before a run; the program reaches them through its endpoint settings.
/// </summary>
public sealed class StorageFixture : IDisposable
{
    /// <summary>
    /// Account appears both as the first path segment of AzureEndpoint and as the shared-key
    /// credential name, so the two must match.
    /// </summary>
    public const string Account = "devstoreaccount1", Bucket = "datalake";
    public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    /// <summary>
    /// Passed to Azurite as --location, so each fixture starts on empty storage; Dispose deletes
    /// the folder recursively.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory("azurite").FullName;
    readonly Process azurite, moto;
    public string AzureEndpoint { get; }
    public string S3Endpoint { get; }

    public StorageFixture()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "stubs", "storage", "package.json"))) root = root.Parent!;
        int azurePort = FreePort(), s3Port = FreePort();
        azurite = Start(Path.Combine(root.FullName, "stubs/storage/node_modules/.bin/azurite-blob"),
            $"--blobHost 127.0.0.1 --blobPort {azurePort} --location {data} --skipApiVersionCheck --silent");
        moto = Start("moto_server", $"-H 127.0.0.1 -p {s3Port}");
        // Azurite addresses an account by the first path segment. The doubled braces in the
        // environment value yield a literal "{account}" placeholder rather than this account name.
        AzureEndpoint = $"http://127.0.0.1:{azurePort}/{Account}";
        S3Endpoint = $"http://127.0.0.1:{s3Port}";
        Environment.SetEnvironmentVariable("DATALAKE_AZURE_BLOB_ENDPOINT", $"http://127.0.0.1:{azurePort}/{{account}}");
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", S3Endpoint);
        // Both processes are started before either port is awaited, so they start up concurrently.
        WaitFor(azurePort);
        WaitFor(s3Port);
        foreach (var name in new[] { "lists", "tables" }) Container(name).CreateIfNotExists();
        using var http = new HttpClient();
        // moto creates a bucket on a PUT to its path; .Result blocks because a constructor cannot
        // await, and a non-success status throws and fails the fixture.
        http.PutAsync($"{S3Endpoint}/{Bucket}", null).Result.EnsureSuccessStatusCode();
    }

    public BlobContainerClient Container(string name) => new(new Uri($"{AzureEndpoint}/{name}"), new StorageSharedKeyCredential(Account, Key));

    static int FreePort()
    {
        // Binding to port 0 makes the OS assign an unused port, which is read from LocalEndpoint
        // before the listener is released.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static Process Start(string file, string arguments)
    {
        // Both streams are redirected and read asynchronously so the child's output pipes keep
        // draining while it logs.
        var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    static void WaitFor(int port)
    {
        // Polls every 100 ms. The filter swallows a refused connection only before the 60-second
        // deadline; after that the SocketException propagates.
        for (var deadline = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(100))
        {
            try { using var client = new TcpClient("127.0.0.1", port); return; }
            catch (SocketException) when (DateTime.UtcNow < deadline) { }
        }
    }

    public void Dispose()
    {
        foreach (var process in new[] { azurite, moto })
        {
            // Kill(true) also ends child processes, and waiting for exit happens before the data
            // folder is deleted.
            process.Kill(true);
            process.WaitForExit();
        }
        Directory.Delete(data, true);
    }
}
