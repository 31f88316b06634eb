using Stubs.SqlServer;

namespace BackEnd.Tests.SqlServer;

/// <summary>
/// Runs the SQL Server stand-in (stubs/SqlServer) in-process on a free loopback port, with the demo
/// databases from its data/ scripts; Service and Credentials are shaped as the NAV connector's DatabaseHelper reads them.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    public const string User = "sa";
    public const string Password = "Fixture#Pass1";
    public const string NavDatabase = "NAVDEMO";
    public const string SalesDatabase = "SALESDB";

    readonly SqlServerStandIn server = SqlServerStandIn.Start(0, User, Password);

    public string Server => "127.0.0.1";
    public int Port => server.Port;

    public Dictionary<string, string> Service(string database) => new() { ["Server"] = Server, ["Port"] = Port.ToString(), ["Database"] = database };

    public Dictionary<string, string> Credentials(string password = Password) => new() { ["Username"] = User, ["Password"] = password };

    public void Dispose() => server.Dispose();
}
