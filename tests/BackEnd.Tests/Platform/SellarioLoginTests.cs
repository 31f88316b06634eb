/*
 * Tests sign-in against the shared platform server: the browser login returns tokens with an API
 * base, and a SellarioHelper built from them reads connectors, accounts and the current account.
 * Further tests cover switching account, refreshing an expiring or rejected token, and a refused
 * sign-in. All tests in the "Platform" collection share one server, so the tests that change
 * TokenLifetime or Refuse restore them in finally.
 */
using Sellario.DataLakeExporter.Helpers;

namespace BackEnd.Tests.Platform;

[Collection("Platform")]
public class SellarioLoginTests(PlatformFixture platform)
{
    /// <summary>
    /// Collects SellarioHelper's log; it is shown as the failure message when the connector list is
    /// null.
    /// </summary>
    readonly StringWriter log = new();
    static Task<SellarioLogin.TokenSet> Login() => SellarioLogin.LoginAsync(CancellationToken.None);

    /// <summary>
    /// Runs the three calls in turn; connector names are sorted so the comparison ignores server
    /// order, and a null means that call failed.
    /// </summary>
    async Task<(List<string>? Connectors, int? Accounts, Guid? Current)> Read(SellarioHelper sellario) =>
        ((await sellario.GetDataLakeConnectors(log))?.Select(c => c.Name!).Order().ToList(), (await sellario.GetAccounts(log))?.Count, await sellario.GetCurrentAccountId(log));

    [Fact]
    public async Task Login_through_the_browser_lists_the_data_lake_connectors_and_accounts()
    {
        var tokens = await Login();
        Assert.Equal(platform.Server.BaseUrl + "/", tokens.Api);
        var (connectors, accounts, current) = await Read(new SellarioHelper(tokens.ToSettings()));
        Assert.True(connectors != null, log.ToString());
        Assert.Equal(["Amazon S3 data lake", "Azure data lake"], connectors);
        Assert.Equal(2, accounts);
        Assert.Equal(Guid.Parse(PlatformFixture.DemoAccount), current);
    }

    [Fact]
    public async Task Switching_the_account_signs_in_again_on_its_regional_api()
    {
        var first = await Login();
        var tokens = await SellarioLogin.SwitchAccountAsync(first.AccessToken, Guid.Parse(PlatformFixture.EuAccount), CancellationToken.None);
        // The EU account's API is the regional template with "eu" filled in for the region.
        Assert.Equal(platform.Server.BaseUrl + "/eu/", tokens.Api);
        var (connectors, _, current) = await Read(new SellarioHelper(tokens.ToSettings()));
        Assert.Equal(["Europe Azure data lake"], connectors);
        Assert.Equal(Guid.Parse(PlatformFixture.EuAccount), current);
    }

    [Fact]
    public async Task An_expiring_or_rejected_token_is_refreshed()
    {
        try
        {
            // Valid on the server but within 5 minutes of expiry: renewed before the call.
            platform.Server.TokenLifetime = TimeSpan.FromMinutes(4);
            var tokens = await Login();
            // Restored before the first helper call, so the renewed token gets a one-hour life.
            platform.Server.TokenLifetime = TimeSpan.FromHours(1);
            var early = tokens.ToSettings();
            Assert.NotNull(await new SellarioHelper(early).GetAccounts(log));
            // A different token in the settings shows it was renewed before the call.
            Assert.NotEqual(tokens.AccessToken, early.Token);
            Assert.True(early.TokenExpiresAt > DateTime.UtcNow.AddMinutes(55));

            // Dead on the server though the program thinks it fresh: the 401 renews it and the call is retried once.
            platform.Server.TokenLifetime = TimeSpan.Zero;
            tokens = await Login();
            platform.Server.TokenLifetime = TimeSpan.FromHours(1);
            var rejected = tokens.ToSettings();
            // A far expiry stops early renewal, so only the server's 401 can trigger the refresh.
            rejected.TokenExpiresAt = DateTime.UtcNow.AddHours(1);
            Assert.Equal(Guid.Parse(PlatformFixture.DemoAccount), await new SellarioHelper(rejected).GetCurrentAccountId(log));
            Assert.NotEqual(tokens.AccessToken, rejected.Token);
        }
        finally { platform.Server.TokenLifetime = TimeSpan.FromHours(1); }
    }

    [Fact]
    public async Task A_refused_sign_in_gives_the_servers_reason()
    {
        platform.Server.Refuse = true;
        try
        {
            // ThrowsAsync matches Exception exactly, not a subclass.
            var e = await Assert.ThrowsAsync<Exception>(Login);
            Assert.Equal("Login was rejected: access_denied - The user refused the sign-in.", e.Message);
        }
        finally { platform.Server.Refuse = false; }
    }
}
