// Stand-in for SQL Server, for testing only: speaks the TDS 7.4 that Microsoft.Data.SqlClient needs
// (PRELOGIN with TLS, LOGIN7 with one SQL login, SQL batches, sp_executesql) over SqlEngine.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs.SqlServer;

public sealed class SqlServerStandIn : IDisposable
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252)!;
    readonly TcpListener listener;
    readonly X509Certificate2 certificate;
    readonly string user, password;

    public int Port { get; }
    public SqlEngine Engine { get; }

    SqlServerStandIn(int port, string user, string password, string dataDir)
    {
        (this.user, this.password) = (user, password);
        Engine = new SqlEngine(dataDir);
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    /// <summary>Listens on 127.0.0.1:port (0 = a free port) with one SQL login; databases come from dataDir/*.sql.</summary>
    public static SqlServerStandIn Start(int port, string user, string password, string? dataDir = null) =>
        new(port, user, password, dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(async () =>
            {
                using (client)
                    try { await new TdsConnection(this, client.GetStream()).RunAsync(); }
                    catch (Exception e) when (e is not (IOException or AuthenticationException or ObjectDisposedException or SocketException)) { Console.Error.WriteLine(e); }
                    catch (Exception) { }
            });
        }
    }

    public void Dispose()
    {
        listener.Stop();
        Engine.Dispose();
    }

    public static async Task<int> Main(string[] args)
    {
        string? Arg(string name) => args.SkipWhile(a => a != "--" + name).Skip(1).FirstOrDefault();
        var password = Arg("password") ?? throw new ArgumentException("usage: --port 14333 --user sa --password <password> [--data <dir>]");
        using var server = Start(int.Parse(Arg("port") ?? "14333"), Arg("user") ?? "sa", password, Arg("data"));
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port} (user {server.user}; databases {string.Join(", ", server.Engine.Databases)})");
        var stop = new TaskCompletionSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
        await stop.Task;
        return 0;
    }

    sealed class TdsConnection(SqlServerStandIn server, NetworkStream net)
    {
        Stream io = net;
        int packetSize = 4096;
        byte packetId;
        SqlSession session;
        string loginDatabase;

        public async Task RunAsync()
        {
            var prelogin = await ReadAsync();
            if (prelogin?.Type != 0x12) return;
            var d = prelogin.Value.Data;
            int clientEncryption = 2;
            for (int p = 0; p + 4 < d.Length && d[p] != 0xFF; p += 5)
                if (d[p] == 1 && d[p + 4] > 0) clientEncryption = d[(d[p + 1] << 8) | d[p + 2]];
            var encryption = clientEncryption == 3 ? 1 : clientEncryption;
            await SendAsync([0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                16, 0, 0x07, 0xD0, 0, 0, (byte)encryption, 0, 0], 0x04);
            if (encryption != 2)
            {
                var tls = new TlsOverTds(net);
                var ssl = new SslStream(tls, true);
                // Only TLS 1.2 is enabled, with the self-signed localhost certificate made at
                // start, so SqlClient must be told to trust the server certificate; SQL Server
                // instead uses the certificate it is configured with.
                await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                    { ServerCertificate = server.certificate, EnabledSslProtocols = SslProtocols.Tls12 });
                tls.Handshake = false;
                io = ssl;
            }
            var login = await ReadAsync();
            if (login?.Type != 0x10) return;
            if (encryption == 0) io = net; // encryption for the login packet only
            if (!await LoginAsync(login.Value.Data)) return;
            using var _ = session;
            while (await ReadAsync() is { } message)
            {
                var w = new TdsWriter();
                if ((message.Status & 0x18) != 0)
                {
                    // On a reset-connection request, the only state this code restores is the
                    // current database, switched back to the one chosen at login; SQL Server's
                    // reset also clears session settings and temporary objects.
                    w.EnvChange(18, [], []);
                    if (!session.Database.Equals(loginDatabase, StringComparison.OrdinalIgnoreCase))
                    {
                        var old = session.Database;
                        session.Execute("USE [" + loginDatabase.Replace("]", "]]") + "]");
                        w.EnvChange(1, session.Database, old);
                    }
                }
                switch (message.Type)
                {
                    case 0x01:
                        var text = Encoding.Unicode.GetString(message.Data, BitConverter.ToInt32(message.Data, 0), message.Data.Length - BitConverter.ToInt32(message.Data, 0));
                        WriteBatch(w, session.Execute(text), false);
                        break;
                    case 0x03:
                        Rpc(w, message.Data);
                        break;
                    case 0x06:
                        w.Done(0xFD, 0x20, 0, 0);
                        break;
                    default:
                        // Any other message type, bulk load for example, is answered with error
                        // 40000 instead of being handled as SQL Server would.
                        WriteBatch(w, new SqlBatchResult { Error = new SqlError(40000, $"The SQL Server stand-in does not support TDS message type {message.Type}.") }, false);
                        break;
                }
                await SendAsync(w.ToArray());
            }
        }

        async Task<bool> LoginAsync(byte[] d)
        {
            string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            var size = BitConverter.ToInt32(d, 8);
            var login = Field(40);
            var pw = new byte[BitConverter.ToUInt16(d, 46) * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                var b = (byte)(d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5);
                pw[i] = (byte)((b << 4) | (b >> 4));
            }
            var database = Field(68);
            // An empty database name in the login falls back to the first database name in sort
            // order, whereas SQL Server opens the login's default database.
            if (database == "") database = server.Engine.Databases.Order().First();
            var w = new TdsWriter();
            var loginFailed = new SqlError(18456, $"Login failed for user '{login}'.", 14);
            try
            {
                // Only the single login given at start exists here: its name is matched
                // case-insensitively and its password exactly, and any mismatch gives error 18456.
                // SQL Server checks against its own set of logins and also offers other ways to
                // authenticate.
                if (!login.Equals(server.user, StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(pw) != server.password) throw loginFailed;
                session = server.Engine.Open(database);
            }
            catch (SqlError e)
            {
                w.Error(e);
                if (e != loginFailed) w.Error(loginFailed);
                w.Done(0xFD, 2, 0, 0);
                await SendAsync(w.ToArray());
                return false;
            }
            loginDatabase = session.Database;
            w.EnvChange(1, session.Database, "master");
            w.EnvChange(7, Collation, []);
            w.EnvChange(4, size.ToString(), "4096");
            w.B(0xAD).U16(0).B(1).Bytes([0x74, 0, 0, 4]).BVarChar("Microsoft SQL Server").Bytes([16, 0, 0x07, 0xD0]).Length();
            w.Done(0xFD, 0, 0, 0);
            await SendAsync(w.ToArray());
            packetSize = size is >= 512 and <= 32767 ? size : 4096;
            return true;
        }

        void Rpc(TdsWriter w, byte[] d)
        {
            var r = new TdsReader(d, BitConverter.ToInt32(d, 0));
            try
            {
                while (r.Pos < d.Length)
                {
                    var nameLength = r.U16();
                    // A procedure sent by id is recognised only when the id is 10, which is taken
                    // as sp_executesql. Any other id becomes '?' and ends in error 2812, while SQL
                    // Server also runs its other built-in procedures by id or by name.
                    var proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Str(nameLength);
                    r.U16();
                    var args = new List<(string Name, object? Value)>();
                    while (r.Pos < d.Length && d[r.Pos] is not (0xFF or 0xFE))
                    {
                        var name = r.Str(r.B());
                        // The parameter status byte is skipped, so an output parameter is read
                        // like an input one.
                        r.B();
                        args.Add((name, r.Value()));
                    }
                    r.Pos++;
                    // The second argument, the parameter declaration list, is dropped, and only
                    // names and values reach the engine; SQL Server uses those declarations to
                    // type the parameters.
                    var result = proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && args.Count > 0
                        ? session.Execute(args[0].Value?.ToString() ?? "", args.Skip(2).ToDictionary(a => a.Name, a => a.Value, StringComparer.OrdinalIgnoreCase))
                        : new SqlBatchResult { Error = new SqlError(2812, $"Could not find stored procedure '{proc}'.") };
                    WriteBatch(w, result, true);
                }
            }
            catch (SqlError e)
            {
                WriteBatch(w, new SqlBatchResult { Error = e }, true);
            }
        }

        void WriteBatch(TdsWriter w, SqlBatchResult batch, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            for (int k = 0; k < batch.Results.Count; k++)
            {
                var r = batch.Results[k];
                ushort more = (ushort)(rpc || k < batch.Results.Count - 1 || batch.Error != null ? 1 : 0);
                ushort cmd = r.Verb switch { "select" => 0xC1, "insert" => 0xC3, "delete" => 0xC4, "update" => 0xC5, "use" => 0xE2, _ => 0 };
                if (r.NewDatabase != null) w.EnvChange(1, r.NewDatabase, r.OldDatabase!);
                if (r.Columns != null) w.ResultSet(r.Columns, r.Rows);
                w.Done(done, (ushort)(more | (r.RowCount >= 0 ? 0x10 : 0)), cmd, Math.Max(r.RowCount, 0));
            }
            if (batch.Error != null) w.Error(batch.Error);
            // The return status sent is always 0 and no output parameter values follow, unlike SQL
            // Server, which returns them at the end of an RPC.
            if (rpc) w.B(0x79).I32(0).Done(0xFE, (ushort)(batch.Error != null ? 2 : 0), 0xE0, 0);
            else if (batch.Error != null || batch.Results.Count == 0) w.Done(0xFD, (ushort)(batch.Error != null ? 2 : 0), 0, 0);
        }

        async Task<(byte Type, byte Status, byte[] Data)?> ReadAsync()
        {
            var data = new MemoryStream();
            byte type = 0, status = 0;
            for (bool first = true; ; first = false)
            {
                var header = new byte[8];
                if (await io.ReadAtLeastAsync(header, 8, false) < 8) return null;
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (await io.ReadAtLeastAsync(body, body.Length, false) < body.Length) return null;
                if (first) (type, status) = (header[0], header[1]);
                data.Write(body);
                if ((header[1] & 1) != 0) return (type, status, data.ToArray());
            }
        }

        async Task SendAsync(byte[] data, byte type = 0x04)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                var packet = new byte[n + 8];
                (packet[0], packet[1], packet[2], packet[3], packet[5], packet[6]) = (type, (byte)(offset + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 51, ++packetId);
                Buffer.BlockCopy(data, offset, packet, 8, n);
                await io.WriteAsync(packet);
                offset += n;
            } while (offset < data.Length);
            await io.FlushAsync();
        }
    }

    /// <summary>Carries the TLS handshake inside TDS PRELOGIN packets, then passes bytes through.</summary>
    sealed class TlsOverTds(Stream inner) : Stream
    {
        public bool Handshake = true;
        int left;

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            if (!Handshake) return await inner.ReadAsync(buffer, ct);
            if (left == 0)
            {
                var header = new byte[8];
                await inner.ReadExactlyAsync(header, ct);
                left = ((header[2] << 8) | header[3]) - 8;
            }
            int n = await inner.ReadAsync(buffer[..Math.Min(buffer.Length, left)], ct);
            left -= n;
            return n;
        }

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
        {
            if (!Handshake) { await inner.WriteAsync(buffer, ct); return; }
            for (int offset = 0; offset < buffer.Length; offset += 4088)
            {
                int n = Math.Min(4088, buffer.Length - offset);
                await inner.WriteAsync(new byte[] { 0x12, 1, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 0, 0 }, ct);
                await inner.WriteAsync(buffer.Slice(offset, n), ct);
            }
        }

        public override Task<int> ReadAsync(byte[] b, int o, int c, CancellationToken ct) => ReadAsync(b.AsMemory(o, c), ct).AsTask();
        public override Task WriteAsync(byte[] b, int o, int c, CancellationToken ct) => WriteAsync(b.AsMemory(o, c), ct).AsTask();
        public override int Read(byte[] b, int o, int c) => ReadAsync(b, o, c, default).GetAwaiter().GetResult();
        public override void Write(byte[] b, int o, int c) => WriteAsync(b, o, c, default).GetAwaiter().GetResult();
        public override void Flush() => inner.Flush();
        public override Task FlushAsync(CancellationToken ct) => inner.FlushAsync(ct);
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long o, SeekOrigin s) => throw new NotSupportedException();
        public override void SetLength(long v) => throw new NotSupportedException();
    }

    /// <summary>Builds TDS token streams (little-endian).</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream m = new();
        int lengthAt;

        public byte[] ToArray() => m.ToArray();
        public TdsWriter B(byte v) { m.WriteByte(v); return this; }
        public TdsWriter Bytes(ReadOnlySpan<byte> v) { m.Write(v); return this; }
        public TdsWriter U16(int v) { lengthAt = (int)m.Length; return Bytes(BitConverter.GetBytes((ushort)v)); }
        public TdsWriter I32(int v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter I64(long v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter BVarChar(string s) => B((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
        public TdsWriter UsVarChar(string s) => Bytes(BitConverter.GetBytes((ushort)s.Length)).Bytes(Encoding.Unicode.GetBytes(s));

        /// <summary>Back-fills the 2-byte length written by the last U16 call with the bytes written since.</summary>
        public TdsWriter Length()
        {
            var end = (int)m.Length;
            m.Position = lengthAt;
            m.Write(BitConverter.GetBytes((ushort)(end - lengthAt - 2)));
            m.Position = end;
            return this;
        }

        public void Done(byte token, ushort status, ushort cmd, long count) => B(token).Bytes(BitConverter.GetBytes(status)).Bytes(BitConverter.GetBytes(cmd)).I64(count);

        public void EnvChange(byte type, string newValue, string oldValue) => B(0xE3).U16(0).B(type).BVarChar(newValue).BVarChar(oldValue).Length();

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
            B(0xE3).U16(0).B(type).B((byte)newValue.Length).Bytes(newValue).B((byte)oldValue.Length).Bytes(oldValue).Length();

        public void Error(SqlError e) => B(0xAA).U16(0).I32(e.Number).B(e.State).B(e.Class).UsVarChar(e.Message).BVarChar("STANDIN").BVarChar("").I32(1).Length();

        public void ResultSet(SqlColumn[] columns, List<object?[]> rows)
        {
            B(0x81).Bytes(BitConverter.GetBytes((ushort)columns.Length));
            foreach (var c in columns)
            {
                var t = c.Type;
                I32(t.Name == "timestamp" ? 80 : 0).Bytes(BitConverter.GetBytes((ushort)((c.Nullable ? 1 : 0) | 8)));
                _ = Fixed(c) is > 0 and var fixedType ? B(fixedType) : t.Name switch
                {
                    "tinyint" or "smallint" or "int" or "bigint" => B(0x26).B((byte)t.MaxLength),
                    "bit" => B(0x68).B(1),
                    "float" or "real" => B(0x6D).B((byte)t.MaxLength),
                    "money" => B(0x6E).B(8),
                    "datetime" => B(0x6F).B(8),
                    "date" => B(0x28),
                    "time" => B(0x29).B(t.Scale),
                    "datetime2" => B(0x2A).B(t.Scale),
                    "decimal" => B(0x6A).B((byte)t.DecimalBytes).B(t.Precision).B(t.Scale),
                    "uniqueidentifier" => B(0x24).B(16),
                    "text" or "ntext" => B(t.Name == "text" ? (byte)0x23 : (byte)0x63).I32(int.MaxValue).Bytes(Collation).B(1).UsVarChar(c.BaseTable ?? ""),
                    "image" => B(0x22).I32(int.MaxValue).B(1).UsVarChar(c.BaseTable ?? ""),
                    _ => B(t.Name switch { "char" => 0xAF, "varchar" => 0xA7, "nchar" => 0xEF, "nvarchar" => 0xE7, "varbinary" => 0xA5, _ => 0xAD })
                        .Bytes(BitConverter.GetBytes((ushort)(t.Size < 0 ? 0xFFFF : t.Size))).Bytes(t.IsText ? Collation : []),
                };
                BVarChar(c.Name);
            }
            foreach (var row in rows)
            {
                B(0xD1);
                for (int i = 0; i < columns.Length; i++) Value(columns[i].Type, row[i], Fixed(columns[i]) > 0);
            }
        }

        /// <summary>SqlClient reads a NOT NULL int/bit/float/money/datetime column as the fixed-length TDS type.</summary>
        static byte Fixed(SqlColumn c) => c.Nullable ? (byte)0 : (byte)(c.Type.Name switch
        {
            "tinyint" => 0x30, "smallint" => 0x34, "int" => 0x38, "bigint" => 0x7F, "bit" => 0x32, "real" => 0x3B, "float" => 0x3E, "money" => 0x3C, "datetime" => 0x3D, _ => 0,
        });

        void Value(SqlType t, object? v, bool fixedLength)
        {
            if (v == null)
            {
                _ = t.Name switch
                {
                    "text" or "ntext" or "image" or "tinyint" or "smallint" or "int" or "bigint" or "bit" or "float" or "real" or "money"
                        or "datetime" or "date" or "time" or "datetime2" or "decimal" or "uniqueidentifier" => B(0),
                    _ => t.Size < 0 ? I64(-1) : U16(0xFFFF),
                };
                return;
            }
            byte[] bytes = v switch
            {
                byte b => [b], short s => BitConverter.GetBytes(s), int i => BitConverter.GetBytes(i), long l => BitConverter.GetBytes(l),
                bool b => [(byte)(b ? 1 : 0)], double f => BitConverter.GetBytes(f), float f => BitConverter.GetBytes(f),
                Guid g => g.ToByteArray(),
                byte[] b => b,
                string s => t.Name is "char" or "varchar" or "text" ? Ansi.GetBytes(s) : Encoding.Unicode.GetBytes(s),
                _ => [],
            };
            switch (t.Name)
            {
                case "money":
                    var money = (long)decimal.Round((decimal)v * 10000);
                    if (!fixedLength) B(8);
                    I32((int)(money >> 32)).I32((int)money);
                    return;
                case "datetime":
                    var dt = (DateTime)v;
                    if (!fixedLength) B(8);
                    I32((dt.Date - new DateTime(1900, 1, 1)).Days).I32((int)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    return;
                case "date" or "time" or "datetime2":
                    var ticks = v is TimeSpan ts ? ts.Ticks : ((DateTime)v).TimeOfDay.Ticks;
                    int timeLength = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                    var time = BitConverter.GetBytes(ticks / (long)Math.Pow(10, 7 - t.Scale))[..timeLength];
                    var days = BitConverter.GetBytes(v is DateTime day ? (day.Date - DateTime.MinValue).Days : 0)[..3];
                    if (t.Name == "date") B(3).Bytes(days);
                    else if (t.Name == "time") B((byte)timeLength).Bytes(time);
                    else B((byte)(timeLength + 3)).Bytes(time).Bytes(days);
                    return;
                case "decimal":
                    var value = (decimal)v;
                    var digits = Math.Round(Math.Abs(value), Math.Min((int)t.Scale, 28)).ToString("F" + t.Scale, System.Globalization.CultureInfo.InvariantCulture).Replace(".", "");
                    var magnitude = BigInteger.Parse(digits).ToByteArray(isUnsigned: true);
                    B((byte)t.DecimalBytes).B((byte)(value < 0 ? 0 : 1)).Bytes(magnitude).Bytes(new byte[t.DecimalBytes - 1 - magnitude.Length]);
                    return;
                case "text" or "ntext" or "image":
                    B(16).Bytes(new byte[16]).Bytes(new byte[8]).I32(bytes.Length).Bytes(bytes);
                    return;
                case "tinyint" or "smallint" or "int" or "bigint" or "bit" or "float" or "real" or "uniqueidentifier":
                    if (!fixedLength) B((byte)bytes.Length);
                    Bytes(bytes);
                    return;
            }
            if (t.Size >= 0)
                U16(bytes.Length).Bytes(bytes);
            else
            {
                I64(bytes.Length);
                if (bytes.Length > 0) I32(bytes.Length).Bytes(bytes);
                I32(0);
            }
        }
    }

    /// <summary>Reads RPC parameters (name, status, TYPE_INFO, value).</summary>
    sealed class TdsReader(byte[] d, int pos)
    {
        public int Pos = pos;

        public byte B() => d[Pos++];
        public int U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
        public string Str(int chars) { Pos += chars * 2; return Encoding.Unicode.GetString(d, Pos - chars * 2, chars * 2); }
        byte[] Take(int n) { Pos += n; return d[(Pos - n)..Pos]; }

        public object? Value()
        {
            var type = B();
            switch (type)
            {
                case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24:
                    B();
                    var v = Take(B());
                    return v.Length == 0 ? null : type switch
                    {
                        0x26 => v.Length switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) },
                        0x68 => v[0] != 0,
                        0x6D => v.Length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                        0x6E => (v.Length == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m,
                        0x6F => v.Length == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3)),
                        _ => new Guid(v),
                    };
                case 0x6A or 0x6C:
                    B();
                    B();
                    var scale = B();
                    var n = Take(B());
                    return n.Length == 0 ? null : (n[0] == 1 ? 1 : -1) * (decimal)new BigInteger(n[1..], isUnsigned: true) / (decimal)Math.Pow(10, scale);
                case 0x28 or 0x29 or 0x2A:
                    var timeScale = type == 0x28 ? (byte)0 : B();
                    var x = Take(B());
                    if (x.Length == 0) return null;
                    int timeLength = type == 0x28 ? 0 : x.Length - (type == 0x2A ? 3 : 0);
                    var ticks = (long)new BigInteger(x[..timeLength], isUnsigned: true) * (long)Math.Pow(10, 7 - timeScale);
                    var days = type == 0x29 ? 0 : x[timeLength] | (x[timeLength + 1] << 8) | (x[timeLength + 2] << 16);
                    return type == 0x29 ? new TimeSpan(ticks) : DateTime.MinValue.AddDays(days).AddTicks(ticks);
                case 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD:
                    var max = U16();
                    if (type is not (0xA5 or 0xAD)) Pos += 5;
                    byte[]? data;
                    if (max == 0xFFFF)
                    {
                        Pos += 8;
                        if (BitConverter.ToInt64(d, Pos - 8) == -1) data = null;
                        else
                        {
                            var chunks = new MemoryStream();
                            for (int len; (len = (int)BitConverter.ToUInt32(Take(4))) != 0;) chunks.Write(Take(len));
                            data = chunks.ToArray();
                        }
                    }
                    else
                    {
                        var len = U16();
                        data = len == 0xFFFF ? null : Take(len);
                    }
                    return data == null ? null : type switch { 0xA5 or 0xAD => data, 0xA7 or 0xAF => Ansi.GetString(data), _ => Encoding.Unicode.GetString(data) };
                case 0x22 or 0x23 or 0x63:
                    Pos += 4 + (type == 0x22 ? 0 : 5);
                    var size = BitConverter.ToInt32(Take(4));
                    if (size < 0) return null;
                    var t = Take(size);
                    return type == 0x22 ? t : type == 0x23 ? Ansi.GetString(t) : Encoding.Unicode.GetString(t);
                default:
                    // Parameter types not handled above, such as xml or table-valued parameters,
                    // raise error 8016 here, though SQL Server accepts them.
                    throw new SqlError(8016, $"The SQL Server stand-in does not read parameters of TDS type 0x{type:X2}.");
            }
        }
    }
}
