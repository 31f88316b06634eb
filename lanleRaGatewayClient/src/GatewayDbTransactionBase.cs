/*
 * Manages one server-side transaction on a gateway connection, identified by TransactionId. Commit
 * and rollback post the id to gateway control endpoints through the connection's client, and the
 * sync methods block on the async ones. When an outcome is reached, or may have been reached,
 * Complete marks the transaction finished, asks the connection to clear it and drops the
 * reference. After that, further calls throw. Dispose and connection close roll back a transaction
 * that is still open and ignore any failure.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace lanleRa.Gateway.Client;

public abstract class GatewayDbTransactionBase : DbTransaction
{
    // _connection is nulled once the transaction completes; keep it nullable so the DbTransaction.DbConnection
    // override can satisfy its non-nullable contract via `_connection!` at the call site.
    private GatewayDbConnectionBase? _connection;
    /// <summary>
    /// The id sent with each commit and rollback request to name the server-side transaction.
    /// </summary>
    internal readonly string TransactionId;

    /// <summary>
    /// ThrowIfFinished checks both flags: _completed once an outcome may exist, and _disposed once
    /// disposal has run.
    /// </summary>
    private bool _completed;
    private bool _disposed;

    protected GatewayDbTransactionBase(GatewayDbConnectionBase connection, string transactionId, IsolationLevel isolationLevel)
    {
        _connection = connection;
        TransactionId = transactionId;
        IsolationLevel = isolationLevel;
    }

    public override IsolationLevel IsolationLevel { get; }

    protected override DbConnection DbConnection => _connection!;

    /// <summary>
    /// GetAwaiter().GetResult() rethrows the original exception instead of wrapping it in an
    /// AggregateException.
    /// </summary>
    public override void Commit()
        => CommitAsync().GetAwaiter().GetResult();

    public override void Rollback()
        => RollbackAsync().GetAwaiter().GetResult();

    public override async Task CommitAsync(CancellationToken ct = default)
    {
        ThrowIfFinished();
        ct.ThrowIfCancellationRequested();
        // Capture before we null it out: the catch arm still needs the connection to call ClearTransaction.
        var conn = _connection!;
        // The filter skips the catch only for a GatewayDbException flagged as undelivered; the
        // transaction then stays open, so the caller can retry or roll back.
        try
        {
            await conn.Client.PostTransactionControlAsync("/api/db-commit-tx", TransactionId, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!IsKnownUndelivered(ex))
        {
            // Any other failure may have already applied the commit; completing keeps the local state in step.
            Complete(conn);
            throw;
        }
        Complete(conn);
    }

    public override async Task RollbackAsync(CancellationToken ct = default)
    {
        ThrowIfFinished();
        ct.ThrowIfCancellationRequested();
        var conn = _connection!;
        try
        {
            await conn.Client.PostTransactionControlAsync("/api/db-rollback-tx", TransactionId, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!IsKnownUndelivered(ex))
        {
            // A failed rollback that may have been delivered is treated as finished.
            Complete(conn);
            throw;
        }
        Complete(conn);
    }

    private void Complete(GatewayDbConnectionBase conn)
    {
        _completed = true;
        conn.ClearTransaction(this);
        _connection = null;
    }

    /// <summary>
    /// Any other exception type, including cancellation, counts as possibly delivered and completes
    /// the transaction.
    /// </summary>
    private static bool IsKnownUndelivered(Exception ex)
        => ex is GatewayDbException { IsKnownUndelivered: true };

    /// <summary>
    /// Rolls back with CancellationToken.None so caller cancellation cannot cut the request short,
    /// ignores any failure and marks the transaction complete regardless.
    /// </summary>
    internal void OnConnectionClosing()
    {
        if (_completed || _disposed)
        {
            return;
        }
        var conn = _connection;
        // With no connection to send through, the transaction is marked finished without a
        // request.
        if (conn is null)
        {
            _completed = true;
            return;
        }

        try
        {
            conn.Client.PostTransactionControlAsync("/api/db-rollback-tx", TransactionId, CancellationToken.None)
                .GetAwaiter().GetResult();
        }
        catch
        {
        }
        Complete(conn);
    }

    protected override void Dispose(bool disposing)
    {
        // The rollback runs only when disposing is true and the transaction is still open, and any
        // rollback error is swallowed so disposal does not throw.
        if (disposing && !_completed && !_disposed)
        {
            try
            {
                Rollback();
            }
            catch
            {
            }
        }
        // Runs even after completion; the _disposed check inside makes repeated calls harmless.
        FinalizeDispose();
        base.Dispose(disposing);
    }

    public override async ValueTask DisposeAsync()
    {
        if (!_completed && !_disposed)
        {
            try
            {
                await RollbackAsync().ConfigureAwait(false);
            }
            catch
            {
            }
        }
        FinalizeDispose();
        await base.DisposeAsync().ConfigureAwait(false);
    }

    private void FinalizeDispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // After Complete, _connection is already null, so only a transaction that never completed
        // clears itself here.
        _connection?.ClearTransaction(this);
        _connection = null;
    }

    /// <summary>
    /// The disposal check comes first, so an object that is both completed and disposed reports
    /// ObjectDisposedException.
    /// </summary>
    private void ThrowIfFinished()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }
        if (_completed)
        {
            throw new InvalidOperationException("This " + GetType().Name + " has completed; it is no longer usable.");
        }
    }
}
