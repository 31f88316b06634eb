/*
 * Specializes the shared command base for SQL Server. Parameters it creates are
 * GatewaySqlParameter instances, and each reader response is wrapped in a GatewaySqlDataReader
 * with the output parameter definitions, behavior, connection and close callback passed through.
 */
using System.Data;
using System.Data.Common;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

public sealed class GatewaySqlCommand : GatewayDbCommandBase<GatewaySqlParameterCollection>
{
    internal GatewaySqlCommand(GatewayDbConnectionBase connection) : base(connection)
    {
    }

    protected override DbParameter CreateDbParameter() => new GatewaySqlParameter();

    protected internal override DbDataReader CreateDataReader(
        ExecuteReaderResponse response,
        DbParamDef[] outputParams,
        CommandBehavior behavior,
        GatewayDbConnectionBase connection,
        Action onClose)
        => new GatewaySqlDataReader(response, outputParams, behavior, connection, onClose);
}
