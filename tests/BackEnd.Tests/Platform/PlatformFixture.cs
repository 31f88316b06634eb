using Stubs.Platform;

namespace BackEnd.Tests.Platform;

/// <summary>
/// One platform stand-in for all platform tests: SellarioLogin keeps the discovered endpoints in a static,
/// so the DATAHUB_* settings are set once, before the first sign-in; stubs/browser goes first on PATH.
/// </summary>
public sealed class PlatformFixture : IDisposable
{
    public const string DemoAccount = "96f3d52c-df72-4c5f-9a50-40a842cee555", EuAccount = "b84955b6-5e5f-4b1a-8175-91332cc6cda4";
    readonly string? path = Environment.GetEnvironmentVariable("PATH");
    public PlatformStandIn Server { get; } = PlatformStandIn.Start();

    public PlatformFixture()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "stubs", "browser", "xdg-open"))) root = root.Parent!;
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs", "browser") + ":" + path);
        Environment.SetEnvironmentVariable("DATAHUB_AUTHORITY", Server.BaseUrl);
        Environment.SetEnvironmentVariable("DATAHUB_API", Server.BaseUrl + "/");
        Environment.SetEnvironmentVariable("DATAHUB_REGION_API", Server.BaseUrl + "/{region}/");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", path);
        Server.Dispose();
    }
}

[CollectionDefinition("Platform")]
public class PlatformCollection : ICollectionFixture<PlatformFixture>;
