namespace lanleRa.Gateway.Client;

using System.Data.Common;

/// <summary>
/// SQL Server provider factory for the Gateway ADO.NET client.
/// </summary>
public sealed class GatewaySqlProviderFactory : DbProviderFactory
{
    /// <summary>Singleton instance used to register the factory.</summary>
    public static readonly GatewaySqlProviderFactory Instance = new();

    /// <summary>The invariant provider name ("lanleRa.Gateway").</summary>
    public const string InvariantName = "lanleRa.Gateway";

    /// <summary>
    /// Private so Instance is the only factory object.
    /// </summary>
    private GatewaySqlProviderFactory() { }

    /// <inheritdoc />
    public override DbCommand CreateCommand() => new GatewaySqlCommand(null);
    /// <inheritdoc />
    public override DbParameter CreateParameter() => new GatewaySqlParameter();
    /// <inheritdoc />
    public override DbConnection CreateConnection() => new GatewaySqlConnection();
    /// <inheritdoc />
    public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    /// <inheritdoc />
    public override DbDataAdapter CreateDataAdapter() => new GatewaySqlDataAdapter();
    /// <inheritdoc />
    public override DbCommandBuilder CreateCommandBuilder() =>
        new GatewaySqlCommandBuilder();

    /// <inheritdoc />
    public override bool CanCreateDataAdapter => true;
    /// <inheritdoc />
    public override bool CanCreateCommandBuilder => true;
}
