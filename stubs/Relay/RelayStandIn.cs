// Stand-in for the gateway relay and its on-premises agent, for testing only: speaks the HTTP protocol of
// the gateway client on 127.0.0.1, checks the enrollment token's Basic credentials, signs each command
// with the client's signing key and verifies it as the agent would, and runs the SQL on the SQL Server
// stand-in's SqlEngine. Beyond the engine it knows PRINT, WAITFOR DELAY, SET @var = expr, RETURN and
// CREATE PROCEDURE name ... AS body (procedures are kept in memory per database).
using System.Buffers;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;
using lanleRa.Gateway.Shared.Security;
using MessagePack;
using Stubs.SqlServer;

namespace Stubs.Relay;

public sealed class RelayStandIn : IDisposable
{
    const string Server = "RELAY-STANDIN";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const RegexOptions Rx = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly Regex Statement = new(@"(?:'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|[^;'\[])+");
    static readonly Regex Special = new(@"^\s*(print\b|waitfor\s+delay\b|return\b|set\s+@\w+\s*=)(.*)$", Rx);
    static readonly Regex CreateProc = new(@"^\s*create\s+proc(?:edure)?\s+(\S+).*?\bas\b(.*)$", Rx);

    readonly WebApplication app;
    readonly EcdsaCommandVerifier verifier;
    readonly ConcurrentDictionary<string, Tx> txs = new();
    readonly ConcurrentDictionary<string, Bulk> bulks = new();
    readonly ConcurrentDictionary<string, string> procedures = new(StringComparer.OrdinalIgnoreCase);

    public SqlEngine Engine { get; }
    public string Url { get; }
    public string ClientId { get; } = "client-" + Guid.NewGuid().ToString("N")[..8];
    public string ClientSecret { get; } = Guid.NewGuid().ToString("N");
    public string CommandSigningKey { get; }

    /// <summary>base64 JSON of the relay URL and the client's id, secret and signing key, as the gateway client decodes it.</summary>
    public string EnrollmentToken => Token(ClientSecret, CommandSigningKey);

    public string Token(string secret, string signingKey) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(
        new { serverUrl = Url, clientId = ClientId, clientSecret = secret, commandSigningKey = signingKey }));

    RelayStandIn(int port, string dataDir)
    {
        Engine = new SqlEngine(dataDir);
        var keys = EcdsaCommandSigner.GenerateKeyPair();
        (CommandSigningKey, verifier) = (keys.PrivateKey, new EcdsaCommandVerifier(keys.PublicKey));
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        app = builder.Build();
        app.Run(HandleAsync);
        app.Start();
        Url = app.Urls.First();
    }

    /// <summary>Listens on 127.0.0.1:port (0 = a free port); databases come from dataDir/*.sql (default: the SQL Server stand-in's data/).</summary>
    public static RelayStandIn Start(int port = 0, string? dataDir = null) => new(port, dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));

    public static async Task Main(string[] args)
    {
        string? Arg(string name) => args.SkipWhile(a => a != "--" + name).Skip(1).FirstOrDefault();
        using var relay = Start(int.Parse(Arg("port") ?? "0"), Arg("data"));
        Console.WriteLine($"Relay stand-in listening on {relay.Url} (databases {string.Join(", ", relay.Engine.Databases)})");
        Console.WriteLine("Enrollment token: " + relay.EnrollmentToken);
        await relay.app.WaitForShutdownAsync();
    }

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        foreach (var s in txs.Values.Select(t => t.Session).Concat(bulks.Values.Select(b => b.Session))) s.Dispose();
        verifier.Dispose();
        Engine.Dispose();
    }

    sealed record Tx(SqlSession Session) { public readonly SemaphoreSlim Gate = new(1, 1); }

    sealed record Bulk(SqlSession Session, Tx? Tx, string Sql, int[] Sources) { public long Rows; }

    sealed record Param(string Name, int Code, int Direction, object? Value);

    sealed record Command(CommandType Type, string Database, string Sql, Param[] Params, int Behavior);

    sealed class Run
    {
        public readonly List<object> Events = [];
        public Dictionary<string, object?> Vars = new(StringComparer.OrdinalIgnoreCase);
        public SqlError? Error;
        public int Line = 1;
        public object? Return;
    }

    sealed class RelayFault(HttpStatusCode status, string message) : Exception(message)
    {
        public HttpStatusCode Status => status;
    }

    async Task HandleAsync(HttpContext c)
    {
        var q = c.Request;
        var op = q.Path.Value!.StartsWith("/api/") ? q.Path.Value[5..] : "";
        try
        {
            if (q.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ClientId}:{ClientSecret}")))
            {
                c.Response.StatusCode = 401;
                await c.Response.WriteAsync(JsonSerializer.Serialize(new { error = "Invalid client credentials." }));
                return;
            }
            Verify(q, op);
            var body = new MemoryStream();
            await q.Body.CopyToAsync(body, c.RequestAborted);
            var reply = await DispatchAsync(op, body.ToArray(), q.Headers, c.RequestAborted);
            c.Response.ContentType = "application/octet-stream";
            await c.Response.Body.WriteAsync(reply, c.RequestAborted);
        }
        catch (OperationCanceledException) when (c.RequestAborted.IsCancellationRequested) { }
        catch (Exception e) when (e is SqlError or RelayFault)
        {
            var status = e is RelayFault f ? f.Status : HttpStatusCode.InternalServerError;
            c.Response.StatusCode = (int)status;
            var info = e is SqlError s ? SqlInfo(s, 1) : GatewayErrorInfo.Create(status == HttpStatusCode.Forbidden ? GatewayErrorKind.Agent : GatewayErrorKind.Http, e.Message);
            await c.Response.WriteAsync(JsonSerializer.Serialize(info with { HttpStatusCode = (int)status }));
        }
    }

    /// <summary>The relay signs the command with the client's key; the agent verifies it with the enrolled public key.</summary>
    void Verify(HttpRequest q, string op)
    {
        try
        {
            using var key = EcdsaCommandSigner.LoadPrivateKey(q.Headers["X-Command-Signing-Key"].ToString());
            var envelope = new CommandEnvelope
            {
                CorrelationId = Guid.NewGuid().ToString("N"), Method = op, IssuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                TransactionId = Header(q.Headers, "X-Transaction-Id"), BulkSessionId = Header(q.Headers, "X-Bulk-Session-Id"),
            };
            if (verifier.Verify(envelope with { Signature = EcdsaCommandSigner.Sign(envelope.CorrelationId, op, envelope.IssuedAt, key, envelope.TransactionId, envelope.BulkSessionId) }))
                return;
        }
        catch (Exception e) when (e is FormatException or System.Security.Cryptography.CryptographicException or InvalidOperationException) { }
        throw new RelayFault(HttpStatusCode.Forbidden, "The agent refused the command: its signature does not verify with the enrolled key.");
    }

    static string? Header(IHeaderDictionary h, string name) => h.TryGetValue(name, out var v) ? v.ToString() : null;

    SqlSession Open(string database) => Engine.Open(database == "" ? Engine.Databases.Order().First() : database);

    Tx? FindTx(IHeaderDictionary h) => Header(h, "X-Transaction-Id") is not { } id ? null
        : txs.TryGetValue(id, out var tx) ? tx : throw new RelayFault(HttpStatusCode.BadRequest, $"Unknown transaction '{id}'.");

    async Task<byte[]> DispatchAsync(string op, byte[] body, IHeaderDictionary h, CancellationToken aborted)
    {
        switch (op)
        {
            case "ping":
                Open(WireFormat.DeserializePingRequest(body)).Dispose();
                return WireFormat.SerializePingResponse("16.0.1000.6", ProtocolVersion.AgentAssemblyVersion, ProtocolVersion.Major, ProtocolVersion.Minor,
                    ProviderKind.SqlServer.WireName(), "16.0", new Dictionary<string, bool> { ["bulkVariantIntegers"] = true }, GatewayTimeouts.DefaultMaxCommandTimeoutSeconds);
            case "db-begin-tx":
                var session = Open(WireFormat.DeserializeBeginTxRequest(body).database);
                session.Execute("BEGIN");
                var id = "tx-" + Guid.NewGuid().ToString("N");
                txs[id] = new Tx(session);
                return WireFormat.SerializeBeginTxResponse(id);
            case "db-commit-tx" or "db-rollback-tx":
                var tx = FindTx(h)!;
                await tx.Gate.WaitAsync(aborted);
                txs.TryRemove(Header(h, "X-Transaction-Id")!, out _);
                using (tx.Session)
                    if (tx.Session.Execute(op == "db-commit-tx" ? "COMMIT" : "ROLLBACK").Error is { } error) throw error;
                return [];
            case "db-execute" or "db-execute-nonquery" or "db-execute-scalar":
                return await ExecuteAsync(op, ReadCommand(body), h, aborted);
            case "sql-bulk-begin":
                return BulkBegin(body, FindTx(h));
            case "sql-bulk-chunk" or "sql-bulk-end":
                var bulkId = Header(h, "X-Bulk-Session-Id") ?? "";
                if (!bulks.TryGetValue(bulkId, out var bulk)) throw new RelayFault(HttpStatusCode.BadRequest, $"Unknown bulk session '{bulkId}'.");
                if (op == "sql-bulk-chunk") BulkChunk(bulk, body);
                else BulkEnd(bulkId, bulk, MessagePackSerializer.Deserialize<bool[]>(body)[0]);
                return Pack((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.Write(bulk.Rows); });
            default:
                throw new RelayFault(HttpStatusCode.NotFound, $"No such endpoint '/api/{op}'.");
        }
    }

    static Command ReadCommand(byte[] body)
    {
        var r = new MessagePackReader(body);
        r.ReadArrayHeader();
        var (type, db, sql) = ((CommandType)r.ReadInt32(), r.ReadString() ?? "", r.ReadString() ?? "");
        var ps = new Param[r.ReadArrayHeader()];
        for (int i = 0; i < ps.Length; i++)
        {
            r.ReadArrayHeader();
            var name = r.ReadString()!;
            var code = WireFormat.ReadTypeCode(ref r).Code;
            var direction = r.ReadInt32();
            r.Skip(); r.Skip(); r.Skip();
            ps[i] = new Param(name, code, direction, ReadValue(ref r));
        }
        r.Skip();
        return new Command(type, db, sql, ps, r.ReadInt32());
    }

    async Task<byte[]> ExecuteAsync(string op, Command cmd, IHeaderDictionary h, CancellationToken aborted)
    {
        var tx = FindTx(h);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(int.TryParse(Header(h, "X-Command-Timeout"), out var s) ? s : 30));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, aborted);
        Run run;
        if (tx != null) await tx.Gate.WaitAsync(aborted);
        try
        {
            SqlSession session;
            try { session = tx?.Session ?? Open(cmd.Database); }
            catch (SqlError e) { return Pack((ref MessagePackWriter w) => WriteError(ref w, e, 1)); }
            using (tx == null ? session : null)
            {
                run = await RunAsync(session, cmd, linked.Token, aborted);
                if (op == "db-execute") return Pack((ref MessagePackWriter w) => WriteReader(ref w, run, cmd, session));
            }
        }
        finally { tx?.Gate.Release(); }
        var first = run.Events.OfType<SqlResult>().FirstOrDefault(r => r.Columns != null);
        return Pack((ref MessagePackWriter w) =>
        {
            foreach (var info in run.Events.OfType<InfoFrame>()) WireFormat.WriteInfoFrame(ref w, info);
            if (run.Error != null) { WriteError(ref w, run.Error, run.Line); return; }
            WireFormat.WriteFrameHeader(ref w, op == "db-execute-nonquery" ? FrameType.NonQueryResult : FrameType.ScalarResult);
            w.WriteArrayHeader(op == "db-execute-nonquery" ? 2 : 3);
            if (op == "db-execute-nonquery") w.Write(Affected(run));
            else if (first?.Rows.Count > 0)
            {
                WireFormat.WriteTypeCode(ref w, Code(first.Columns![0].Type));
                WriteValue(ref w, first.Rows[0][0], first.Columns[0].Type.NumericScale);
            }
            else
            {
                WireFormat.WriteTypeCode(ref w, -1, TypeNamespace.Generic);
                w.WriteNil();
            }
            WriteOutputs(ref w, run, cmd);
        });
    }

    async Task<Run> RunAsync(SqlSession session, Command cmd, CancellationToken ct, CancellationToken aborted)
    {
        var run = new Run();
        foreach (var p in cmd.Params.Where(p => p.Direction != (int)ParameterDirection.ReturnValue)) run.Vars[p.Name] = p.Value;
        var proc = cmd.Type == CommandType.StoredProcedure;
        try
        {
            var sql = cmd.Sql;
            if (proc && !procedures.TryGetValue(ProcKey(session.Database, sql), out sql))
                throw new SqlError(2812, $"Could not find stored procedure '{cmd.Sql}'.", 16, 62);
            if (CreateProc.Match(sql) is { Success: true } create)
            {
                // In SQL Server, CREATE PROCEDURE on a name that already exists fails with error
                // 2714; here the stored body simply replaces the earlier one under the same
                // database and name key.
                procedures[ProcKey(session.Database, create.Groups[1].Value)] = create.Groups[2].Value;
                return run;
            }
            // SQL Server sends a whole batch to the server, and many errors, such as a constraint
            // violation, end only the failing statement while the later ones still run. Here the
            // text is split at each semicolon outside quotes and brackets, each piece runs on its
            // own, and the first error from any piece ends the run, so no later statement runs.
            foreach (Match m in Statement.Matches(sql))
            {
                ct.ThrowIfCancellationRequested();
                run.Line = sql[..m.Index].Count(ch => ch == '\n') + 1;
                if (Special.Match(m.Value) is not { Success: true } special)
                {
                    var batch = session.Execute(m.Value, run.Vars);
                    run.Events.AddRange(batch.Results);
                    if (batch.Error != null) throw batch.Error;
                    continue;
                }
                var word = special.Groups[1].Value.ToLowerInvariant();
                var value = special.Groups[2].Value.Trim() is "" ? null : Eval(session, special.Groups[2].Value, run.Vars);
                if (word == "print") run.Events.Add(new InfoFrame(0, 1, 0, run.Line, proc ? cmd.Sql : "", Server, Convert.ToString(value, Inv) ?? ""));
                else if (word.StartsWith("waitfor")) await Task.Delay(TimeSpan.Parse(Convert.ToString(value, Inv)!, Inv), ct);
                else if (word == "return") { run.Return = value; break; }
                else run.Vars[Regex.Match(word, @"@\w+").Value] = value;
            }
        }
        catch (SqlError e) { run.Error = e; }
        catch (OperationCanceledException) when (!aborted.IsCancellationRequested)
        {
            run.Error = new SqlError(-2, "Execution Timeout Expired.  The timeout period elapsed prior to completion of the operation or the server is not responding.", 11, 0);
        }
        if (proc) run.Return ??= 0;
        return run;
    }

    static object? Eval(SqlSession session, string expression, Dictionary<string, object?> vars)
    {
        var batch = session.Execute("SELECT " + expression, vars);
        return batch.Error != null ? throw batch.Error : batch.Results.LastOrDefault()?.Rows.FirstOrDefault()?[0];
    }

    static string ProcKey(string database, string name) => database + "." + Regex.Replace(name, @"^\s*(?:\[?dbo\]?\.)?|[\[\]\s]", "");

    static int Code(SqlType t) => (int)Enum.Parse<SqlDbType>(t.Name, true);

    void WriteReader(ref MessagePackWriter w, Run run, Command cmd, SqlSession session)
    {
        var sets = run.Events.OfType<SqlResult>().Where(r => r.Columns != null).ToList();
        if (sets.Count == 0 && run.Error == null) sets.Add(new SqlResult { Columns = [] });
        var keys = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        if ((cmd.Behavior & (int)CommandBehavior.KeyInfo) != 0)
            foreach (var table in sets.SelectMany(r => r.Columns!).Select(c => c.BaseTable).OfType<string>().Distinct())
                keys[table] = session.Execute("SELECT name FROM pragma_table_info(@t) WHERE pk > 0", new Dictionary<string, object?> { ["@t"] = table })
                    .Results.FirstOrDefault()?.Rows.Select(r => (string)r[0]!).ToHashSet(StringComparer.OrdinalIgnoreCase) ?? [];
        var events = run.Events.Where(e => e is InfoFrame || sets.Contains(e)).Concat(sets.Where(s => !run.Events.Contains(s)));
        foreach (var e in events)
        {
            if (e is InfoFrame info) { WireFormat.WriteInfoFrame(ref w, info); continue; }
            var set = (SqlResult)e;
            WireFormat.WriteFrameHeader(ref w, FrameType.Schema);
            w.WriteArrayHeader(set.Columns!.Length);
            foreach (var c in set.Columns)
                WireFormat.WriteSchemaColumn(ref w, new DbColumnDef
                {
                    Name = c.Name, TypeCode = Code(c.Type), AllowDbNull = c.Nullable, BaseTableName = c.BaseTable ?? "",
                    IsKey = keys.Count == 0 ? null : c.BaseTable != null && keys[c.BaseTable].Contains(c.Name),
                    ColumnSize = c.Type.Name switch
                    {
                        "text" or "image" => int.MaxValue, "ntext" => int.MaxValue / 2, _ when c.Type.Size < 0 => int.MaxValue,
                        "nchar" or "nvarchar" => c.Type.Size / 2, _ => c.Type.MaxLength,
                    },
                    NumericPrecision = c.Type.NumericPrecision, NumericScale = c.Type.NumericScale,
                    IsLong = c.Type.Name is "text" or "ntext" or "image" || c.Type.Size < 0, IsRowVersion = c.Type.Name == "timestamp",
                });
            if ((cmd.Behavior & (int)CommandBehavior.SchemaOnly) == 0)
                foreach (var row in set.Rows)
                {
                    WireFormat.WriteFrameHeader(ref w, FrameType.Row);
                    w.WriteArrayHeader(row.Length);
                    for (int i = 0; i < row.Length; i++) WriteValue(ref w, row[i], set.Columns[i].Type.NumericScale);
                }
            WireFormat.WriteFrameHeader(ref w, FrameType.EndOfResultSet);
            w.WriteNil();
            WireFormat.WriteFrameHeader(ref w, FrameType.ResultSetTail);
            w.WriteArrayHeader(2);
            w.Write(set != sets[^1]);
            w.Write(Affected(run));
        }
        if (run.Error != null) WriteError(ref w, run.Error, run.Line);
        else
        {
            WireFormat.WriteFrameHeader(ref w, FrameType.OutputParams);
            WriteOutputs(ref w, run, cmd);
        }
    }

    /// <summary>Rows affected by the batch's INSERT, UPDATE and DELETE statements; -1 when there were none.</summary>
    static int Affected(Run run)
    {
        var dml = run.Events.OfType<SqlResult>().Where(r => r.Columns == null && r.RowCount >= 0).ToList();
        return dml.Count == 0 ? -1 : (int)dml.Sum(r => r.RowCount);
    }

    static void WriteOutputs(ref MessagePackWriter w, Run run, Command cmd)
    {
        var outputs = cmd.Params.Where(p => p.Direction != (int)ParameterDirection.Input).ToList();
        w.WriteArrayHeader(outputs.Count);
        foreach (var p in outputs)
        {
            w.WriteArrayHeader(3);
            w.Write(p.Name);
            WireFormat.WriteTypeCode(ref w, p.Code);
            WriteValue(ref w, As(p.Direction == (int)ParameterDirection.ReturnValue ? run.Return : run.Vars[p.Name], p.Code));
        }
    }

    static GatewayErrorInfo SqlInfo(SqlError e, int line) => new()
    {
        Kind = GatewayErrorKind.Sql, Message = e.Message,
        Errors = [new GatewaySqlErrorInfo { Number = e.Number, State = e.State, Class = e.Class, LineNumber = line, Server = Server, Message = e.Message }],
    };

    static void WriteError(ref MessagePackWriter w, SqlError e, int line)
    {
        WireFormat.WriteFrameHeader(ref w, FrameType.Error);
        WireFormat.WriteErrorPayload(ref w, SqlInfo(e, line));
    }

    /// <summary>A variable's value as the CLR type of the parameter's SqlDbType, so the gateway client reads it by that type code.</summary>
    static object? As(object? v, int code) => v == null ? null : (SqlDbType)code switch
    {
        SqlDbType.Bit => Convert.ToBoolean(v, Inv), SqlDbType.TinyInt => Convert.ToByte(v, Inv), SqlDbType.SmallInt => Convert.ToInt16(v, Inv),
        SqlDbType.Int => Convert.ToInt32(v, Inv), SqlDbType.BigInt => Convert.ToInt64(v, Inv),
        SqlDbType.Real => Convert.ToSingle(v, Inv), SqlDbType.Float => Convert.ToDouble(v, Inv),
        SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney => Convert.ToDecimal(v, Inv),
        SqlDbType.DateTime or SqlDbType.SmallDateTime or SqlDbType.Date or SqlDbType.DateTime2 => Convert.ToDateTime(v, Inv),
        SqlDbType.UniqueIdentifier => v as Guid? ?? Guid.Parse(v.ToString()!),
        SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp => v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString()!),
        _ => Convert.ToString(v, Inv),
    };

    /// <summary>A decimal goes with the column's scale, as SQL Server sends it.</summary>
    static void WriteValue(ref MessagePackWriter w, object? v, int scale = -1)
    {
        switch (v)
        {
            case null or DBNull: w.WriteNil(); break;
            case bool b: w.Write(b); break;
            case byte or short or int or long: w.Write(Convert.ToInt64(v, Inv)); break;
            case float f: w.Write(f); break;
            case double d: w.Write(d); break;
            case decimal m: WireFormat.WriteDecimalString(ref w, m.ToString(scale < 0 ? null : "F" + scale, Inv)); break;
            case Guid g: WireFormat.WriteGuid(ref w, g); break;
            case DateTime t: WireFormat.WriteDateTime(ref w, t); break;
            case DateTimeOffset o: WireFormat.WriteDateTimeOffset(ref w, o); break;
            case TimeSpan s: WireFormat.WriteTimeSpan(ref w, s); break;
            case byte[] a: w.Write(a); break;
            default: w.Write(Convert.ToString(v, Inv)); break;
        }
    }

    /// <summary>A parameter or bulk value as the gateway client's MsgPack.WriteValue sends it (a Variant parameter as [innerCode, value]).</summary>
    static object? ReadValue(ref MessagePackReader r)
    {
        switch (r.NextMessagePackType)
        {
            case MessagePackType.Nil: r.ReadNil(); return null;
            case MessagePackType.Boolean: return r.ReadBoolean();
            case MessagePackType.Integer: return r.ReadInt64();
            case MessagePackType.Float: return r.ReadDouble();
            case MessagePackType.String: return r.ReadString();
            case MessagePackType.Binary: return r.ReadBytes()?.ToArray();
            case MessagePackType.Array: r.ReadArrayHeader(); r.Skip(); return ReadValue(ref r);
        }
        var ext = r.ReadExtensionFormat();
        return ext.TypeCode switch
        {
            WireFormat.ExtDecimal => WireFormat.DecodeDecimalExtResult(ext.Data),
            WireFormat.ExtGuid => WireFormat.ReadGuid(in ext),
            WireFormat.ExtDateTime => WireFormat.ReadDateTime(in ext),
            WireFormat.ExtDateTimeOffset => WireFormat.ReadDateTimeOffset(in ext),
            WireFormat.ExtTimeSpan => WireFormat.ReadTimeSpan(in ext),
            WireFormat.ExtBulkInteger => WireFormat.DecodeBulkInteger(ext.Data.ToArray()),
            _ => throw new RelayFault(HttpStatusCode.BadRequest, $"Unknown extension type {ext.TypeCode}."),
        };
    }

    byte[] BulkBegin(byte[] body, Tx? tx)
    {
        var r = new MessagePackReader(body);
        r.ReadArrayHeader();
        var (db, table) = (r.ReadString() ?? "", r.ReadString()!);
        for (int i = 0; i < 4; i++) r.Skip();
        var sources = new string[r.ReadArrayHeader()];
        for (int i = 0; i < sources.Length; i++)
        {
            var n = r.ReadArrayHeader();
            sources[i] = r.ReadString()!;
            for (int j = 1; j < n; j++) r.Skip();
        }
        var mappings = new (object Source, object Destination)[r.ReadArrayHeader()];
        for (int i = 0; i < mappings.Length; i++)
        {
            r.ReadArrayHeader();
            mappings[i] = (ReadValue(ref r)!, ReadValue(ref r)!);
        }
        var session = tx?.Session ?? Open(db);
        try
        {
            var probe = session.Execute($"SELECT * FROM {table} WHERE 1 = 0");
            if (probe.Error != null) throw probe.Error;
            var destinations = probe.Results[^1].Columns!.Select(c => c.Name).ToArray();
            if (mappings.Length == 0) mappings = [.. Enumerable.Range(0, Math.Min(sources.Length, destinations.Length)).Select(i => ((object)(long)i, (object)(long)i))];
            int Index(object side, string[] names) => side is string s ? Array.FindIndex(names, x => x.Equals(s, StringComparison.OrdinalIgnoreCase)) : (long)side < names.Length ? (int)(long)side : -1;
            if (mappings.Any(m => Index(m.Source, sources) < 0 || Index(m.Destination, destinations) < 0))
                throw new RelayFault(HttpStatusCode.BadRequest, "The given ColumnMapping does not match up with any column in the source or destination.");
            var columns = mappings.Select(m => "[" + destinations[Index(m.Destination, destinations)].Replace("]", "]]") + "]");
            var sql = $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", mappings.Select((_, i) => "@p" + i))})";
            if (tx == null) session.Execute("BEGIN");
            var id = "bulk-" + Guid.NewGuid().ToString("N");
            bulks[id] = new Bulk(session, tx, sql, [.. mappings.Select(m => Index(m.Source, sources))]);
            return Pack((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.Write(id); });
        }
        catch when (tx == null)
        {
            session.Dispose();
            throw;
        }
    }

    static void BulkChunk(Bulk bulk, byte[] body)
    {
        var r = new MessagePackReader(body);
        for (int rows = r.ReadArrayHeader(); rows > 0; rows--)
        {
            var row = new object?[r.ReadArrayHeader()];
            for (int i = 0; i < row.Length; i++) row[i] = ReadValue(ref r);
            var values = bulk.Sources.Select((s, i) => (Name: "@p" + i, Value: row[s])).ToDictionary(p => p.Name, p => p.Value);
            if (bulk.Session.Execute(bulk.Sql, values).Error is { } error) throw error;
            bulk.Rows++;
        }
    }

    void BulkEnd(string id, Bulk bulk, bool success)
    {
        bulks.TryRemove(id, out _);
        if (bulk.Tx != null) return;
        using (bulk.Session)
            if (bulk.Session.Execute(success ? "COMMIT" : "ROLLBACK").Error is { } error) throw error;
    }

    delegate void Writer(ref MessagePackWriter w);

    static byte[] Pack(Writer write)
    {
        var buffer = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buffer);
        write(ref w);
        w.Flush();
        return buffer.WrittenSpan.ToArray();
    }
}
