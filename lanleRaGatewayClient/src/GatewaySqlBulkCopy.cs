/*
 * Bulk-loads rows from a data reader, DataTable or DataRow array into a destination table through
 * the gateway client rather than over a direct SQL Server connection. Every non-empty write ends
 * in WriteToServerAsync(DbDataReader). That method checks connection and transaction state,
 * derives a column schema from the reader and opens a server-side session with BulkBeginAsync. It
 * then streams MessagePack-packed rows in chunks through BulkChunkAsync and closes with
 * BulkEndAsync, and any failure after the session opens ends it with success false before
 * rethrowing. The session id kept between begin and end lets Dispose abort a write still in
 * progress, and the per-chunk row counts drive SqlRowsCopied.
 */
using System.Buffers;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;
using MessagePack;
using Microsoft.Data.SqlClient;
using SqlBulkCopyColumnMapping = Microsoft.Data.SqlClient.SqlBulkCopyColumnMapping;
using SqlBulkCopyColumnMappingCollection = Microsoft.Data.SqlClient.SqlBulkCopyColumnMappingCollection;
using SqlRowsCopiedEventArgs = Microsoft.Data.SqlClient.SqlRowsCopiedEventArgs;
using SqlRowsCopiedEventHandler = Microsoft.Data.SqlClient.SqlRowsCopiedEventHandler;

namespace lanleRa.Gateway.Client;

public sealed class GatewaySqlBulkCopy : IDisposable, IAsyncDisposable
{
    // Client-side chunking thresholds: flush after 1 MB of packed row bytes or 10K rows,
    // whichever comes first.
    private const int ChunkByteThreshold = 1 << 20;
    private const int ChunkRowThreshold = 10_000;

    private readonly GatewaySqlConnection _connection;
    private readonly SqlBulkCopyOptions _options;
    private readonly GatewaySqlTransaction? _externalTransaction;
    private readonly SqlBulkCopyColumnMappingCollection _mappings;
    private bool _disposed;
    /// <summary>
    /// Holds the session id only while a write sits between BulkBeginAsync and its end or abort, so
    /// Dispose can tell whether there is a session to abort.
    /// </summary>
    private string? _activeSessionId;
    /// <summary>
    /// Row count at which SqlRowsCopied last fired, or would have fired with no subscriber; reset
    /// to zero at the start of each write.
    /// </summary>
    private long _lastNotifiedAt;

    public GatewaySqlBulkCopy(GatewaySqlConnection connection) : this(connection, default, null)
    {
    }

    /// <summary>
    /// Sent in the begin request and passed with every client call of a write, including the end
    /// call but not the abort.
    /// </summary>
    public int BulkCopyTimeout { get; set; } = 30;

    public GatewaySqlBulkCopy(GatewaySqlConnection connection, SqlBulkCopyOptions copyOptions, GatewaySqlTransaction? externalTransaction)
    {
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        _options = copyOptions;
        _externalTransaction = externalTransaction;
        // Only the column mapping collection is kept from this temporary SqlBulkCopy, whose
        // connection is never opened; BuildMappings later reads the caller's mappings from that
        // collection.
        using var sqlConnection = new SqlConnection();
        using var helper = new SqlBulkCopy(sqlConnection);
        _mappings = helper.ColumnMappings;
    }

    public string? DestinationTableName { get; set; }
    public int BatchSize { get; set; }
    public bool EnableStreaming { get; set; }
    public int NotifyAfter { get; set; }
    public event SqlRowsCopiedEventHandler? SqlRowsCopied;
    public SqlBulkCopyColumnMappingCollection ColumnMappings => _mappings;

    /// <summary>
    /// The synchronous overloads block on the async path, so validation and streaming are shared.
    /// </summary>
    public void WriteToServer(DbDataReader reader) => WriteToServerAsync(reader).GetAwaiter().GetResult();
    public void WriteToServer(DataTable table) => WriteToServerAsync(table).GetAwaiter().GetResult();
    public void WriteToServer(DataTable table, DataRowState state) => WriteToServerAsync(table, state).GetAwaiter().GetResult();
    public void WriteToServer(DataRow[] rows) => WriteToServerAsync(rows).GetAwaiter().GetResult();

    public Task WriteToServerAsync(DataTable table, CancellationToken ct = default)
        => WriteToServerAsync(table.CreateDataReader(), ct);

    public Task WriteToServerAsync(DataTable table, DataRowState state, CancellationToken ct = default)
    {
        // Clone copies only the schema, and ImportRow keeps each row's values and state. The test
        // is a bitmask, so Added | Modified copies rows in either state.
        var filtered = table.Clone();
        foreach (DataRow row in table.Rows)
        {
            if ((row.RowState & state) != 0)
                filtered.ImportRow(row);
        }
        return WriteToServerAsync(filtered.CreateDataReader(), ct);
    }

    public Task WriteToServerAsync(DataRow[] rows, CancellationToken ct = default)
    {
        // An empty array returns before any session is opened; otherwise the schema comes from the
        // first row's table.
        if (rows.Length == 0) return Task.CompletedTask;
        var filtered = rows[0].Table.Clone();
        foreach (DataRow row in rows) filtered.ImportRow(row);
        return WriteToServerAsync(filtered.CreateDataReader(), ct);
    }

    public async Task WriteToServerAsync(DbDataReader reader, CancellationToken ct = default)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(GatewaySqlBulkCopy));
        if (_connection.State != ConnectionState.Open)
            throw new InvalidOperationException("The connection must be Open before WriteToServer.");
        if (string.IsNullOrEmpty(DestinationTableName))
            throw new InvalidOperationException("DestinationTableName must be set before WriteToServer.");
        // A connection with an open transaction can only bulk copy through that transaction,
        // passed to the constructor.
        if (_externalTransaction is null && _connection.ActiveTransaction is not null)
        {
            throw new InvalidOperationException(
                "Bulk copy requires the connection's active transaction to be supplied explicitly.");
        }

        // The supplied transaction must belong to this connection and still be its active one; a
        // committed or rolled-back transaction no longer matches ActiveTransaction.
        if (_externalTransaction is not null && (!ReferenceEquals(_externalTransaction.Connection, _connection)
            || !ReferenceEquals(_connection.ActiveTransaction, _externalTransaction)))
        {
            throw new InvalidOperationException(
                "The bulk copy transaction is not associated with this connection or has completed.");
        }

        DbColumnDef[] schema = BuildSourceSchema(reader);
        // SqlDbType.Variant is the type ClrTypeToSqlDbType gives unmapped CLR types. Such
        // columns need an agent that advertises bulkVariantIntegers.
        if (schema.Any(static column => column.TypeCode == (int)SqlDbType.Variant))
        {
            // This runs before BulkBeginAsync, so an unsupported source fails without opening a
            // session; a missing capability entry counts as false.
            if (!_connection.AgentCapabilities.TryGetValue("bulkVariantIntegers", out bool canTransferVariantInteger)
                || !canTransferVariantInteger)
            {
                throw new NotSupportedException(
                    "Bulk sources with object/sql_variant columns require an agent supporting "
                    + "bulkVariantIntegers. Upgrade the agent before using this source.");
            }
        }
        BulkColumnMappingDto[] mappings = BuildMappings();
        byte[] beginRequest = MsgPack.SerializeBulkBeginRequest(
            _connection.Database!,
            DestinationTableName!,
            (int)_options,
            BatchSize,
            BulkCopyTimeout,
            EnableStreaming,
            schema,
            mappings);

        // When an external transaction was supplied, its id goes with the begin call so the
        // session is tied to that transaction.
        string sessionId = await _connection.Client.BulkBeginAsync(
            beginRequest,
            _externalTransaction?.TransactionId,
            ct,
            BulkCopyTimeout).ConfigureAwait(false);
        _activeSessionId = sessionId;
        // Notifications count from zero for each write, so a reused instance starts over.
        _lastNotifiedAt = 0;
        try
        {
            await StreamRowsAsync(reader, sessionId, schema, ct).ConfigureAwait(false);
            // An empty reader sends no chunks but still ends the session with success true.
            await _connection.Client.BulkEndAsync(sessionId, true, ct, BulkCopyTimeout).ConfigureAwait(false);
            _activeSessionId = null;
        }
        catch
        {
            // TryAbortAsync swallows its own errors, so the exception rethrown below is the one
            // from streaming or ending, including a cancellation or an abort requested from
            // SqlRowsCopied.
            await TryAbortAsync(sessionId).ConfigureAwait(false);
            _activeSessionId = null;
            throw;
        }
    }

    /// <summary>
    /// Raises SqlRowsCopied once for each full multiple of NotifyAfter passed since the last
    /// notification, treating the count as a running total. With NotifyAfter 100, a mark of 0 and a
    /// count of 250, it fires for 100 and 200 and leaves the mark at 200. Setting Abort in a
    /// handler throws, which WriteToServerAsync turns into a session abort.
    /// </summary>
    private void MaybeFireRowsCopied(long rowsCopiedSoFar)
    {
        if (NotifyAfter <= 0) return;
        if (SqlRowsCopied is null)
        {
            // With no subscriber the mark jumps to the current count, so skipped multiples are
            // never replayed later.
            _lastNotifiedAt = rowsCopiedSoFar;
            return;
        }
        while (rowsCopiedSoFar - _lastNotifiedAt >= NotifyAfter)
        {
            _lastNotifiedAt += NotifyAfter;
            var args = new SqlRowsCopiedEventArgs(_lastNotifiedAt);
            SqlRowsCopied(this, args);
            if (args.Abort) throw GatewayDbException.FromBulkAbort();
        }
    }

    /// <summary>
    /// Packs each row as a MessagePack array of schema.Length values into a shared buffer and sends
    /// a chunk once the buffer reaches 1 MB or 10,000 rows. The limits are checked after each row,
    /// so a chunk can exceed 1 MB by up to one row.
    /// </summary>
    private async Task StreamRowsAsync(DbDataReader reader, string sessionId, DbColumnDef[] schema, CancellationToken ct)
    {
        var buffer = new ArrayBufferWriter<byte>();
        int rowCount = 0;
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            // A new writer per row over the same buffer; Flush below commits its bytes, so
            // WrittenCount is current for the threshold test.
            var writer = new MessagePackWriter(buffer);
            writer.WriteArrayHeader(schema.Length);
            for (int i = 0; i < schema.Length; i++)
            {
                // Values are read by ordinal in schema order, so each packed array lines up with
                // the column definitions sent in the begin request.
                object? value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                // For Variant columns the integer-specific encoding is tried first. Values it does
                // not take fall back to the generic writer.
                if (!(schema[i].TypeCode == (int)SqlDbType.Variant && WireFormat.TryWriteBulkInteger(ref writer, value)))
                    MsgPack.WriteValue(ref writer, value);
            }
            writer.Flush();
            rowCount++;

            if (buffer.WrittenCount >= ChunkByteThreshold || rowCount >= ChunkRowThreshold)
            {
                await FlushChunkAsync(buffer, rowCount, sessionId, ct).ConfigureAwait(false);
                // A fresh buffer, since the flushed one has already been copied into the chunk
                // array.
                buffer = new ArrayBufferWriter<byte>();
                rowCount = 0;
            }
        }
        // Sends the final partial chunk; a count that ended exactly on a threshold was already
        // flushed.
        if (rowCount > 0)
            await FlushChunkAsync(buffer, rowCount, sessionId, ct).ConfigureAwait(false);
    }

    private async Task FlushChunkAsync(ArrayBufferWriter<byte> rowBuf, int rowCount, string sessionId, CancellationToken ct)
    {
        // The chunk payload is an array header of `rowCount` followed by the packed rows, so
        // splice the header onto the row buffer.
        var rowsHeader = new ArrayBufferWriter<byte>(8);
        var writer = new MessagePackWriter(rowsHeader);
        writer.WriteArrayHeader(rowCount);
        writer.Flush();
        // Header bytes come first, then the rows; for 3 rows the header is a single fixarray byte,
        // and 10,000 rows need a three-byte array16 header.
        var chunkBytes = new byte[rowsHeader.WrittenCount + rowBuf.WrittenCount];
        rowsHeader.WrittenMemory.CopyTo(chunkBytes);
        rowBuf.WrittenMemory.CopyTo(chunkBytes.AsMemory(rowsHeader.WrittenCount));

        // The returned count is passed to MaybeFireRowsCopied as the running total.
        long rowsCopied = await _connection.Client.BulkChunkAsync(sessionId, chunkBytes, ct, BulkCopyTimeout).ConfigureAwait(false);
        MaybeFireRowsCopied(rowsCopied);
    }

    /// <summary>
    /// Builds one column definition per reader field. The type is inferred from the CLR field type,
    /// then overwritten by the schema table's ProviderType, ColumnSize, NumericPrecision and
    /// NumericScale where those columns exist. A reader whose GetSchemaTable throws or returns null
    /// keeps the inferred types and a ColumnSize of 0.
    /// </summary>
    internal static DbColumnDef[] BuildSourceSchema(DbDataReader reader)
    {
        int n = reader.FieldCount;
        var cols = new DbColumnDef[n];

        DataTable? schemaTable = null;
        try
        {
            schemaTable = reader.GetSchemaTable();
        }
        catch
        {
            // Some readers can't provide a schema - fall back to CLR-type-based inference.
        }

        // ProviderType is only meaningful for providers that map it to a System.Data.SqlDbType
        // (i.e. Microsoft.Data.SqlClient readers). Other readers may surface their own provider
        // type ints and the enum→wire TypeCode cast would mis-map them, so fall back to CLR-type
        // inference for those readers.
        var columns = schemaTable?.Columns;
        bool hasProviderType = reader is SqlDataReader or GatewaySqlDataReader
                                && (columns?.Contains("ProviderType") ?? false);
        bool hasColumnSize = columns?.Contains("ColumnSize") ?? false;
        bool hasPrecision = columns?.Contains("NumericPrecision") ?? false;
        bool hasScale = columns?.Contains("NumericScale") ?? false;
        for (int i = 0; i < n; i++)
        {
            cols[i] = new DbColumnDef
            {
                Name = reader.GetName(i),
                TypeCode = (int)ClrTypeToSqlDbType(reader.GetFieldType(i)),
                ColumnSize = 0,
            };

            // Fields beyond the schema table's row count keep only the inferred values.
            if (schemaTable is not null && i < schemaTable.Rows.Count)
            {
                DataRow row = schemaTable.Rows[i];
                if (hasProviderType)
                    cols[i].TypeCode = ReadInt32(row, "ProviderType", cols[i].TypeCode);
                if (hasColumnSize)
                    cols[i].ColumnSize = ReadInt32(row, "ColumnSize", 0);
                if (hasPrecision)
                    cols[i].NumericPrecision = ReadInt32(row, "NumericPrecision", 0);
                if (hasScale)
                    cols[i].NumericScale = ReadInt32(row, "NumericScale", 0);
            }
        }
        return cols;
    }

    /// <summary>
    /// Returns the default for null, DBNull or any value Convert.ToInt32 rejects, such as a
    /// non-numeric string, so one odd schema cell never fails the copy.
    /// </summary>
    private static int ReadInt32(DataRow row, string column, int defaultValue)
    {
        object value = row[column];
        if (value is null || value is DBNull) return defaultValue;
        try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
        catch { return defaultValue; }
    }

    /// <summary>
    /// Copies each mapping's source and destination ordinal and name into wire DTOs in collection
    /// order; with no mappings an empty array is sent.
    /// </summary>
    private BulkColumnMappingDto[] BuildMappings()
    {
        int n = _mappings.Count;
        var mappings = new BulkColumnMappingDto[n];
        for (int i = 0; i < n; i++)
        {
            SqlBulkCopyColumnMapping m = _mappings[i];
            mappings[i] = new BulkColumnMappingDto(m.SourceOrdinal, m.SourceColumn, m.DestinationOrdinal, m.DestinationColumn);
        }
        return mappings;
    }

    // CLR type → SqlDbType wire-int.
    private static SqlDbType ClrTypeToSqlDbType(Type t)
    {
        if (t == typeof(bool)) return SqlDbType.Bit;
        if (t == typeof(byte)) return SqlDbType.TinyInt;
        if (t == typeof(short)) return SqlDbType.SmallInt;
        if (t == typeof(int)) return SqlDbType.Int;
        if (t == typeof(long)) return SqlDbType.BigInt;
        if (t == typeof(float)) return SqlDbType.Real;
        if (t == typeof(double)) return SqlDbType.Float;
        if (t == typeof(decimal)) return SqlDbType.Decimal;
        if (t == typeof(string)) return SqlDbType.NVarChar;
        if (t == typeof(Guid)) return SqlDbType.UniqueIdentifier;
        if (t == typeof(DateTime)) return SqlDbType.DateTime2;
        if (t == typeof(DateTimeOffset)) return SqlDbType.DateTimeOffset;
        if (t == typeof(TimeSpan)) return SqlDbType.Time;
        if (t == typeof(byte[])) return SqlDbType.VarBinary;
        return SqlDbType.Variant;
    }

    /// <summary>
    /// Ends the session with success false and ignores the caller's token, so an already cancelled
    /// write still reaches the server; any error is discarded so the caller's exception is not
    /// replaced.
    /// </summary>
    private async Task TryAbortAsync(string sessionId)
    {
        try
        {
            await _connection.Client.BulkEndAsync(sessionId, success: false, CancellationToken.None, -1).ConfigureAwait(false);
        }
        catch
        {
            // Best-effort.
        }
    }

    public void Close() { /* no-op; we recreate state per WriteToServer call */ }

    /// <summary>
    /// Only a write still in progress leaves a session id here, and it is aborted synchronously.
    /// Repeated calls return at once, and a later write that reaches the reader overload throws
    /// ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        if (_activeSessionId is not null)
        {
            try { TryAbortAsync(_activeSessionId).GetAwaiter().GetResult(); }
            catch { /* best-effort */ }
            _activeSessionId = null;
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        if (_activeSessionId is not null)
        {
            try { await TryAbortAsync(_activeSessionId).ConfigureAwait(false); }
            catch { /* best-effort */ }
            _activeSessionId = null;
        }
    }
}
