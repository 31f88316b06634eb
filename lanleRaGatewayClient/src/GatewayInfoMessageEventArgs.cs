using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Mirrors Microsoft.Data.SqlClient.SqlInfoMessageEventArgs with the same shape so consumer code (e.Errors[0].Message
/// and iteration patterns) compiles unchanged across SqlClient and Gateway providers.
/// </summary>
public sealed class GatewayInfoMessageEventArgs : EventArgs
{
    public ReadOnlyCollection<GatewayInfoMessageError> Errors { get; }
    public string Message { get; }
    public string Source { get; }

    /// <summary>
    /// The list is wrapped, not copied, so later changes to it show through Errors; Message is the
    /// first entry's text or empty when there are none.
    /// </summary>
    public GatewayInfoMessageEventArgs(IList<GatewayInfoMessageError> errors, string source = "lanleRa.Gateway")
    {
        ArgumentNullException.ThrowIfNull(errors);
        Errors = new ReadOnlyCollection<GatewayInfoMessageError>(errors);
        Message = errors.Count > 0 ? errors[0].Message : "";
        Source = source;
    }
}

/// <summary>Mirrors Microsoft.Data.SqlClient.SqlError so GatewayInfoMessageEventArgs.Errors entries
/// expose the same property surface (Message, LineNumber) callers read on SqlError.</summary>
public sealed class GatewayInfoMessageError
{
    public int Number { get; }
    public byte State { get; }
    public byte Class { get; }
    public int LineNumber { get; }
    public string Procedure { get; }
    public string Server { get; }
    public string Message { get; }

    public GatewayInfoMessageError(int number, byte state, byte @class, int lineNumber,
        string procedure, string server, string message)
    {
        Number = number;
        State = state;
        Class = @class;
        LineNumber = lineNumber;
        Procedure = procedure;
        Server = server;
        Message = message;
    }
}
