/*
 * Encodes and decodes the MessagePack wire format: frames are two-element arrays of a frame type
 * and a payload, alongside type codes, schema column rows, Info and error payloads,
 * begin-transaction and ping bodies, and extension-typed scalars for decimal, Guid, DateTime,
 * DateTimeOffset, TimeSpan and tagged integers. Where a writer and a reader here form a pair, they
 * must agree on element count and order, since no field names are written. ReadTypeCode and
 * TryReadInfoFrame skip trailing elements beyond the ones they know, so a sender can append fields
 * without breaking them. The Serialize helpers each build a standalone byte array through an
 * ArrayBufferWriter. DrainInfoQueue moves Info frames that other code has queued into a
 * PipeWriter; the class itself holds no state.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Data;
using System.IO.Pipelines;
using System.Text;
using MessagePack;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Shared;

public static class WireFormat
{
    // ── Custom extension type codes ───────────────────────────────────────
    public const sbyte ExtDecimal = 1;
    public const sbyte ExtGuid = 2;
    public const sbyte ExtDateTime = 3;
    public const sbyte ExtDateTimeOffset = 4;
    public const sbyte ExtTimeSpan = 5;
    /// <summary>
    /// Each Ext code tags a fixed payload layout written below: 9 bytes for a bulk integer or
    /// DateTime, 16 for a Guid, 10 for a DateTimeOffset, 8 for a TimeSpan, and a variable length
    /// for a decimal.
    /// </summary>
    public const sbyte ExtBulkInteger = 6;

    /// <summary>
    /// Writes an integral value as a MessagePack extension (type 6).
    /// Format: 1 format byte (0x01=byte, 0x02=int16, 0x04=int32, 0x08=int64) + 8 value bytes LE.
    /// Returns false when the value is not a byte, short, int or long.
    /// </summary>
    public static bool TryWriteBulkInteger(ref MessagePackWriter writer, object value)
    {
        // The format byte records the original width so the reader can restore the exact CLR type,
        // even though the value is always stored widened to 8 bytes.
        byte formatCode;
        long longVal;
        switch (value)
        {
            case byte b: formatCode = 0x01; longVal = b; break;
            case short s: formatCode = 0x02; longVal = s; break;
            case int i: formatCode = 0x04; longVal = i; break;
            case long l: formatCode = 0x08; longVal = l; break;
            default: return false;
        }

        // Example: int 5 becomes extension type 6 with length 9, payload 04 05 00 00 00 00 00 00
        // 00.
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtBulkInteger, 9));
        var span = writer.GetSpan(9);
        span[0] = formatCode;
        BinaryPrimitives.WriteInt64LittleEndian(span[1..], longVal);
        writer.Advance(9);
        return true;
    }

    /// <summary>Decodes a bulk-integer extension payload back to the integral CLR type named by its format byte.</summary>
    public static object DecodeBulkInteger(ReadOnlySpan<byte> payload)
    {
        // Any length other than the 9 bytes TryWriteBulkInteger produces is rejected before the
        // value is read.
        if (payload.Length != 9)
            throw new InvalidOperationException("Bulk integer extension must contain nine bytes.");
        var val = BinaryPrimitives.ReadInt64LittleEndian(payload[1..]);
        // The checked casts throw OverflowException when the stored value does not fit the
        // declared width, e.g. format byte 0x01 with value 300.
        return payload[0] switch
        {
            0x01 => (object)checked((byte)val),
            0x02 => checked((short)val),
            0x04 => checked((int)val),
            0x08 => val,
            _ => throw new InvalidOperationException("Unknown bulk integer width."),
        };
    }

    // ── Frame envelope ────────────────────────────────────────────────────
    //
    // Every frame sent over the pipe is a 2-element array:
    //   [0] FrameType (Int)
    //   [1] Payload     — inner MessagePack value; internal structure is per frame type

    /// <summary>Writes a 2-element array header (FrameType) to the writer.</summary>
    public static void WriteFrameHeader(ref MessagePackWriter w, FrameType type)
    {
        // Callers must write exactly one payload value after this header, or the array count of 2
        // will not match the bytes that follow.
        w.WriteArrayHeader(2);
        w.Write((int)type);
    }

    /// <summary>Reads a 2-element array header and returns the FrameType.</summary>
    public static FrameType ReadFrameHeader(ref MessagePackReader r)
    {
        var n = r.ReadArrayHeader();
        if (n != 2) throw new InvalidOperationException($"Expected framed message with array header 2, got {n}.");
        // The integer is cast to FrameType without checking that it names a defined member.
        return (FrameType)r.ReadInt32();
    }

    /// <summary>
    /// Writes a 2-element type code for a single value: `[namespaceInt, codeInt]`.
    /// </summary>
    public static void WriteTypeCode(ref MessagePackWriter w, int code, TypeNamespace ns = TypeNamespace.SqlServer)
    {
        // Always writes exactly two elements; ReadTypeCode accepts this and any longer array.
        w.WriteArrayHeader(2);
        w.Write((int)ns);
        w.Write(code);
    }

    /// <summary>
    /// Reads a `[ns, code]` type code; any further elements are skipped.
    /// </summary>
    public static (TypeNamespace Namespace, int Code) ReadTypeCode(ref MessagePackReader r)
    {
        // At least the namespace and the code are required; fewer elements throw rather than
        // return defaults.
        var n = r.ReadArrayHeader();
        if (n < 2) throw new InvalidOperationException($"Type code expected at least 2-element tuple, got {n}.");
        var ns = (TypeNamespace)r.ReadInt32();
        var code = r.ReadInt32();
        // Skip any extra fields we don't understand.
        for (int i = 2; i < n; i++) r.Skip();
        // Trailing elements past index 1 have already been skipped, so the reader sits just after
        // the whole tuple.
        return (ns, code);
    }

    // ── Nullable-bool helpers ─────────────────────────────────────────────
    // A bool? is written as a Boolean, or as nil when it has no value.

    public static void WriteNullableBool(ref MessagePackWriter writer, bool? value)
    {
        // The reader side has to accept either a Boolean or nil at each such position.
        if (value.HasValue) writer.Write(value.Value);
        else writer.WriteNil();
    }

    /// <summary>
    /// Writes one DbColumnDef as a 21-element array (must stay in sync with the
    /// matching reader). The first element is always the column name (string).
    /// </summary>
    public static void WriteSchemaColumn(ref MessagePackWriter w, DbColumnDef col, TypeNamespace ns = TypeNamespace.SqlServer)
    {
        // The 21 elements are: name, type code, four flags, size, precision and scale, five base
        // names, then seven flags; any reordering must be mirrored by the reader.
        w.WriteArrayHeader(21);
        w.Write(col.Name);
        WriteTypeCode(ref w, col.TypeCode, ns);
        WriteNullableBool(ref w, col.AllowDbNull);
        WriteNullableBool(ref w, col.IsKey);
        WriteNullableBool(ref w, col.IsIdentity);
        WriteNullableBool(ref w, col.IsReadOnly);
        w.Write(col.ColumnSize);
        w.Write(col.NumericPrecision);
        w.Write(col.NumericScale);
        w.Write(col.BaseTableName);
        w.Write(col.BaseColumnName);
        w.Write(col.BaseSchemaName);
        w.Write(col.BaseCatalogName);
        w.Write(col.BaseServerName);
        WriteNullableBool(ref w, col.IsAliased);
        WriteNullableBool(ref w, col.IsExpression);
        WriteNullableBool(ref w, col.IsHidden);
        WriteNullableBool(ref w, col.IsLong);
        WriteNullableBool(ref w, col.IsRowVersion);
        WriteNullableBool(ref w, col.IsUnique);
        WriteNullableBool(ref w, col.IsAutoIncrement);
    }

    // ── Info frame helpers ──────────────────────────────────────────────────────
    // Info frames are framed payloads `[frame_type=Info, payload_array]`.

    public static void WriteInfoFrame(ref MessagePackWriter writer, InfoFrame frame)
    {
        WriteFrameHeader(ref writer, FrameType.Info);
        // The payload is a nested array, so the whole frame is [Info, [7 fields]].
        writer.WriteArrayHeader(7); // Number, State, Class, LineNumber, Procedure, Server, Message
        writer.Write(frame.Number);
        writer.Write(frame.State);
        writer.Write(frame.Class);
        writer.Write(frame.LineNumber);
        writer.Write(frame.Procedure);
        writer.Write(frame.Server);
        writer.Write(frame.Message);
    }

    /// <summary>
    /// Returns true if the next msgpack value at this position is an Info frame
    /// (framed payload with FrameType.Info) and reads it. When it is not, the
    /// reader is left where it was.
    /// </summary>
    public static bool TryReadInfoFrame(
        ref MessagePackReader reader,
        out int number, out byte state, out byte @class, out int lineNumber,
        out string? procedure, out string? server, out string message)
    {
        number = 0; state = 0; @class = 0; lineNumber = 0;
        procedure = null; server = null; message = "";

        // These checks run on a peek reader so that a non-Info value leaves the real reader
        // untouched for other decoding.
        if (reader.NextMessagePackType != MessagePackType.Array) return false;

        var peek = reader.CreatePeekReader();
        if (peek.ReadArrayHeader() != 2) return false;
        if (peek.NextMessagePackType != MessagePackType.Integer) return false;
        var frameType = peek.ReadInt32();
        // A two-element array whose first element is an integer but not Info is also left unread.
        if (frameType != (int)FrameType.Info) return false;

        // Consume header + frame type + payload array header
        reader.ReadArrayHeader();
        // The frame type already confirmed through the peek reader is read again here only to
        // advance past it.
        reader.ReadInt32();
        var innerN = reader.ReadArrayHeader();
        // By this point the frame header has been consumed, so this exception is raised with the
        // reader inside the frame.
        if (innerN < 7)
            throw new InvalidOperationException($"Info frame payload is shorter than expected (got {innerN} fields, need 7).");
        number = reader.ReadInt32();
        state = reader.ReadByte();
        @class = reader.ReadByte();
        lineNumber = reader.ReadInt32();
        procedure = reader.ReadString();
        server = reader.ReadString();
        // A nil message comes back as an empty string, while nil procedure or server values stay
        // null.
        message = reader.ReadString() ?? "";
        // Fields after the seventh are skipped, so a sender may append fields without breaking
        // this reader.
        for (var i = 7; i < innerN; i++) reader.Skip();
        return true;
    }

    // ── Queue helpers ─────────────────────────────────────────────────────

    /// <summary>
    /// Writes all pending Info frames from the shared queue into the pipe.
    /// </summary>
    public static void DrainInfoQueue(PipeWriter pipeWriter, ConcurrentQueue<InfoFrame> queue)
    {
        // Returning early avoids creating a writer when there is nothing to send.
        if (queue == null || queue.IsEmpty) return;

        var writer = new MessagePackWriter(pipeWriter);
        // TryDequeue keeps going until the queue is empty, so frames enqueued by other threads
        // during the loop are written too.
        while (queue.TryDequeue(out var frame))
        {
            WriteInfoFrame(ref writer, frame);
        }
        // Flush commits the buffered MessagePack bytes into pipeWriter; this method does not call
        // FlushAsync on the pipe.
        writer.Flush();
    }

    // ── Error payload helpers ──────────────────────────────────────────────

    public static void WriteErrorPayload(ref MessagePackWriter writer, GatewayErrorInfo error)
    {
        // Six elements: kind, message, HResult, transient flag, HTTP status or nil, and the nested
        // SQL error list.
        writer.WriteArrayHeader(6);
        writer.Write((int)error.Kind);
        writer.Write(error.Message ?? "");
        writer.Write(error.HResult);
        writer.Write(error.IsTransient);
        // Nil stands for "no HTTP status", which keeps this slot apart from any numeric code.
        if (error.HttpStatusCode.HasValue)
            writer.Write(error.HttpStatusCode.Value);
        else
            writer.WriteNil();

        // A null Errors array is written as an empty array, so the sixth element is always
        // present.
        var errors = error.Errors ?? Array.Empty<GatewaySqlErrorInfo>();
        writer.WriteArrayHeader(errors.Length);
        foreach (var e in errors)
        {
            // Each SQL error is a fixed nine-element array, with null strings written as empty
            // strings rather than nil.
            writer.WriteArrayHeader(9);
            writer.Write(e.Number);
            writer.Write(e.State);
            writer.Write(e.Class);
            writer.Write(e.LineNumber);
            writer.Write(e.Server ?? "");
            writer.Write(e.Procedure ?? "");
            writer.Write(e.Source ?? "");
            writer.Write(e.Message ?? "");
            writer.Write(e.Code ?? "");
        }
    }

    // ── BeginTransaction wire helpers ─────────────────────────────────────

    public static byte[] SerializeBeginTxRequest(IsolationLevel isolation, string database)
    {
        // Layout is [isolationLevelInt, database], with a null database sent as an empty string.
        var buf = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buf);
        w.WriteArrayHeader(2);
        w.Write((int)isolation);
        w.Write(database ?? "");
        w.Flush();
        // WrittenSpan.ToArray copies only the bytes actually written, not the buffer's full
        // capacity.
        return buf.WrittenSpan.ToArray();
    }

    public static (IsolationLevel isolation, string database) DeserializeBeginTxRequest(byte[] bytes)
    {
        var r = new MessagePackReader(new ReadOnlyMemory<byte>(bytes));
        // The array count is read but not checked; the two elements are read positionally.
        r.ReadArrayHeader();
        var iso = (IsolationLevel)r.ReadInt32();
        // A nil database is read back as an empty string, matching what the serializer writes for
        // null.
        var db = r.ReadString() ?? "";
        return (iso, db);
    }

    public static byte[] SerializeBeginTxResponse(string txId)
    {
        var buf = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buf);
        // The response body is a one-element array holding the transaction id.
        w.WriteArrayHeader(1);
        w.Write(txId);
        w.Flush();
        return buf.WrittenSpan.ToArray();
    }

    public static string DeserializeBeginTxResponse(ReadOnlySequence<byte> bytes)
    {
        var r = new MessagePackReader(bytes);
        r.ReadArrayHeader();
        // The null-forgiving operator assumes the sender wrote a string; a nil id yields null at
        // runtime.
        return r.ReadString()!;
    }

    // ── Ping wire helpers ─────────────────────────────────────────────────

    public static byte[] SerializePingRequest(string database)
    {
        var buf = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buf);
        // Ping request body: a one-element array with the database name, null sent as an empty
        // string.
        w.WriteArrayHeader(1);
        w.Write(database ?? "");
        w.Flush();
        return buf.WrittenSpan.ToArray();
    }

    public static string DeserializePingRequest(byte[] bytes)
    {
        var r = new MessagePackReader(bytes);
        r.ReadArrayHeader();
        // The count is not checked; only the first element, the database name, is read.
        return r.ReadString() ?? "";
    }

    /// <param name="maxCommandTimeoutSeconds">Maximum per-command timeout the agent will accept; written as the last element.</param>
    public static byte[] SerializePingResponse(string version, string agentVersion,
        int protocolMajor, int protocolMinor, string providerKind,
        string providerVersion, IReadOnlyDictionary<string, bool> capabilities,
        int maxCommandTimeoutSeconds = 0)
    {
        var buf = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buf);
        // Eight elements: version, agentVersion, protocol major and minor, provider kind and
        // version, the capabilities map, and the timeout limit.
        w.WriteArrayHeader(8);
        w.Write(version ?? "");
        w.Write(agentVersion ?? "");
        w.Write(protocolMajor);
        w.Write(protocolMinor);
        w.Write(providerKind ?? "");
        w.Write(providerVersion ?? "");
        // Capabilities go out as a MessagePack map of name to Boolean, in the dictionary's own
        // enumeration order.
        w.WriteMapHeader(capabilities.Count);
        foreach (var (k, v) in capabilities)
        {
            w.Write(k);
            w.Write(v);
        }
        // Kept last, so a reader that stops after the capabilities map still parses the first
        // seven fields.
        w.Write(maxCommandTimeoutSeconds);
        w.Flush();
        return buf.WrittenSpan.ToArray();
    }

    // ── Scalar value helpers ─────────────────────────────────────────────

    public static decimal ReadDecimal(ref MessagePackReader reader) =>
        DecodeDecimalExtResult(reader.ReadExtensionFormat().Data);

    public static decimal DecodeDecimalExtResult(ReadOnlySequence<byte> data)
    {
        // A payload of exactly 16 bytes is read as binary decimal bits; WriteDecimalString
        // converts any 16-byte text to bits, so the two forms cannot be confused.
        if (data.Length == 16)
        {
            // 16 bytes: the four decimal bits as little-endian Int32 values.
            Span<byte> bytes = stackalloc byte[16];
            data.CopyTo(bytes);

            Span<int> bits = stackalloc int[4];
            bits[0] = BinaryPrimitives.ReadInt32LittleEndian(bytes);
            bits[1] = BinaryPrimitives.ReadInt32LittleEndian(bytes[4..]);
            bits[2] = BinaryPrimitives.ReadInt32LittleEndian(bytes[8..]);
            bits[3] = BinaryPrimitives.ReadInt32LittleEndian(bytes[12..]);

            // The fourth int carries the sign and the scale, as in decimal.GetBits.
            return new decimal(bits);
        }

        // Any other length is decimal text such as "12.5" (4 bytes), parsed with the invariant
        // culture; a multi-segment payload is first copied into one array.
        var text = data.IsSingleSegment ? Encoding.UTF8.GetString(data.FirstSpan) : Encoding.UTF8.GetString(data.ToArray());
        return decimal.Parse(text, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes a decimal's text form as a UTF-8 extension type 1, or its binary bits when the text is exactly 16 bytes.
    /// </summary>
    public static void WriteDecimalString(ref MessagePackWriter writer, string value)
    {
        // The payload length is the text's UTF-8 byte count, which decides between text and binary
        // below.
        var bytes = Encoding.UTF8.GetBytes(value);
        // Example: "1234567890.12345" is 16 bytes, so it is parsed and replaced in place by its
        // four little-endian bit ints, keeping the length at 16.
        if (bytes.Length == 16)
        {
            var bits = decimal.GetBits(decimal.Parse(value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture));
            for (var i = 0; i < 4; i++)
                BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(i * 4), bits[i]);
        }
        // The extension header's length equals the payload size exactly: the text length, or 16
        // for bits.
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtDecimal, bytes.Length));
        writer.WriteRaw(bytes);
    }

    public static object DecodeDecimalExt(byte[] data) => DecodeDecimalExtResult(new ReadOnlySequence<byte>(data));

    public static void WriteGuid(ref MessagePackWriter writer, Guid value)
    {
        // TryWriteBytes fills 16 bytes in the same byte order that the Guid span and array
        // constructors in ReadGuid read back.
        Span<byte> bytes = stackalloc byte[16];
        value.TryWriteBytes(bytes);
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtGuid, 16));
        unsafe
        {
            // The 16 stack bytes are written raw right after a header that declared length 16.
            fixed (byte* p = &bytes.GetPinnableReference())
                writer.WriteRaw(new ReadOnlySpan<byte>(p, 16));
        }
    }

    public static Guid ReadGuid(ref MessagePackReader reader)
    {
        var ext = reader.ReadExtensionFormat();
        return ReadGuid(in ext);
    }

    /// <summary>
    /// The Guid constructors here expect a 16-byte payload.
    /// </summary>
    public static Guid ReadGuid(in ExtensionResult ext) =>
        // A single-segment payload is read from FirstSpan without a copy;
        // otherwise the segments are copied into an array first.
        ext.Data.IsSingleSegment ? new Guid(ext.Data.FirstSpan) : new Guid(ext.Data.ToArray());

    public static void WriteDateTime(ref MessagePackWriter writer, DateTime value)
    {
        // Layout: 8 bytes of little-endian ticks followed by one byte for DateTimeKind.
        Span<byte> bytes = stackalloc byte[9];
        BinaryPrimitives.WriteInt64LittleEndian(bytes, value.Ticks);
        // Storing Kind keeps Utc, Local and Unspecified values apart after a round trip, even when
        // their ticks are the same.
        bytes[8] = (byte)value.Kind;
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtDateTime, 9));
        unsafe
        {
            fixed (byte* p = &bytes.GetPinnableReference())
                writer.WriteRaw(new ReadOnlySpan<byte>(p, 9));
        }
    }

    public static DateTime ReadDateTime(ref MessagePackReader reader)
    {
        var ext = reader.ReadExtensionFormat();
        return ReadDateTime(in ext);
    }

    public static DateTime ReadDateTime(in ExtensionResult ext)
    {
        Span<byte> bytes = stackalloc byte[9];
        ext.Data.CopyTo(bytes);
        var ticks = BinaryPrimitives.ReadInt64LittleEndian(bytes);
        // The ninth byte is cast back to DateTimeKind as written by WriteDateTime.
        var kind = (DateTimeKind)bytes[8];
        return new DateTime(ticks, kind);
    }

    // Decodes a DateTime extension payload held in a byte array.
    public static DateTime DecodeDateTime(byte[] data)
    {
        // Same 9-byte layout as ReadDateTime, taken from an array instead of an extension result.
        var ticks = BinaryPrimitives.ReadInt64LittleEndian(data);
        var kind = (DateTimeKind)data[8];
        return new DateTime(ticks, kind);
    }

    public static void WriteDateTimeOffset(ref MessagePackWriter writer, DateTimeOffset value)
    {
        // Layout: 8 bytes of UTC ticks, then the offset in whole minutes as a little-endian Int16.
        Span<byte> bytes = stackalloc byte[10];
        BinaryPrimitives.WriteInt64LittleEndian(bytes, value.UtcTicks);
        // Only whole minutes are kept, since TotalMinutes is cast to short.
        BinaryPrimitives.WriteInt16LittleEndian(bytes[8..], (short)value.Offset.TotalMinutes);
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtDateTimeOffset, 10));
        unsafe
        {
            fixed (byte* p = &bytes.GetPinnableReference())
                writer.WriteRaw(new ReadOnlySpan<byte>(p, 10));
        }
    }

    public static DateTimeOffset ReadDateTimeOffset(ref MessagePackReader reader)
    {
        var ext = reader.ReadExtensionFormat();
        return ReadDateTimeOffset(in ext);
    }

    public static DateTimeOffset ReadDateTimeOffset(in ExtensionResult ext)
    {
        Span<byte> bytes = stackalloc byte[10];
        ext.Data.CopyTo(bytes);
        var ticks = BinaryPrimitives.ReadInt64LittleEndian(bytes);
        var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(bytes[8..]));
        // The constructor takes local clock ticks, so the offset is added back to the UTC ticks:
        // 12:00 UTC with an offset of +120 minutes becomes 14:00 +02:00.
        return new DateTimeOffset(ticks + offset.Ticks, offset);
    }

    public static DateTimeOffset DecodeDateTimeOffset(byte[] data)
    {
        var utcTicks = BinaryPrimitives.ReadInt64LittleEndian(data);
        // Same conversion as ReadDateTimeOffset: UTC ticks plus the offset give the local ticks
        // the constructor expects.
        var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(8)));
        return new DateTimeOffset(utcTicks + offset.Ticks, offset);
    }

    public static void WriteTimeSpan(ref MessagePackWriter writer, TimeSpan value)
    {
        Span<byte> bytes = stackalloc byte[8];
        // A TimeSpan is stored as its signed tick count, so negative durations round-trip too.
        BinaryPrimitives.WriteInt64LittleEndian(bytes, value.Ticks);
        writer.WriteExtensionFormatHeader(new ExtensionHeader(ExtTimeSpan, 8));
        unsafe
        {
            fixed (byte* p = &bytes.GetPinnableReference())
                writer.WriteRaw(new ReadOnlySpan<byte>(p, 8));
        }
    }

    public static TimeSpan ReadTimeSpan(ref MessagePackReader reader)
    {
        var ext = reader.ReadExtensionFormat();
        return ReadTimeSpan(in ext);
    }

    public static TimeSpan ReadTimeSpan(in ExtensionResult ext)
    {
        Span<byte> bytes = stackalloc byte[8];
        ext.Data.CopyTo(bytes);
        // The 8 copied bytes are read back as ticks, mirroring WriteTimeSpan.
        return TimeSpan.FromTicks(BinaryPrimitives.ReadInt64LittleEndian(bytes));
    }
}
