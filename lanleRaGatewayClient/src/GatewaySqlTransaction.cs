namespace lanleRa.Gateway.Client;

using System.Data;

// SQL Server specific transaction type — so GatewaySqlCommand can have a typed Transaction property.
/// <summary>SQL Server transaction handle for Gateway commands.</summary>
public sealed class GatewaySqlTransaction : GatewayDbTransactionBase
{
    /// <summary>
    /// Internal, so only this assembly creates transactions, tied to a connection and a server
    /// transaction id.
    /// </summary>
    internal GatewaySqlTransaction(GatewayDbConnectionBase connection, string transactionId, IsolationLevel isolationLevel)
        : base(connection, transactionId, isolationLevel) { }
}
