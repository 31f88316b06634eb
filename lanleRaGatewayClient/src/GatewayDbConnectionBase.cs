/*
 * Defines a DbConnection that reaches its database through an HTTP relay rather than a direct
 * server socket. The ConnectionString setter validates keys, reads timeouts, gets the relay URL
 * from the enrollment token and drops any existing relay client. OpenAsync then builds or reuses a
 * RelayHttpClient, pings the agent to record version and capability data, removes the token from
 * the visible connection string and moves the state to Open. Transactions are single-flight, and
 * subclasses build the concrete object through CreateTransaction. Readers and the active
 * transaction register with the connection so that Close can shut readers and detach the
 * transaction.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net.Http;

namespace lanleRa.Gateway.Client;

public abstract class GatewayDbConnectionBase : DbConnection
{
    internal const string KeyEnrollmentToken = "Enrollment Token";
    internal const string KeyDatabase = "Database";
    internal const string KeyCommandTimeout = "Command Timeout";
    internal const string KeyConnectTimeout = "Connect Timeout";
    internal const string KeyConnectionTimeout = "Connection Timeout";

    /// <summary>
    /// The ConnectionString setter compares keys against this list ignoring case, and any other key
    /// rejects the whole string.
    /// </summary>
    private static readonly string[] _knownConnectionStringKeys = new[]
    {
        KeyEnrollmentToken, KeyDatabase, KeyCommandTimeout, KeyConnectTimeout, KeyConnectionTimeout,
    };

    private string _connectionString = "";
    /// <summary>
    /// Comes from the enrollment token. It is empty when the token is missing or cannot be decoded,
    /// and OpenAsync then throws.
    /// </summary>
    private string _relayUrl = "";
    private string _enrollmentToken = "";
    private string _database = "";

    private ConnectionState _state = ConnectionState.Closed;
    private string _serverVersion = "";
    private string _agentVersion = "";
    /// <summary>
    /// Holds 1 until a successful ping replaces it; the other agent fields likewise keep their
    /// defaults until then.
    /// </summary>
    private int _agentProtocolMajor = 1;
    private int _agentProtocolMinor;
    private string _agentProviderKind = "";
    private string _agentProviderVersion = "";
    private int _agentMaxCommandTimeout;
    private IReadOnlyDictionary<string, bool> _agentCapabilities = new Dictionary<string, bool>(0);

    private int _defaultCommandTimeout = 30;
    private int _connectTimeout = 15;

    /// <summary>
    /// Only the constructor that takes sharedHttpClient can set this false. When true, connections
    /// share a pooled handler per relay URL.
    /// </summary>
    private readonly bool _sharedHttpClient = true;
    /// <summary>
    /// When set, this HttpClient is given to every relay client the connection creates. Neither the
    /// failed-open path nor DisposeClient disposes a relay client built on it.
    /// </summary>
    private readonly HttpClient? _injectedHttp;
    private RelayHttpClient? _client;

    private GatewayDbTransactionBase? _activeTransaction;
    /// <summary>
    /// Holds 0 or 1, and is 1 only while a BeginTransactionAsync call is between its claim and its
    /// finally block.
    /// </summary>
    private int _beginTxClaim;

    /// <summary>
    /// Counted separately from _openReaders through OnReaderOpened and OnReaderClosed, and read by
    /// HasOpenReader.
    /// </summary>
    private int _openReaderCount;
    private readonly List<GatewayDbDataReaderBase> _openReaders = new(1);

    /// <summary>No-argument constructor — connection string set post-construction.</summary>
    protected GatewayDbConnectionBase() { }

    protected GatewayDbConnectionBase(string connectionString)
    {
        // Goes through the property setter, so key validation and token decoding already run at
        // construction.
        ConnectionString = connectionString;
    }

    protected GatewayDbConnectionBase(string enrollmentToken, string database)
    {
        ConnectionString = BuildConnectionString(enrollmentToken, database);
    }

    protected GatewayDbConnectionBase(string enrollmentToken, string database, bool sharedHttpClient)
    {
        _sharedHttpClient = sharedHttpClient;
        ConnectionString = BuildConnectionString(enrollmentToken, database);
    }

    // Internal ctor — accepts a caller-supplied HttpClient that this connection does not dispose.
    internal GatewayDbConnectionBase(string enrollmentToken, string database, HttpClient http)
    {
        _injectedHttp = http;
        ConnectionString = BuildConnectionString(enrollmentToken, database);
    }

    /// <summary>Creates the provider-specific transaction object for a gateway-side transaction id.</summary>
    protected abstract GatewayDbTransactionBase CreateTransaction(string transactionId, IsolationLevel isolationLevel);

    /// <summary>The relay client; requires the connection to be open.</summary>
    internal RelayHttpClient Client
    {
        get
        {
            // Every relay call goes through this getter, so any operation on a closed connection
            // fails here before a request is sent.
            if (_state != ConnectionState.Open || _client is null)
                throw new InvalidOperationException(
                    $"Operation requires an open and available Connection. The connection's current state is {_state}.");
            return _client;
        }
    }

    #region DbConnection overrides

    public override string ConnectionString
    {
        get => _connectionString;
        [param: System.Diagnostics.CodeAnalysis.AllowNull]
        set
        {
            // Refused while open, because the DisposeClient call below would tear down the relay
            // client of a live connection.
            if (_state == ConnectionState.Open)
                throw new InvalidOperationException(
                    "ConnectionString cannot be modified while the connection is open.");

            // A null value is treated as empty, which yields no keys: token and database become
            // empty and the timeouts fall back to 30 and 15.
            var sb = new DbConnectionStringBuilder { ConnectionString = value ?? "" };

            // Reject unknown keys.
            if (sb.Keys is not null)
            {
                foreach (string k in sb.Keys)
                {
                    bool known = false;
                    foreach (var candidate in _knownConnectionStringKeys)
                    {
                        // A key such as "database" matches "Database", so keys of any letter case
                        // are accepted.
                        if (string.Equals(k, candidate, StringComparison.OrdinalIgnoreCase))
                        {
                            known = true;
                            break;
                        }
                    }
                    if (!known)
                        throw new ArgumentException($"Keyword not supported: '{k}'.", nameof(value));
                }
            }

            _enrollmentToken = ReadString(sb, KeyEnrollmentToken);
            _database = ReadString(sb, KeyDatabase);
            // Examples: "Command Timeout=0" gives 0, while "-1" or "abc" throw ArgumentException.
            // For the connect timeout, the Connection Timeout read runs first as the fallback
            // argument. A bad value there throws even when Connect Timeout is present, and with
            // neither key the result is 15.
            _defaultCommandTimeout = ReadNonNegativeInt(sb, KeyCommandTimeout, 30);
            // Accept both Connect Timeout and the legacy Connection Timeout spelling.
            _connectTimeout = ReadNonNegativeInt(sb, KeyConnectTimeout,
                                  ReadNonNegativeInt(sb, KeyConnectionTimeout, 15));

            if (!string.IsNullOrEmpty(_enrollmentToken))
            {
                try
                {
                    // A decode failure is swallowed here, so the problem only shows up at Open as
                    // a missing relay URL.
                    var decoded = EnrollmentTokenDecoder.Decode(_enrollmentToken);
                    _relayUrl = decoded.RelayUrl;
                }
                catch
                {
                    _relayUrl = "";
                }
            }
            else
            {
                _relayUrl = "";
            }

            // Tear down existing HttpClient so the next Open() picks up the new token.
            DisposeClient();

            // Stored only after every check above has passed, so a rejected value leaves the
            // previous text in ConnectionString.
            _connectionString = value ?? "";
        }
    }

    public override string Database => _database;

    #endregion

    #region Info messages

    public event EventHandler<GatewayInfoMessageEventArgs>? InfoMessage;

    public bool FireInfoMessageEventOnUserErrors { get; set; }

    internal bool HasInfoMessageSubscribers => InfoMessage is not null;

    internal void RaiseInfoMessage(GatewayInfoMessageEventArgs args)
    {
        // Copying the delegate to a local means a subscriber leaving between the null check and
        // the call cannot make the call fail.
        var handler = InfoMessage;
        if (handler is null) return;
        // A throwing handler cannot break the operation that raised the message.
        try { handler(this, args); } catch { /* subscriber errors are ignored */ }
    }

    #endregion

    #region DbConnection overrides (continued)

    /// <summary>
    /// Reports the relay URL, not a server name, and is empty whenever _relayUrl is empty.
    /// </summary>
    public override string DataSource => _relayUrl;

    public override string ServerVersion
    {
        get
        {
            // Unlike the agent properties below, which return the last recorded values or their
            // defaults even while closed.
            if (_state != ConnectionState.Open)
                throw new InvalidOperationException("Invalid operation. The connection is closed.");
            return _serverVersion;
        }
    }

    public override ConnectionState State => _state;

    #endregion

    #region Custom props

    public string AgentVersion => _agentVersion;

    /// <summary>Negotiated wire-protocol MAJOR from the last Open/Ping.</summary>
    public int AgentProtocolMajor => _agentProtocolMajor;

    /// <summary>Negotiated wire-protocol MINOR from the last Open/Ping.</summary>
    public int AgentProtocolMinor => _agentProtocolMinor;

    /// <summary>Provider kind reported by the agent.</summary>
    public string AgentProviderKind => _agentProviderKind;

    /// <summary>Negotiated DB engine version string from the agent.</summary>
    public string AgentProviderVersion => _agentProviderVersion;

    /// <summary>
    /// Agent-advertised ceiling for <c>CommandTimeout</c> (seconds). <c>0</c> = no cap known.
    /// </summary>
    public int AgentMaxCommandTimeoutSeconds => _agentMaxCommandTimeout;

    /// <summary>
    /// Capability flags advertised by the agent at Open / Ping.
    /// </summary>
    public IReadOnlyDictionary<string, bool> AgentCapabilities => _agentCapabilities;

    /// <summary>Default CommandTimeout in seconds applied to new commands.</summary>
    internal int DefaultCommandTimeout => _defaultCommandTimeout;

    /// <summary>Connect timeout in seconds used by Ping / Open.</summary>
    public override int ConnectionTimeout => _connectTimeout;

    #endregion

    #region Open / close

    /// <summary>
    /// Blocks the calling thread on the async path.
    /// </summary>
    public override void Open() => OpenAsync(CancellationToken.None).GetAwaiter().GetResult();

    public override async Task OpenAsync(CancellationToken ct)
    {
        // An open connection must be closed before it can be opened again.
        if (_state == ConnectionState.Open)
            throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");

        if (string.IsNullOrEmpty(_enrollmentToken))
            throw new InvalidOperationException("Connection string is missing required 'Enrollment Token'.");
        if (string.IsNullOrEmpty(_relayUrl))
            throw new InvalidOperationException("Enrollment token does not specify a relay URL.");

        // Close leaves _client in place, so reopening after Close reuses the existing relay
        // client. Changing ConnectionString disposes it and forces a new one here.
        var newClient = _client ?? new RelayHttpClient(
            _relayUrl,
            _enrollmentToken,
            http: _injectedHttp ?? CreateTransportHttpClient(),
            defaultCommandTimeoutSeconds: _defaultCommandTimeout);

        try
        {
            // The connect timeout applies to this handshake, and the database name may be empty.
            var ping = await newClient.PingAsync(_database, ct, _connectTimeout).ConfigureAwait(false);
            _serverVersion = ping.SqlVersion;
            _agentVersion = ping.AgentVersion;
            _agentProtocolMajor = ping.ProtocolMajor;
            _agentProtocolMinor = ping.ProtocolMinor;
            _agentProviderKind = ping.ProviderKind;
            _agentProviderVersion = ping.ProviderVersion;
            _agentCapabilities = ping.Capabilities;
            // A value of 0 means the agent gave no cap. Only positive values are pushed to the
            // client, which keeps its own setting otherwise.
            _agentMaxCommandTimeout = ping.MaxCommandTimeoutSeconds;

            // Surface the agent's command-timeout ceiling to the client.
            if (ping.MaxCommandTimeoutSeconds > 0)
                newClient.AgentMaxCommandTimeoutSeconds = ping.MaxCommandTimeoutSeconds;
        }
        catch
        {
            // Disposes only a client created by this call and not built on an injected HttpClient,
            // so a reused _client survives for a later attempt. The state stays Closed because
            // SetState is never reached.
            if (!ReferenceEquals(newClient, _client) && _injectedHttp is null)
                newClient.Dispose();
            throw;
        }

        // Kept only after a successful ping.
        _client = newClient;

        // The token stays in _enrollmentToken, so later reopens still authenticate even though the
        // visible string no longer shows it.
        StripEnrollmentTokenFromConnectionString();
        SetState(ConnectionState.Open);
    }

    /// <summary>
    /// Remove the enrollment token from the visible <see cref="ConnectionString"/> after a
    /// successful handshake. If this connection string was logged earlier, that copy may
    /// remain visible outside this client.
    /// </summary>
    private void StripEnrollmentTokenFromConnectionString()
    {
        if (string.IsNullOrEmpty(_connectionString))
            return;

        try
        {
            var sb = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            // When the key is absent, the text is left exactly as it was.
            if (!sb.Remove(KeyEnrollmentToken))
                return;

            _connectionString = sb.ConnectionString;
        }
        catch
        {
            // If the text cannot be parsed again, the whole visible string is cleared rather than
            // left with the token in it.
            _connectionString = "";
        }
    }

    /// <summary>
    /// Builds the per-connection HttpClient. In shared mode this is a client wrapping
    /// the pooled handler; in private-handler mode it owns a fresh SocketsHttpHandler.
    /// </summary>
    internal HttpClient CreateTransportHttpClient()
    {
        // In shared mode the handler is not disposed with this HttpClient, so the pooled handler
        // stays usable by other connections. The infinite Timeout stops HttpClient from cutting
        // requests short on its own.
        return new HttpClient(ResolveTransportHandler(), disposeHandler: !_sharedHttpClient)
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };
    }

    /// <summary>Resolves the HTTP message handler this connection should use for relay I/O.</summary>
    internal HttpMessageHandler ResolveTransportHandler()
    {
        if (!_sharedHttpClient)
            return new SocketsHttpHandler();

        // Returns the pool's handler for this relay URL.
        return RelayHttpHandlerPool.Get(_relayUrl);
    }

    public override void Close()
    {
        // Calling Close on a closed connection does nothing, so Dispose after Close is harmless.
        if (_state == ConnectionState.Closed)
            return;

        // Close any readers we still own (snapshot — Close on the reader unregisters itself).
        foreach (var reader in SnapshotOpenReaders())
        {
            // Errors are ignored so that one failing reader does not stop the others from being
            // closed.
            try { reader.Close(); } catch { /* best-effort */ }
        }

        // Clears any entries left behind, for example by a reader whose Close threw before it
        // unregistered.
        lock (_openReaders)
            _openReaders.Clear();

        // The count is reset directly instead of relying on a matching OnReaderClosed call for
        // each reader.
        Interlocked.Exchange(ref _openReaderCount, 0);

        // Drop any transaction we still hold client-side.
        _activeTransaction?.OnConnectionClosing();
        // The transaction is dropped on the client side only; no relay request is made here.
        _activeTransaction = null;

        // The relay client is not disposed here and is reused by the next Open.
        SetState(ConnectionState.Closed);
    }

    internal void SetState(ConnectionState next)
    {
        var prev = _state;
        // No StateChange event fires when the state does not actually change.
        if (prev == next) return;
        _state = next;
        OnStateChange(new StateChangeEventArgs(prev, next));
    }

    #endregion

    #region Transactions

    /// <summary>
    /// Blocks the calling thread on the async overload.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        => BeginTransactionAsync(isolationLevel).GetAwaiter().GetResult();

    /// <summary>
    /// Starts a new gateway-side transaction. This provider does not support parallel
    /// transactions: the single-flight guard is checked BEFORE the round-trip, so a concurrent
    /// caller that finds an active transaction never reaches the wire.
    /// </summary>
    public new async Task<GatewayDbTransactionBase> BeginTransactionAsync(
        IsolationLevel isolationLevel = IsolationLevel.ReadCommitted,
        CancellationToken ct = default)
    {
        if (_activeTransaction is not null)
            throw ParallelTransactionError();

        // The claim covers the window between the field check and RegisterTransaction. Of two
        // concurrent callers, the one that loses the exchange gets the parallel-transaction error
        // without sending anything.
        if (Interlocked.CompareExchange(ref _beginTxClaim, 1, 0) != 0)
            throw ParallelTransactionError();

        try
        {
            // Checked again after claiming, because a begin that finished between the first check
            // and the claim may have registered a transaction.
            if (_activeTransaction is not null)
                throw ParallelTransactionError();

            try
            {
                var reqBytes = MsgPack.SerializeBeginTxRequest(isolationLevel, _database);
                // Client throws InvalidOperationException when the connection is not open, and the
                // catch below passes it through unchanged.
                var resp = await Client.PostAndReadAsync("/api/db-begin-tx", reqBytes, null, ct)
                                       .ConfigureAwait(false);
                var rd = new System.Buffers.ReadOnlySequence<byte>(resp);
                var txId = MsgPack.DeserializeBeginTxResponse(rd);

                var tx = CreateTransaction(txId, isolationLevel);
                RegisterTransaction(tx);
                return tx;
            }
            catch (GatewayDbException)
            {
                // Gateway errors, cancellation requested through ct, and InvalidOperationException
                // pass through unchanged. Any other exception, including a cancellation not
                // requested through ct, is wrapped as a protocol error.
                throw;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw GatewayDbException.FromProtocol(
                    "Gateway transaction response failed: " + ex.Message, ex);
            }
        }
        finally
        {
            // The claim is released on every outcome. After a success, the registered transaction
            // is what blocks further begins.
            Volatile.Write(ref _beginTxClaim, 0);
        }
    }

    /// <summary>
    /// The message names the runtime subclass, not this base type.
    /// </summary>
    private InvalidOperationException ParallelTransactionError()
        => new($"{GetType().Name} does not support parallel transactions.");

    #endregion

    #region ChangeDatabase

    /// <summary>
    /// Only updates the local name; no relay request is made and the connection's open state is not
    /// checked. Later requests that send _database, such as begin-transaction or the next Open's
    /// ping, use the new name, while ConnectionString keeps the old one.
    /// </summary>
    public override void ChangeDatabase(string databaseName)
    {
        if (string.IsNullOrEmpty(databaseName))
            throw new ArgumentException("Database name cannot be null or empty.", nameof(databaseName));

        if (_activeTransaction is not null)
            throw new InvalidOperationException(
                "ChangeDatabase is not allowed while a transaction is active.");

        _database = databaseName;
    }

    #endregion

    #region Transaction / reader bookkeeping (internal)

    internal GatewayDbTransactionBase? ActiveTransaction => _activeTransaction;

    /// <summary>
    /// Overwrites the field without any check; the single-flight guard lives in
    /// BeginTransactionAsync.
    /// </summary>
    internal void RegisterTransaction(GatewayDbTransactionBase tx) => _activeTransaction = tx;

    internal void ClearTransaction(GatewayDbTransactionBase tx)
    {
        // Compares references, so an older transaction clearing itself cannot remove a newer one.
        if (ReferenceEquals(_activeTransaction, tx))
            _activeTransaction = null;
    }

    internal bool HasOpenReader => _openReaderCount > 0;

    internal void OnReaderOpened() => Interlocked.Increment(ref _openReaderCount);

    internal void OnReaderClosed()
    {
        // Clamps the count at 0 when closes outnumber opens, for example a reader closing after
        // Close has already reset the count.
        if (Interlocked.Decrement(ref _openReaderCount) < 0)
            Interlocked.Exchange(ref _openReaderCount, 0);
    }

    internal void RegisterOpenReader(GatewayDbDataReaderBase reader)
    {
        lock (_openReaders) _openReaders.Add(reader);
    }

    internal void UnregisterOpenReader(GatewayDbDataReaderBase reader)
    {
        lock (_openReaders) _openReaders.Remove(reader);
    }

    private GatewayDbDataReaderBase[] SnapshotOpenReaders()
    {
        lock (_openReaders) return _openReaders.ToArray();
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Errors from Close are swallowed so Dispose can still release the relay client.
            try { Close(); } catch { /* dispose must not throw */ }

            DisposeClient();
        }

        base.Dispose(disposing);
    }

    private void DisposeClient()
    {
        // An injected HttpClient belongs to the caller, so in that case the relay client is only
        // released, not disposed.
        if (_injectedHttp is null)
            _client?.Dispose();
        _client = null;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A null token becomes an empty value, and a null or empty database leaves out the Database
    /// key. A commandTimeout is written in invariant culture, so 60 is always stored as "60".
    /// </summary>
    public static string BuildConnectionString(
        string enrollmentToken,
        string? database = null,
        int? commandTimeout = null)
    {
        var sb = new DbConnectionStringBuilder
        {
            [KeyEnrollmentToken] = enrollmentToken ?? "",
        };
        if (!string.IsNullOrEmpty(database))
            sb[KeyDatabase] = database;
        if (commandTimeout.HasValue)
            sb[KeyCommandTimeout] = commandTimeout.Value.ToString(CultureInfo.InvariantCulture);
        return sb.ConnectionString;
    }

    private static string ReadString(DbConnectionStringBuilder sb, string key)
    {
        // A missing key reads as an empty string.
        if (!sb.TryGetValue(key, out var raw)) return "";
        return Convert.ToString(raw, CultureInfo.InvariantCulture) ?? "";
    }

    private static int ReadInt(DbConnectionStringBuilder sb, string key, int defaultValue)
    {
        // Both a missing key and an empty value such as "Command Timeout=" return the default, so
        // the command timeout becomes 30.
        if (!sb.TryGetValue(key, out var raw)) return defaultValue;
        var s = Convert.ToString(raw, CultureInfo.InvariantCulture);
        if (string.IsNullOrEmpty(s)) return defaultValue;
        if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
            throw new ArgumentException($"Connection string key '{key}' must be an integer; got '{s}'.");
        return v;
    }

    private static int ReadNonNegativeInt(DbConnectionStringBuilder sb, string key, int defaultValue)
    {
        var v = ReadInt(sb, key, defaultValue);
        // Zero is accepted; only negative values are rejected.
        if (v < 0)
            throw new ArgumentException(
                $"Invalid value for key '{key}': {v}; the value must be >= 0.");
        return v;
    }

    #endregion
}
