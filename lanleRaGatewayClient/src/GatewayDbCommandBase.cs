using System;
using System.Buffers;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;
using MessagePack;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Parameters passed to <see cref="GatewayDbCommandBase{TParameterCollection}.CreateDataReader"/> when a
/// reader-fetching command has produced its initial response. The base command owns transport;
/// the subclass only sees these streaming-ready pieces and decides which reader implementation
/// to wrap around them.
/// </summary>
public sealed class ExecuteReaderResponse
{
    /// <summary>Result-set schema, in column order.</summary>
    public DbColumnDef[] Schema { get; }

    /// <summary>MessagePack stream reader over the response body.</summary>
    public MessagePackStreamReader MsgReader { get; }

    /// <summary>Open HTTP response. The reader holds it for the reader lifetime.</summary>
    public HttpResponseMessage Response { get; }

    /// <summary>Optional — first message after the headers, already pulled before the reader was
    /// created. The reader consumes this before reading further messages from
    /// <see cref="MsgReader"/>.</summary>
    public ReadOnlySequence<byte>? FirstMessage { get; }

    /// <summary>
    /// Per-command cancel token. Captured by reader-backed commands.
    /// </summary>
    public System.Threading.CancellationToken CommandToken { get; }

    /// <summary>
    /// Optional callback the connection injects to deliver <see cref="GatewayInfoMessageEventArgs"/>
    /// to info-message subscribers. <c>null</c> when no subscriber is attached.
    /// </summary>
    public Action<GatewayInfoMessageEventArgs>? InfoMessageDispatcher { get; }

    /// <summary>Idle timeout applied while waiting for the next message on the response stream.</summary>
    public TimeSpan IdleReadTimeout { get; }

    /// <summary>
    /// Stores the pieces as given and validates none of them; a default idleReadTimeout arrives as
    /// TimeSpan.Zero.
    /// </summary>
    public ExecuteReaderResponse(
        DbColumnDef[] schema,
        MessagePackStreamReader msgReader,
        HttpResponseMessage response,
        ReadOnlySequence<byte>? firstMessage,
        CancellationToken commandToken = default,
        Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = null,
        TimeSpan idleReadTimeout = default)
    {
        this.Schema = schema;
        this.MsgReader = msgReader;
        this.Response = response;
        this.FirstMessage = firstMessage;
        this.CommandToken = commandToken;
        this.InfoMessageDispatcher = infoMessageDispatcher;
        this.IdleReadTimeout = idleReadTimeout;
    }
}

/// <summary>
/// Shared base for the streaming-reader paths on both <c>SqlCommand</c> and <c>GatewayCommand</c>.
///
/// <para>Owns the half of <c>SqlCommand.ExecuteDbDataReader</c> that's identical between the two
/// provider shapes: validating that a connection is set, that <c>CommandText</c> is initialized,
/// that no other reader is already open, that the connection is not in a local transaction without
/// the command also binding one, that the command's transaction (if any) is on this connection,
/// snapshotting parameters, finding the enlisted transaction id, kicking off the producer, and
/// transitioning the reader/connection state on both success and close.
/// </para>
///
/// <para><b>What this base stops owning</b> (delegated to the subclass): constructing the
/// concrete reader (<see cref="CreateDataReader"/>).</para>
/// </summary>
/// <typeparam name="TParameterCollection">
/// Concrete parameter-collection type. Constrained to <c>IGatewayParameterCollection</c> so
/// snapshot logic can call <c>ToDbParamDefs()</c> and the no-arg ctor without reflection.
/// </typeparam>
public abstract class GatewayDbCommandBase<TParameterCollection> : DbCommand
    where TParameterCollection : DbParameterCollection, IGatewayParameterCollection, new()
{
    // Held as GatewayDbConnectionBase; the DbConnection setter rejects any other connection type.
    private GatewayDbConnectionBase? _connection;

    // Cached so we can throw a clean "another reader is already open" error.
    // `Connection.HasOpenReader` is also checked, for readers opened by other commands on the
    // same connection; this command-local field covers the single-command case.
    private bool _hasOpenReader;

    /// <summary>
    /// Subclass hook: wraps the streaming-ready pieces produced by <see cref="ExecuteReaderResponse"/>
    /// in a concrete reader implementation. Called after the command has validated preconditions and
    /// the initial reader request has succeeded.
    /// </summary>
    protected internal abstract DbDataReader CreateDataReader(
        ExecuteReaderResponse response,
        DbParamDef[] outputParams,
        CommandBehavior behavior,
        GatewayDbConnectionBase connection,
        Action onClose);

    /// <summary>
    /// Created once through the new() constraint and never replaced, so Parameters always returns
    /// the same collection instance.
    /// </summary>
    private readonly TParameterCollection _parameters = new();

    private string _commandText = "";

    // Each execution derives a per-command linked CTS from this source AND from the user's
    // `CancellationToken`. Cancelling either source — this command's Cancel() or the user's
    // token — cancels the linked source.
    private CancellationTokenSource _commandCts = new();

    private int _commandTimeout = 30;

    /// <inheritdoc />
    public override CommandType CommandType { get; set; } = CommandType.Text;

    protected GatewayDbCommandBase(GatewayDbConnectionBase? connection)
    {
        // A null connection still gets the 30-second default; setting Connection later does not
        // reseed CommandTimeout.
        this._connection = connection;
        // The connection's DefaultCommandTimeout seeds the command;
        // 0 means "infinite" per the spec.
        this.CommandTimeout = connection?.DefaultCommandTimeout ?? 30;
    }

    /// <inheritdoc />
    public override string CommandText
    {
        get => _commandText;
        set
        {
            if (_hasOpenReader)
                throw new InvalidOperationException("CommandText cannot be changed while there is an open DataReader on this command.");
            // Null is stored as "", so the IsNullOrEmpty checks before execution reject it the
            // same way as an empty string.
            _commandText = value ?? "";
        }
    }

    /// <summary>
    /// Returns the configured command timeout in seconds. Default 30 (SqlClient parity). A
    /// value of <c>0</c> means "no command-imposed timeout" per the ADO.NET spec.
    /// </summary>
    public override int CommandTimeout
    {
        get => _commandTimeout;
        set
        {
            // Zero passes this check, so only negative values are rejected.
            if (value < 0)
                throw new ArgumentException($"Invalid CommandTimeout value {value}; the value must be >= 0.", nameof(CommandTimeout));
            _commandTimeout = value;
        }
    }

    /// <summary>
    /// SqlClient parity property; we have no designer host, but the value round-trips for
    /// callers that read/write the flag.
    /// </summary>
    public override bool DesignTimeVisible { get; set; }

    /// <summary>
    /// SqlClient parity property; the value is stored but has no engine-side effect.
    /// </summary>
    public override UpdateRowSource UpdatedRowSource { get; set; }

    /// <summary>Gets or sets the <c>DbConnection</c> used by this <c>DbCommand</c>.</summary>
    protected override DbConnection? DbConnection
    {
        get => _connection;
        set
        {
            if (_hasOpenReader)
                throw new InvalidOperationException("The Connection cannot be changed while there is an open DataReader on this command.");
            // Null is accepted here and only rejected at execution time by RequireConnection.
            _connection = value switch
            {
                null => null,
                GatewayDbConnectionBase typed => typed,
                _ => throw new ArgumentException($"{GetType().Name} requires a {nameof(GatewayDbConnectionBase)}; got {value.GetType().FullName}.", nameof(value)),
            };
        }
    }

    /// <summary>Gets the <c>DbParameterCollection</c>.</summary>
    protected override DbParameterCollection DbParameterCollection => _parameters;

    /// <summary>
    /// Concrete-typed view of <see cref="DbParameterCollection"/> — callers that want to add
    /// <c>GatewayDbParameter</c> or <c>SqlParameter</c> instances directly bind to this without
    /// casting back from the abstract base.
    /// </summary>
    public TParameterCollection Parameters => _parameters;

    /// <summary>
    /// Gets or sets the <c>DbTransaction</c> within which this <c>DbCommand</c> executes. Must be of
    /// the same provider as the connection.
    /// </summary>
    protected override DbTransaction? DbTransaction { get; set; }

    /// <summary>
    /// Attempts to cancel in-progress command execution. Per ADO.NET, this is non-blocking,
    /// idempotent, and safe to call from any thread. The next call to
    /// <see cref="ExecuteDbDataReader"/> uses a fresh <see cref="CancellationTokenSource"/> so a
    /// single <c>DbCommand</c> instance can be reused after a cancellation.
    /// </summary>
    public override void Cancel()
    {
        // Atomically swap the active CTS for a fresh one BEFORE cancelling the old, so a command
        // started after this call never links to an already-cancelled source.
        var oldCts = Interlocked.Exchange(ref _commandCts, new CancellationTokenSource());
        // Dispose disposes whatever source _commandCts holds, so a racing Dispose can hit the old
        // source before it is cancelled.
        try
        {
            oldCts.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Source has already been disposed; nothing left to cancel.
        }
    }

    /// <summary>
    /// Validates that the command can be prepared. There is no server-side prepare handshake
    /// to perform.
    /// </summary>
    public override void Prepare()
    {
        // Checks only connection state and CommandText; an open reader does not block Prepare.
        if (_connection is null)
            throw new InvalidOperationException("Prepare requires the command to have a Connection.");
        if (_connection.State != ConnectionState.Open)
            throw new InvalidOperationException("Prepare requires an open and available Connection. The connection's current state is closed.");
        if (string.IsNullOrEmpty(CommandText))
            throw new InvalidOperationException("Prepare requires the command to have CommandText.");
    }

    /// <summary>
    /// Executes a SQL statement against the connection and returns the number of rows affected.
    /// </summary>
    public override int ExecuteNonQuery()
        => ExecuteNonQueryAsync(CancellationToken.None).GetAwaiter().GetResult();

    /// <inheritdoc />
    public override async Task<int> ExecuteNonQueryAsync(CancellationToken ct)
    {
        // RequireConnection must run before RequireCommandText, which dereferences _connection
        // with the null-forgiving operator.
        var connection = RequireConnection();
        RequireCommandText();
        // Parameters are captured before the await, so changes to the collection during execution
        // do not alter the request.
        var (defs, bound) = SnapshotParameters();
        // Only a GatewayDbTransactionBase supplies an id; a transaction of any other type sends
        // null.
        var transactionId = (DbTransaction as GatewayDbTransactionBase)?.TransactionId;
        // Links this command's current source with the caller's token, so either Cancel() or ct
        // cancels the call.
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_commandCts.Token, ct);
        try
        {
            var fireEventOnUserErrors = connection.FireInfoMessageEventOnUserErrors;
            // The subscriber check is read once at start; handlers attached while the command runs
            // are not wired to this call.
            Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = connection.HasInfoMessageSubscribers
                ? connection.RaiseInfoMessage
                : null;
            var affected = await connection.Client.ExecuteNonQueryAsync(
                CommandText, connection.Database, defs, CommandType, transactionId, CommandTimeout,
                fireEventOnUserErrors, infoMessageDispatcher, linkedCts.Token).ConfigureAwait(false);
            // Output values are copied back only after the call succeeds; on an exception the
            // bound parameters keep their previous values.
            CopyOutputParams(defs, bound);
            return affected;
        }
        finally { linkedCts.Dispose(); }
    }

    /// <summary>
    /// Executes a SQL statement and returns the value of the first column of the first row, or
    /// <c>null</c> if the result set is empty.
    /// </summary>
    /// <remarks>
    /// The first-cell scalar value is decoded via the <see cref="MsgPack.ValueDecoder"/>
    /// hook <see cref="DecodeScalarValue"/>.
    /// </remarks>
    public override object? ExecuteScalar()
        => ExecuteScalarAsync(CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>
    /// Decodes a top-level scalar cell from the streaming msgpack scalar response into a CLR
    /// value.
    /// </summary>
    /// <remarks>
    /// Default implementation: <see cref="MsgPack.ReadValueForNamespace"/> against the column's
    /// type namespace. Subclasses with a different decode shape override this method.
    /// </remarks>
    /// <param name="reader">
    /// Msgpack reader positioned at the start of the scalar cell. The method advances the reader
    /// past the cell.
    /// </param>
    /// <param name="ns">
    /// Type namespace for the result column.
    /// </param>
    /// <param name="code">
    /// Data type code for the result column.
    /// </param>
    internal virtual object? DecodeScalarValue(ref MessagePackReader reader, TypeNamespace ns, int code)
        => MsgPack.ReadValueForNamespace(ref reader, ns, code);

    /// <inheritdoc />
    public override async Task<object?> ExecuteScalarAsync(CancellationToken ct)
    {
        var connection = RequireConnection();
        RequireCommandText();
        var (defs, bound) = SnapshotParameters();
        var transactionId = (DbTransaction as GatewayDbTransactionBase)?.TransactionId;
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_commandCts.Token, ct);
        try
        {
            var fireEventOnUserErrors = connection.FireInfoMessageEventOnUserErrors;
            Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = connection.HasInfoMessageSubscribers
                ? connection.RaiseInfoMessage
                : null;
            // DecodeScalarValue is passed as a delegate, so a subclass override decides how the
            // first cell is decoded.
            var value = await connection.Client.ExecuteScalarAsync(
                CommandText, connection.Database, defs, CommandType, transactionId, CommandTimeout,
                fireEventOnUserErrors, infoMessageDispatcher, linkedCts.Token,
                DecodeScalarValue).ConfigureAwait(false);
            CopyOutputParams(defs, bound);
            return value;
        }
        finally { linkedCts.Dispose(); }
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        => ExecuteDbDataReaderAsync(behavior, CancellationToken.None).GetAwaiter().GetResult();

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken ct)
    {
        var connection = RequireConnection();
        RequireCommandText();

        var (defs, bound) = SnapshotParameters();
        var transactionId = (DbTransaction as GatewayDbTransactionBase)?.TransactionId;
        // CloseConnection is handled locally; only the remaining behavior flags go to the server.
        var commandBehavior = (int)(behavior & (CommandBehavior.SingleResult | CommandBehavior.SchemaOnly
            | CommandBehavior.KeyInfo | CommandBehavior.SingleRow | CommandBehavior.SequentialAccess));
        // Snapshot the command's CTS once; `Cancel()` replaces it with a fresh one, and both the
        // linked source and the command token passed below must come from the same snapshot.
        var commandCts = _commandCts;
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(commandCts.Token, ct);
        try
        {
            var fireEventOnUserErrors = connection.FireInfoMessageEventOnUserErrors;
            Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = connection.HasInfoMessageSubscribers
                ? connection.RaiseInfoMessage
                : null;
            // linkedCts is disposed when this method returns, while the reader outlives it.
            // commandCts.Token is passed separately so Cancel() can still reach an open reader;
            // the caller's ct covers only the initial request.
            var response = await connection.Client.ExecuteReaderAsync(
                CommandText, connection.Database, defs, CommandType, transactionId, CommandTimeout, commandBehavior,
                fireEventOnUserErrors, infoMessageDispatcher, commandCts.Token, linkedCts.Token).ConfigureAwait(false);

            // Both flags are set only after the request succeeds, so a failed request leaves the
            // command and the connection free for another reader.
            _hasOpenReader = true;
            connection.OnReaderOpened();

            // Mutable holder for read-side cleanup. The subclass receives the same Action this
            // method registers and is expected to invoke it when its reader closes.
            GatewayDbDataReaderBase? readerInstance = null;
            // The callback captures the same defs and bound snapshot, so output values reach the
            // parameters that were bound at execution time.
            var reader = CreateDataReader(response, defs, behavior, connection, onClose: () =>
            {
                // OUTPUT parameters are copied back into the caller's bound parameters;
                // CopyOutputParams skips Input-direction slots.
                CopyOutputParams(defs, bound);
                // Output values are copied before the open-reader flags are cleared.
                _hasOpenReader = false;
                if (readerInstance is not null)
                    connection.UnregisterOpenReader(readerInstance);
                connection.OnReaderClosed();
            });

            // Only readers that derive from GatewayDbDataReaderBase are registered, and only those
            // are unregistered in onClose.
            readerInstance = reader as GatewayDbDataReaderBase;
            if (readerInstance is not null)
                connection.RegisterOpenReader(readerInstance);

            return reader;
        }
        finally { linkedCts.Dispose(); }
    }

    /// <summary>
    /// Fails synchronously when no connection has been set on the command. The same check fires
    /// on <c>ExecuteNonQuery</c>, <c>ExecuteScalar</c> and <c>ExecuteReader</c>.
    /// </summary>
    private GatewayDbConnectionBase RequireConnection()
    {
        // ExecuteNonQuery and ExecuteScalar raise this same message.
        if (this._connection is null)
            throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The Connection has not been set on the command.");
        return this._connection;
    }

    private void RequireCommandText()
    {
        // Relies on RequireConnection having run first; the null-forgiving dereference below
        // assumes _connection is set.
        if (string.IsNullOrEmpty(CommandText))
            throw new InvalidOperationException("ExecuteReader: CommandText property has not been initialized.");
        // The connection check covers the cross-command case (separate DbCommand instances
        // sharing one DbConnection); the local check covers the single-command case.
        if (_hasOpenReader || (_connection?.HasOpenReader ?? false))
            throw new InvalidOperationException("There is already an open DataReader associated with this Command which must be closed first.");

        // If the connection is in a local transaction the command MUST also have its
        // Transaction property set; otherwise the work would run outside the pending transaction.
        var connection = _connection!;
        // A bound transaction that is not a GatewayDbTransactionBase counts as no transaction
        // here.
        var localTx = DbTransaction as GatewayDbTransactionBase;
        if (localTx is null && connection.ActiveTransaction is not null)
            throw new InvalidOperationException("ExecuteReader requires the command to have a transaction when the connection assigned to the command is in a pending local transaction.");

        // If the command IS bound to a transaction, it MUST belong to its own connection.
        if (localTx is not null && !ReferenceEquals(localTx.Connection, connection))
            throw new InvalidOperationException("The transaction is either not associated with the current connection or has been completed.");
    }

    private (DbParamDef[] Defs, DbParameter[] Bound) SnapshotParameters()
    {
        // Parameter objects are captured by reference in collection order. CopyOutputParams pairs
        // them with defs by index, so both arrays must come from the same moment.
        var bound = new DbParameter[_parameters.Count];
        for (var i = 0; i < bound.Length; i++)
            bound[i] = _parameters[i];
        return (_parameters.ToDbParamDefs(), bound);
    }

    /// <summary>
    /// Copies values from the <see cref="DbParamDef"/>s back into the caller's
    /// <see cref="DbParameter"/>s for every direction other than
    /// <see cref="ParameterDirection.Input"/>. Input parameters are left untouched so the
    /// caller's bound value is not clobbered. Iteration is bounded by the shorter of the two arrays.
    /// </summary>
    private static void CopyOutputParams(DbParamDef[] defs, DbParameter[] bound)
    {
        // If the arrays differ in length, the extra entries are skipped rather than indexed out of
        // range.
        for (var i = 0; i < bound.Length && i < defs.Length; i++)
        {
            // InputOutput, Output and ReturnValue parameters are all overwritten, including with
            // null values from defs.
            if (bound[i].Direction != ParameterDirection.Input)
                bound[i].Value = defs[i].Value;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Best-effort dispose: swallow the race with a concurrent dispose rather than
            // crash the Dispose path.
            try { _commandCts.Dispose(); }
            catch (ObjectDisposedException) { }
        }
        // Only the current source is disposed; sources replaced by Cancel() are cancelled but not
        // disposed here.
        base.Dispose(disposing);
    }
}
