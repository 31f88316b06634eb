/*
 * Presents a streamed gateway response of MessagePack frames as an ADO.NET data reader with rows,
 * multiple result sets, a records-affected count and output parameters. The constructor receives
 * the first schema and an already-read first frame. ReadAsync walks Row, Info,
 * EndOfResultSet/ResultSetTail and Error frames, and records where each column's value starts so
 * that derived readers can decode values lazily through DecodeColumn and ReaderAt. NextResultAsync
 * finishes the current set, then reads the next schema and buffers that set's first frame. Every
 * wire read goes through ReadMsgAsync, which combines the command token, an optional idle-stall
 * timer and the caller's token. Close drains unread frames so output parameters get filled, then
 * releases the stream, the response, the token sources and, for CloseConnection, the connection.
 */
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;
using MessagePack;
using System.Buffers;
using System.Data;
using System.Data.Common;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Derived readers supply value decoding and schema metadata; this base owns framing, cursor state
/// and cleanup, and exposes raw column positions through ReaderAt and the Schema* accessors.
/// </summary>
public abstract class GatewayDbDataReaderBase : DbDataReader, IDbColumnSchemaGenerator
{
    /// <summary>
    /// Replaced by NextResultAsyncCore for each new result set; _offsets and _isNull are
    /// reallocated at the same time so their lengths always match it.
    /// </summary>
    private protected DbColumnDef[] _schema;
    private readonly MessagePackStreamReader _msgReader;
    private readonly HttpResponseMessage? _httpResponse;
    private readonly DbParamDef[]? _outputParams;
    private readonly Action? _onClose;
    private readonly GatewayDbConnectionBase? _connectionToClose;  // for CloseConnection
    private readonly CancellationToken _commandToken;              // Command-level cancel source
    private readonly TimeSpan _idleReadTimeout;                    // Zero = disabled
    /// <summary>
    /// Rearmed with CancelAfter before every wire read and set to infinite afterwards, so it only
    /// measures time spent waiting inside a single read; it is rebuilt only after it has actually
    /// fired.
    /// </summary>
    private CancellationTokenSource? _idleTimerCts;                // reusable idle-stall timer
    private CancellationTokenSource? _idleLinkedCts;               // command+idle linked
    /// <summary>
    /// Kept while consecutive reads pass the same caller token, so a loop calling ReadAsync with
    /// one token does not allocate a new linked source for every frame.
    /// </summary>
    private CancellationTokenSource? _callerLinkedCts;             // command+idle+caller, reused while ct stable
    private CancellationToken _callerLinkedFor;                    // which ct _callerLinkedCts was built for
    private protected readonly bool _sequential;
    private readonly bool _singleRow;
    private readonly bool _singleResult;
    /// <summary>
    /// Under SingleRow this is set once the first row is returned, and the next Row frame then ends
    /// the set instead of being surfaced.
    /// </summary>
    private bool _singleRowConsumed;

    private readonly Action<GatewayInfoMessageEventArgs>? _infoMessageDispatcher;

    // Current-row offset table (rebuilt on each successful ReadAsync).
    private protected long[] _offsets;
    /// <summary>
    /// Filled in the same pass as _offsets, so IsDBNull and GetValue can answer for nulls without
    /// decoding anything.
    /// </summary>
    private protected bool[] _isNull;
    /// <summary>
    /// The flags are cleared on each new row, so stale entries left in the cache are never
    /// returned; both arrays are dropped on a schema change because the column count may differ.
    /// </summary>
    private protected object?[]? _decodedCache; // versioned cache, lazily sized
    private protected bool[]? _decodedFlags;

    // Buffer holding the current row's bytes (we keep a slice alive for lazy decoding).
    private protected ReadOnlySequence<byte> _currentRow;

    // A buffered "first" message for the next result set (consumed on NextResultAsync).
    private ReadOnlySequence<byte>? _pendingFirstMsg;

    /// <summary>
    /// Set only from the peeked type of a set's first frame; it stays false when that type cannot
    /// be peeked.
    /// </summary>
    private bool _hasRows;
    /// <summary>
    /// Once true, ReadAsync returns false without touching the stream, and NextResultAsyncCore
    /// skips its drain loop.
    /// </summary>
    private bool _rowsExhausted;     // true once the current result set's EndOfResultSet is consumed
    private bool _hasMoreResultSets; // EndOfResultSet set HasMoreResults
    /// <summary>
    /// When this is still false, Close drains the stream so that the tail and output frames are
    /// consumed.
    /// </summary>
    private bool _allDone;           // all result sets and the output block consumed
    private protected bool _isClosed;
    private protected bool _hasCurrentRow;

    /// <summary>
    /// Stays -1 until a ResultSetTail frame is read; each tail overwrites it, so it reflects the
    /// most recently finished result set.
    /// </summary>
    private int _recordsAffected = -1;
    /// <summary>
    /// Reset to -1 on every new row; under SequentialAccess it holds the highest column touched so
    /// far.
    /// </summary>
    private protected int _lastReadOrdinal = -1;

    internal GatewayDbDataReaderBase(
        ExecuteReaderResponse response,
        DbParamDef[]? outputParams,
        CommandBehavior behavior,
        GatewayDbConnectionBase? connection,
        Action? onClose = null)
    {
        _schema = response.Schema;
        _msgReader = response.MsgReader;
        _httpResponse = response.Response;
        _commandToken = response.CommandToken;
        _idleReadTimeout = response.IdleReadTimeout;
        _outputParams = outputParams;
        _onClose = onClose;
        // The connection is kept only for CloseConnection, so that Close can close it.
        _connectionToClose = (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null;
        _sequential = (behavior & CommandBehavior.SequentialAccess) != 0;
        _singleRow = (behavior & CommandBehavior.SingleRow) != 0;
        _singleResult = (behavior & CommandBehavior.SingleResult) != 0;

        _infoMessageDispatcher = response.InfoMessageDispatcher;

        _offsets = new long[_schema.Length];
        _isNull = new bool[_schema.Length];
        _pendingFirstMsg = response.FirstMessage;

        // If the first message is a terminator (EndOfResultSet), the result set is empty.
        // We determine this by peeking the frame type.
        if (_pendingFirstMsg != null && MsgPack.TryPeekFrameType(_pendingFirstMsg.Value, out var ft))
        {
            _hasRows = ft == FrameType.Row;
        }
    }

    public override int Depth => 0;
    public override int FieldCount { get { ThrowIfClosed(); return _schema.Length; } }
    public override bool HasRows => _hasRows;
    public override bool IsClosed => _isClosed;
    public override int RecordsAffected => _recordsAffected;

    private protected void ThrowIfClosed()
    {
        if (_isClosed) throw new InvalidOperationException("Invalid attempt to call this method when reader is closed.");
    }

    private protected void ThrowIfNoCurrentRow()
    {
        if (_isClosed) throw new InvalidOperationException("Invalid attempt to call this method when reader is closed.");
        if (!_hasCurrentRow) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
    }

    private protected void ThrowIfNoSchema()
    {
        if (_isClosed) throw new InvalidOperationException("Invalid attempt to call this method when reader is closed.");
        // Checks the column count rather than the current row, so names and types can be read
        // before the first Read, while a result with no columns is rejected.
        if (_schema.Length == 0) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
    }

    // Indexer overrides (object[] views).
    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));

    /// <summary>
    /// The synchronous path blocks on the async implementation, so both paths share the same
    /// framing and error handling.
    /// </summary>
    public override bool Read() => ReadAsync(CancellationToken.None).GetAwaiter().GetResult();

    public override async Task<bool> ReadAsync(CancellationToken ct)
    {
        try
        {
            // Cleared before anything else so that an exception or a false return never leaves a
            // row marked as current.
            _hasCurrentRow = false;
            if (_isClosed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            if (_rowsExhausted) return false;

            ReadOnlySequence<byte> msg;

            // The loop repeats only for Info frames; every other frame type returns or throws.
            while (true)
            {
                if (_pendingFirstMsg != null)
                {
                    msg = _pendingFirstMsg.Value;
                    _pendingFirstMsg = null;
                }
                else
                {
                    msg = await ReadRequiredMsgAsync("the next result-stream frame", ct).ConfigureAwait(false);
                }

                var r = new MessagePackReader(msg);
                var ft = MsgPack.ReadFrameHeader(ref r);
                switch (ft)
                {
                    case FrameType.Row:
                        // A second row under SingleRow ends the set without reading its
                        // EndOfResultSet; _allDone stays false, so the remaining frames are left
                        // for Close to drain.
                        if (_singleRow && _singleRowConsumed) { _rowsExhausted = true; _hasCurrentRow = false; return false; }
                        // The reader's cursor is now at the row array (element count followed by values).
                        _currentRow = msg.Slice(r.Consumed);
                        var vr = new MessagePackReader(_currentRow);
                        var count = vr.ReadArrayHeader();
                        // A row must carry exactly one value per schema column, otherwise the
                        // offset table would not line up with the ordinals.
                        if (count != _schema.Length)
                            throw GatewayDbException.FromProtocol(
                                $"Row frame has {count} value(s) but the schema has {_schema.Length} column(s).");
                        // Each value is skipped, not decoded, to record where it starts; for
                        // example a three-column row [1, nil, "ab"] gives offsets 1, 2, 3 (one
                        // header byte, then one-byte values) and null flags false, true, false.
                        for (int i = 0; i < count; i++)
                        {
                            _offsets[i] = vr.Consumed;
                            _isNull[i] = vr.IsNil;
                            vr.Skip();
                        }
                        _lastReadOrdinal = -1;
                        // Clearing only the flags avoids reallocating the cache for every row.
                        if (_decodedFlags != null)
                            Array.Clear(_decodedFlags); // invalidate the decoded-value cache
                        _hasCurrentRow = true;
                        if (_singleRow) _singleRowConsumed = true;
                        return true;

                    // The frame is consumed even when no dispatcher is set or it fails to decode,
                    // and the loop moves on to the next frame.
                    case FrameType.Info:
                        // Normally dispatched while reading; handle defensively.
                        var ir = new MessagePackReader(msg);
                        if (MsgPack.TryReadInfoFrame(ref ir, out int number, out byte state, out byte @class, out int lineNumber, out string? procedure, out string? server, out string? message))
                        {
                            if (_infoMessageDispatcher != null)
                            {
                                var ea = InfoMessageHelper.Build(new[] {
                                    new InfoMessageHelper.InfoFrameData(number, state, @class, lineNumber, procedure, server, message) });
                                _infoMessageDispatcher(ea);
                            }
                        }
                        continue;

                    // The tail decides what follows: a further result set, or the output parameter
                    // block that ends the response.
                    case FrameType.EndOfResultSet:
                        // The tail (HasMoreResults, RecordsAffected) MUST be read from the following frame.
                        var msg2 = await ReadRequiredMsgAsync("the result-set tail frame", ct).ConfigureAwait(false);
                        {
                            var tailReader = new MessagePackReader(msg2);
                            var tft = MsgPack.ReadFrameHeader(ref tailReader);
                            if (tft != FrameType.ResultSetTail)
                                throw GatewayDbException.FromProtocol($"Expected ResultSetTail frame after EndOfResultSet, got {tft}.");
                            if (ReadResultSetTail(ref tailReader))
                            {
                                _hasMoreResultSets = true;
                                // The next frame on the stream is now the next set's schema, which
                                // NextResultAsyncCore reads.
                                _rowsExhausted = true; // current set is done; don't loop again
                            }
                            else
                            {
                                // No more result sets — consume the output param block and mark done.
                                await ReadOutputParamsTailAsync(ct).ConfigureAwait(false);
                                _rowsExhausted = true;
                                _allDone = true;
                            }
                        }
                        // Both branches return false so the caller's row loop ends at the end of
                        // each set.
                        return false;

                    case FrameType.Error:
                        if (MsgPack.TryReadGatewayError(msg, out var errInfo))
                            throw GatewayDbException.FromGatewayError(errInfo!);
                        throw GatewayDbException.FromProtocol("Gateway emitted an Error frame that failed to decode.");

                    default:
                        throw GatewayDbException.FromProtocol(
                            $"Unexpected frame {ft} in result stream.");
                }
            }
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested || _commandToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex) when (IsTransportFailure(ex))
        {
            throw GatewayDbException.FromTransport("mid-result-set", ex);
        }
        catch (Exception ex)
        {
            throw GatewayDbException.FromProtocol("Gateway reader stream failed: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Also unwraps a MessagePack serialization failure whose inner exception is an I/O or HTTP
    /// error, so a connection dropped mid-frame is reported as a transport failure.
    /// </summary>
    private static bool IsTransportFailure(Exception ex) =>
        ex is IOException || ex is HttpRequestException ||
        (ex is MessagePackSerializationException mse && (mse.InnerException is IOException || mse.InnerException is HttpRequestException));

    /// <summary>
    /// The frame is consumed even when no output parameters were supplied, so the stream ends past
    /// the last frame either way.
    /// </summary>
    private async Task ReadOutputParamsTailAsync(CancellationToken ct)
    {
        // After the last result set, the final frame is the output parameter block.
        var outputFrame = await ReadRequiredMsgAsync("the output parameter block", ct).ConfigureAwait(false);
        if (_outputParams != null) MsgPack.PopulateOutputParams(outputFrame, _outputParams);
    }

    // Read the tail fields after reading a ResultSetTail frame's header in `r`.
    // Returns `hasMoreResults` and sets `_recordsAffected`.
    private bool ReadResultSetTail(ref MessagePackReader r)
    {
        // Array header, then HasMoreResults and RecordsAffected.
        r.ReadArrayHeader();
        bool hasMore = r.ReadBoolean();
        _recordsAffected = r.ReadInt32();
        return hasMore;
    }

    // Defensive: if a caller does not drain all result sets (a direct Close()/Dispose(), or an exception
    // above), consume the rest of the response so the underlying HTTP stream — and the shared
    // HttpCompletionOption.ResponseHeadersRead connection — is returned to the pool. Best-effort.
    private GatewayDbException? DrainRemainingFrames()
    {
        return DrainRemainingFramesAsync().GetAwaiter().GetResult();
    }

    // Async version of DrainRemainingFrames — preferred in async contexts.
    private async Task<GatewayDbException?> DrainRemainingFramesAsync()
    {
        GatewayDbException? captured = null;
        try
        {
            while (true)
            {
                ReadOnlySequence<byte> msg;
                if (_pendingFirstMsg != null)
                {
                    msg = _pendingFirstMsg.Value;
                    _pendingFirstMsg = null;
                }
                else
                {
                    // CancellationToken.None is passed, but ReadMsgAsync still applies the command
                    // token and the idle timer.
                    var next = await ReadMsgAsync(CancellationToken.None).ConfigureAwait(false);
                    if (next == null) return captured;
                    msg = next.Value;
                }
                if (RelayHttpClient.TryDispatchInfoFrame(msg, _infoMessageDispatcher))
                    continue;
                var dr = new MessagePackReader(msg);
                var ft = MsgPack.ReadFrameHeader(ref dr);
                switch (ft)
                {
                    case FrameType.Schema:
                        continue;
                    case FrameType.Row:
                        continue;
                    case FrameType.EndOfResultSet:
                        continue;
                    case FrameType.ResultSetTail:
                        ReadResultSetTail(ref dr);
                        continue;
                    case FrameType.OutputParams:
                        if (_outputParams != null) MsgPack.PopulateOutputParams(msg, _outputParams);
                        // Reaching the output block means the response is fully consumed.
                        _allDone = true;
                        return captured;
                    case FrameType.Error:
                        // Record the first error, but keep draining so output parameters are still populated.
                        if (MsgPack.TryReadGatewayError(msg, out var errInfo))
                            captured ??= GatewayDbException.FromGatewayError(errInfo!);
                        else
                            captured ??= GatewayDbException.FromProtocol("Gateway emitted an Error frame that failed to decode.");
                        continue;
                    default:
                        // An unrecognised frame type stops the drain and returns whatever error
                        // was captured so far.
                        return captured;
                }
            }
        }
        catch
        {
            // Transport failure during drain — return whatever was captured so far.
        }
        return captured;
    }

    /// <summary>
    /// Returns null at end of stream; when TryDispatchInfoFrame reports that it handled a frame,
    /// the loop reads again, so the caller receives only frames it did not consume.
    /// </summary>
    private async ValueTask<ReadOnlySequence<byte>?> ReadMsgAsync(CancellationToken ct)
    {
        while (true)
        {
            ReadOnlySequence<byte>? result;
            if (_idleReadTimeout <= TimeSpan.Zero)
            {
                // When neither token can cancel, no linked source is allocated.
                if (!_commandToken.CanBeCanceled && !ct.CanBeCanceled)
                {
                    result = await _msgReader.ReadAsync(ct).ConfigureAwait(false);
                }
                else
                {
                    // A linked source is created and disposed for each read on this path.
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(_commandToken, ct);
                    result = await _msgReader.ReadAsync(linked.Token).ConfigureAwait(false);
                }
            }
            else
            {
                var effectiveCt = ArmIdleRead(ct);
                try
                {
                    result = await _msgReader.ReadAsync(effectiveCt).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (_idleTimerCts!.IsCancellationRequested && !_commandToken.IsCancellationRequested && !ct.IsCancellationRequested)
                {
                    throw GatewayDbException.FromReadTimeout(_idleReadTimeout);
                }
                finally
                {
                    // Runs in finally so the timer is stopped between reads even when the read
                    // fails.
                    DisarmIdleRead();
                }
            }
            if (result == null) return null; // torn down — treat as end-of-stream

            if (RelayHttpClient.TryDispatchInfoFrame(result.Value, _infoMessageDispatcher))
                continue;

            return result;
        }
    }

    /// <summary>
    /// A source that has fired cannot be reset, so it and both linked sources derived from it are
    /// disposed and rebuilt; otherwise all three are reused and CancelAfter restarts the countdown.
    /// For example, two reads with token t share one caller-linked source, and a later read with t2
    /// replaces it.
    /// </summary>
    private CancellationToken ArmIdleRead(CancellationToken ct)
    {
        var prev = _idleTimerCts;
        if (prev != null && prev.IsCancellationRequested)
        {
            _callerLinkedCts?.Dispose(); _callerLinkedCts = null; _callerLinkedFor = default;
            _idleLinkedCts?.Dispose(); _idleLinkedCts = null;
            _idleTimerCts!.Dispose(); _idleTimerCts = null;
        }
        _idleTimerCts ??= new CancellationTokenSource();
        _idleLinkedCts ??= CancellationTokenSource.CreateLinkedTokenSource(_commandToken, _idleTimerCts.Token);
        _idleTimerCts.CancelAfter(_idleReadTimeout);
        // A caller token that cannot cancel adds nothing, so the command-and-idle token is
        // returned directly.
        if (!ct.CanBeCanceled) return _idleLinkedCts.Token;
        if (_callerLinkedCts == null || _callerLinkedFor != ct)
        {
            _callerLinkedCts?.Dispose();
            _callerLinkedCts = CancellationTokenSource.CreateLinkedTokenSource(_idleLinkedCts.Token, ct);
            _callerLinkedFor = ct;
        }
        return _callerLinkedCts.Token;
    }

    // Switch the idle timer off between reads — it must NEVER fire during idle think-time.
    private void DisarmIdleRead()
    {
        var cts = _idleTimerCts;
        if (cts != null && !cts.IsCancellationRequested)
            cts.CancelAfter(Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Turns an end of stream into a protocol error naming the frame that was expected, so callers
    /// never have to handle null.
    /// </summary>
    private protected async ValueTask<ReadOnlySequence<byte>> ReadRequiredMsgAsync(string expected, CancellationToken ct)
    {
        var m = await ReadMsgAsync(ct).ConfigureAwait(false);
        if (m == null)
            throw GatewayDbException.FromProtocol($"Gateway response ended before {expected}.");
        // An Error frame can appear in place of the expected frame.
        // Surface it as a GatewayDbException.
        if (MsgPack.TryReadGatewayError(m.Value, out var errInfo))
            throw GatewayDbException.FromGatewayError(errInfo!);
        return m.Value;
    }

    public override bool NextResult() => NextResultAsync(CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>
    /// Uses the same exception mapping as ReadAsync.
    /// </summary>
    public override async Task<bool> NextResultAsync(CancellationToken ct)
    {
        try
        {
            return await NextResultAsyncCore(ct).ConfigureAwait(false);
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested || _commandToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex) when (IsTransportFailure(ex))
        {
            throw GatewayDbException.FromTransport("mid-result-set", ex);
        }
        catch (Exception ex)
        {
            throw GatewayDbException.FromProtocol("Gateway reader stream failed: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// The current set is finished first through ReadAsync, which also reads its tail and, on the
    /// last set, the output block; only then do the flags say whether another set follows.
    /// </summary>
    private async Task<bool> NextResultAsyncCore(CancellationToken ct)
    {
        if (_isClosed) throw new InvalidOperationException("Invalid attempt to call NextResult when reader is closed.");
        _hasCurrentRow = false;
        if (_allDone) return false;

        // First, drain the current result set if not already exhausted.
        while (!_rowsExhausted && await ReadAsync(ct).ConfigureAwait(false)) { }

        if (!_hasMoreResultSets) return false;
        // Under SingleRow or SingleResult later sets are not surfaced; their frames stay on the
        // stream until Close drains them.
        if (_singleRow || _singleResult) return false;

        // Read the next schema.
        var schemaMsg = await ReadRequiredMsgAsync("the next result-set schema", ct).ConfigureAwait(false);
        // Every per-set cursor field is reset below so that nothing from the previous set's rows
        // or SingleRow state carries over.
        _schema = MsgPack.ReadSchema(schemaMsg);
        _offsets = new long[_schema.Length];
        _isNull = new bool[_schema.Length];
        _decodedCache = null;
        _decodedFlags = null;
        _rowsExhausted = false;
        _hasMoreResultSets = false;
        _singleRowConsumed = false;

        // Buffer the first frame for the next ReadAsync.
        var firstMsg = await ReadRequiredMsgAsync("the next result-set's first row or terminator", ct).ConfigureAwait(false);
        _pendingFirstMsg = firstMsg;
        _hasRows = MsgPack.TryPeekFrameType(firstMsg, out var ft) && ft == FrameType.Row;

        return true;
    }

    public override string GetName(int ordinal) { ThrowIfNoSchema(); return _schema[ordinal].Name; }

    /// <summary>
    /// An exact-case match takes precedence over a case-insensitive one, and the first match wins
    /// in each pass; with columns "id" and "ID", "ID" gives 1 and "Id" gives 0.
    /// </summary>
    public override int GetOrdinal(string name)
    {
        ThrowIfNoSchema();
        for (int i = 0; i < _schema.Length; i++)
            if (string.Equals(_schema[i].Name, name, StringComparison.Ordinal)) return i;
        for (int i = 0; i < _schema.Length; i++)
            if (string.Equals(_schema[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
        throw new IndexOutOfRangeException($"Column '{name}' not found.");
    }

    public override string GetDataTypeName(int ordinal) { ThrowIfNoSchema(); return GetDataTypeNameCore(ordinal); }
    public override Type GetFieldType(int ordinal) { ThrowIfNoSchema(); return GetFieldTypeCore(ordinal); }

    public override bool IsDBNull(int ordinal)
    {
        ThrowIfNoCurrentRow();
        // Checking for null counts as touching the column under SequentialAccess.
        EnsureSequentialAccess(ordinal);
        return _isNull[ordinal];
    }

    public override object GetValue(int ordinal)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        if (_isNull[ordinal]) return DBNull.Value;
        // A decoder that returns null is also reported as DBNull.
        return GetCachedValue(ordinal) ?? (object)DBNull.Value;
    }

    /// <summary>
    /// Copies as many values as both lengths allow; a five-slot array over a three-column row
    /// receives three values and returns 3, and ascending order keeps SequentialAccess satisfied.
    /// </summary>
    public override int GetValues(object[] values)
    {
        ArgumentNullException.ThrowIfNull(values);
        ThrowIfNoCurrentRow();
        int n = Math.Min(values.Length, _schema.Length);
        for (int i = 0; i < n; i++) values[i] = GetValue(i);
        return n;
    }

    // Abstract members the provider readers must implement (decode on demand from the current row).
    protected abstract object DecodeColumn(int ordinal);
    protected abstract DbColumn BuildDbColumn(int ordinal);
    protected abstract DataTable BuildSchemaTable();
    protected abstract Type GetFieldTypeCore(int ordinal);
    protected abstract string GetDataTypeNameCore(int ordinal);

    /// <summary>
    /// The arrays are sized to the current schema on first use after each schema change, and each
    /// column is decoded at most once per row.
    /// </summary>
    private protected object? GetCachedValue(int ordinal)
    {
        _decodedCache ??= new object?[_schema.Length];
        _decodedFlags ??= new bool[_schema.Length];
        if (!_decodedFlags[ordinal])
        {
            _decodedCache[ordinal] = DecodeColumn(ordinal);
            _decodedFlags[ordinal] = true;
        }
        return _decodedCache[ordinal];
    }

    /// <summary>
    /// Repeating the same ordinal is allowed because only smaller ordinals throw; for example,
    /// accessing 0, 2, 2 succeeds, and then 1 throws.
    /// </summary>
    private protected void EnsureSequentialAccess(int ordinal)
    {
        if (!_sequential) return;
        if (ordinal < _lastReadOrdinal)
            throw new InvalidOperationException($"Reader is in CommandBehavior.SequentialAccess mode; cannot access column {ordinal} after column {_lastReadOrdinal}.");
        if (ordinal > _lastReadOrdinal)
            _lastReadOrdinal = ordinal;
    }

    // Protected accessor for subclasses to get a reader positioned at a column's value.
    protected internal MessagePack.MessagePackReader ReaderAt(int ordinal)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        var seq = _currentRow.Slice(_offsets[ordinal]);
        return new MessagePackReader(seq);
    }

    protected internal int SchemaTypeCode(int ordinal) => _schema[ordinal].TypeCode;
    protected internal TypeNamespace SchemaNamespace(int ordinal) => _schema[ordinal].Namespace;

    protected internal DbColumnDef GetSchemaColumn(int ordinal) => _schema[ordinal];

    public override System.Collections.IEnumerator GetEnumerator() => new DbEnumerator(this);

    /// <summary>
    /// Built from the current set's schema, so it is available without a current row and changes
    /// after NextResult.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<DbColumn> GetColumnSchema()
    {
        ThrowIfClosed();
        var cols = new DbColumn[_schema.Length];
        for (int i = 0; i < _schema.Length; i++) cols[i] = BuildDbColumn(i);
        return new System.Collections.ObjectModel.ReadOnlyCollection<DbColumn>(cols);
    }

    /// <summary>
    /// A result with no columns has no schema table, so null is returned.
    /// </summary>
    public override DataTable? GetSchemaTable() { ThrowIfClosed(); return _schema.Length == 0 ? null : BuildSchemaTable(); }

    protected static object NullableBoolCell(bool? value) => value.HasValue ? value.Value : (object)DBNull.Value;

    /// <summary>
    /// The reader is marked closed first so a repeated Close returns at once; frames are drained
    /// before the stream is disposed, and any drained error is thrown only after every resource has
    /// been released.
    /// </summary>
    public override void Close()
    {
        if (_isClosed) return;
        _isClosed = true;
        GatewayDbException? drainError = null;
        if (!_allDone) drainError = DrainRemainingFrames();
        try { _onClose?.Invoke(); }
        finally
        {
            _msgReader.Dispose();
            _httpResponse?.Dispose();
            // Cancel is attempted before Dispose, and an ObjectDisposedException from a source
            // that is already disposed is ignored.
            try { _callerLinkedCts?.Cancel(); } catch (ObjectDisposedException) { }
            try { _idleLinkedCts?.Cancel(); } catch (ObjectDisposedException) { }
            try { _idleTimerCts?.Cancel(); } catch (ObjectDisposedException) { }
            _callerLinkedCts?.Dispose();
            _idleLinkedCts?.Dispose();
            _idleTimerCts?.Dispose();
            _connectionToClose?.Close(); // CommandBehavior.CloseConnection — after releasing the wire resources
        }
        if (drainError != null) throw drainError;
    }

    protected override void Dispose(bool disposing)
    {
        // Managed disposal routes through Close, so the draining and release order is the same
        // either way.
        if (disposing) Close();
        base.Dispose(disposing);
    }
}
