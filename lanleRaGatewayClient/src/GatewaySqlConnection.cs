/*
 * Specializes the shared connection base for SQL Server. Commands it creates are
 * GatewaySqlCommand, its provider factory is GatewaySqlProviderFactory, and transactions are built
 * as GatewaySqlTransaction. The typed BeginTransactionAsync and ActiveGatewayTransaction depend on
 * that transaction factory for their casts.
 */
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

public sealed class GatewaySqlConnection : GatewayDbConnectionBase
{
    public GatewaySqlConnection() { }
    public GatewaySqlConnection(string connectionString) : base(connectionString) { }
    public GatewaySqlConnection(string enrollmentToken, string database) : base(enrollmentToken, database) { }
    public GatewaySqlConnection(string enrollmentToken, string database, bool sharedHttpClient) : base(enrollmentToken, database, sharedHttpClient) { }
    internal GatewaySqlConnection(string enrollmentToken, string database, HttpClient http) : base(enrollmentToken, database, http) { }

    protected override DbCommand CreateDbCommand() => new GatewaySqlCommand(this);
    protected override DbProviderFactory DbProviderFactory => GatewaySqlProviderFactory.Instance;

    /// <summary>
    /// The cast in BeginTransactionAsync below relies on this factory returning a
    /// GatewaySqlTransaction.
    /// </summary>
    protected override GatewayDbTransactionBase CreateTransaction(string transactionId, IsolationLevel isolationLevel)
        => new GatewaySqlTransaction(this, transactionId, isolationLevel);

    public new async Task<GatewaySqlTransaction> BeginTransactionAsync(
        IsolationLevel isolationLevel = IsolationLevel.ReadCommitted,
        CancellationToken ct = default)
        => (GatewaySqlTransaction)await base.BeginTransactionAsync(isolationLevel, ct).ConfigureAwait(false);

    /// <summary>
    /// Null when there is no active transaction or it is not a GatewaySqlTransaction.
    /// </summary>
    internal GatewaySqlTransaction? ActiveGatewayTransaction => ActiveTransaction as GatewaySqlTransaction;
}
