using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Data;
using System.IO;
using MessagePack;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Client-side MessagePack surface for the agent protocol. Serializes
/// requests and parses response envelopes; the typed wire primitives —
/// decimal / Guid / DateTime / DateTimeOffset / TimeSpan ext encoding and
/// type-code tuples — are shared with the agent through
/// <see cref="WireFormat"/>. <see cref="ReadValue"/> dispatches on
/// <see cref="System.Data.SqlDbType"/>; <see cref="ValueDecoder"/> lets the
/// scalar-result reader swap in a per-namespace decoder.
/// </summary>
internal static class MsgPack
{
    /// <summary>
    /// 21 fields per schema tuple: name, type code, 4 nullable bools (AllowDbNull, IsKey,
    /// IsIdentity, IsReadOnly), 3 ints (size, precision, scale), 5 base-name strings and 7 more
    /// nullable bools, so 1+1+4+3+5+7 = 21.
    /// </summary>
    private const int SchemaTupleLen = 21;

    /// <summary>Reads the 2-element frame header. Throws a driver-shaped
    /// <see cref="GatewayDbException"/> on a malformed header.</summary>
    internal static FrameType ReadFrameHeader(ref MessagePackReader r)
    {
        var header = r.ReadArrayHeader();
        if (header != 2) throw GatewayDbException.FromProtocol($"Expected framed message with array header 2, got {header}.");
        // The frame type is read as a raw int and cast without range checking, so an unknown value
        // flows through as an undefined enum.
        return (FrameType)r.ReadInt32();
    }

    internal static void WriteTypeCode(ref MessagePackWriter w, int code, TypeNamespace ns = TypeNamespace.SqlServer)
        => WireFormat.WriteTypeCode(ref w, code, ns);

    internal static (TypeNamespace Namespace, int Code) ReadTypeCode(ref MessagePackReader r)
    {
        var n = r.ReadArrayHeader();
        if (n < 2) throw GatewayDbException.FromProtocol($"Type code expected at least 2-element tuple, got {n}.");
        var ns = (TypeNamespace)r.ReadInt32();
        var code = r.ReadInt32();
        // Elements beyond namespace and code are skipped so the reader stays aligned on the next
        // field; a 3-element tuple reads the same as a 2-element one.
        for (int i = 2; i < n; i++) r.Skip();
        return (ns, code);
    }

    internal static bool TryPeekFrameType(ReadOnlySequence<byte> msg, out FrameType type)
    {
        type = 0;
        var r = new MessagePackReader(msg);
        // Each shape check comes before the corresponding read, so a malformed message returns
        // false here instead of throwing.
        if (r.NextMessagePackType != MessagePackType.Array) return false;
        var n = r.ReadArrayHeader();
        if (n != 2) return false;
        if (r.NextMessagePackType != MessagePackType.Integer) return false;
        type = (FrameType)r.ReadInt32();
        return true;
    }

    // -- Requests ----------------------------------------------------------

    internal static byte[] SerializeRequest(
        string sql, string database, DbParamDef[] parameters,
        int commandType = (int)CommandType.Text,
        int commandTimeoutSeconds = 0, int behaviorFlags = 0,
        bool fireInfoMessageEventOnUserErrors = false)
    {
        var buffer = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buffer);
        // 7 request fields in fixed order: command type, database, SQL, parameter array, timeout,
        // behaviour flags, info-message flag. The agent reads them positionally, so any reorder
        // must change both sides.
        w.WriteArrayHeader(7);
        w.Write(commandType);
        // A null database is sent as an empty string, never as nil, so the field always has string
        // shape.
        w.Write(database ?? "");
        w.Write(sql);
        w.WriteArrayHeader(parameters.Length);
        foreach (var p in parameters)
        {
            // Unsupported types are rejected here so callers discover them
            // at the request-build step instead of getting a silent NULL.
            var unwrappedValue = UnwrapSqlType(p.Value);
            var dir = (System.Data.ParameterDirection)p.Direction;

            // An unset (C# null) Value on an Input or InputOutput parameter
            // is rejected client-side (DBNull.Value is the legitimate
            // explicit-null signal, so it passes the check). Output and
            // ReturnValue directions don't require a bound Value.
            if (p.Value is null && (dir == System.Data.ParameterDirection.Input || dir == System.Data.ParameterDirection.InputOutput))
                throw new InvalidOperationException(
                    $"Parameter '{p.Name}': value has not been set. Use DBNull.Value for an explicitly null SQL value.");

            // TVP rejection: `SqlDbType.Structured` (TypeCode 30). Catches
            // the failure mode before it round-trips through the agent.
            if (p.Namespace == TypeNamespace.SqlServer && p.TypeCode == (int)System.Data.SqlDbType.Structured)
                throw new NotSupportedException(
                    $"Parameter '{p.Name}': Table-Valued Parameters (SqlDbType.Structured) are not supported by the gateway. See CLAUDE.md for the list of intentionally-unsupported features.");

            // UDT rejection: SqlDbType.Udt (TypeCode 29) parameters are
            // rejected client-side to match the TVP shape and give a
            // friendlier message.
            if (p.Namespace == TypeNamespace.SqlServer && p.TypeCode == (int)System.Data.SqlDbType.Udt)
                throw new NotSupportedException(
                    $"Parameter '{p.Name}': CLR User-Defined Types (SqlDbType.Udt) are not supported by the gateway.");

            // 7 fields per parameter: name, type-code tuple, direction, size, precision, scale,
            // value. Only the value slot varies in shape.
            w.WriteArrayHeader(7);
            w.Write(p.Name);
            WriteTypeCode(ref w, p.TypeCode, p.Namespace);
            w.Write(p.Direction);
            w.Write(p.Size);
            w.Write(p.Precision);
            w.Write(p.Scale);

            // For SqlDbType.Variant (TypeCode 23), serialize the actual inner
            // value as [int32 inner_sql_db_type_code, <inner value>] so the
            // agent can dispatch directly without probing. A NULL Variant is
            // written as a plain nil.
            if (p.Namespace == TypeNamespace.SqlServer
                && p.TypeCode == (int)System.Data.SqlDbType.Variant
                && unwrappedValue is not null and not DBNull)
            {
                WriteVariantParam(ref w, unwrappedValue, p.Name);
            }
            else
            {
                WriteValue(ref w, unwrappedValue, p.Name);
            }
        }
        w.Write(commandTimeoutSeconds);
        w.Write(behaviorFlags);
        // Trailing flag: fire info-message events on user errors.
        w.Write(fireInfoMessageEventOnUserErrors);
        w.Flush();
        // WrittenSpan.ToArray copies the bytes, so the returned array does not share the writer's
        // buffer.
        return buffer.WrittenSpan.ToArray();
    }

    // -- Session ops -------------------------------------------------------

    internal static byte[] SerializePingRequest(string database)
        => WireFormat.SerializePingRequest(database);

    internal readonly record struct PingResponse(
        string SqlVersion,
        string AgentVersion,
        int ProtocolMajor,
        int ProtocolMinor,
        string ProviderKind,
        string ProviderVersion,
        IReadOnlyDictionary<string, bool> Capabilities,
        int MaxCommandTimeoutSeconds);

    internal static PingResponse DeserializePingResponse(ReadOnlySequence<byte> bytes)
    {
        // Trailing fields are optional so shorter responses still parse;
        // missing ones fall back to defaults.
        var r = new MessagePackReader(bytes);
        var n = r.ReadArrayHeader();
        var sqlVersion = n >= 1 ? r.ReadString() ?? "" : "";
        var agentVersion = n >= 2 ? r.ReadString() ?? "" : "";
        // With a short response, protocol version defaults to 1.0, the provider fields default to
        // empty strings, and the capability map defaults to empty.
        var protocolMajor = n >= 3 ? r.ReadInt32() : 1;
        var protocolMinor = n >= 4 ? r.ReadInt32() : 0;
        var providerKind = n >= 5 ? r.ReadString() ?? "" : "";
        var providerVersion = n >= 6 ? r.ReadString() ?? "" : "";
        IReadOnlyDictionary<string, bool> capabilities;
        if (n >= 7)
        {
            var count = r.ReadMapHeader();
            // Capability keys compare ordinally (case-sensitive). If a key is repeated, the last
            // value wins because of the indexer assignment.
            var caps = new Dictionary<string, bool>(count, StringComparer.Ordinal);
            for (int i = 0; i < count; i++)
            {
                var key = r.ReadString() ?? "";
                var enabled = r.ReadBoolean();
                caps[key] = enabled;
            }
            capabilities = caps;
        }
        else
        {
            capabilities = new Dictionary<string, bool>(0);
        }
        // A missing timeout cap reads as 0.
        var maxCommandTimeoutSeconds = n >= 8 ? r.ReadInt32() : 0;
        // Fields past the 8 known ones are skipped so a longer response from a newer agent still
        // parses.
        for (int i = 8; i < n; i++) r.Skip();
        return new(
            sqlVersion,
            agentVersion,
            protocolMajor,
            protocolMinor,
            providerKind,
            providerVersion,
            capabilities,
            maxCommandTimeoutSeconds);
    }

    internal static byte[] SerializeBeginTxRequest(System.Data.IsolationLevel isolationLevel, string database)
        => WireFormat.SerializeBeginTxRequest(isolationLevel, database);

    internal static string DeserializeBeginTxResponse(ReadOnlySequence<byte> bytes)
        => WireFormat.DeserializeBeginTxResponse(bytes);

    // -- Bulk copy ---------------------------------------------------------

    internal static byte[] SerializeBulkBeginRequest(
        string database,
        string destinationTable,
        int optionsFlags,
        int batchSize,
        int bulkCopyTimeoutSeconds,
        bool enableStreaming,
        DbColumnDef[] sourceSchema,
        BulkColumnMappingDto[] columnMappings)
    {
        var buffer = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buffer);
        // 8 fields: database, table, options, batch size, timeout, streaming flag, source schema,
        // mappings. The order is positional.
        w.WriteArrayHeader(8);
        w.Write(database);
        w.Write(destinationTable);
        w.Write(optionsFlags);
        w.Write(batchSize);
        w.Write(bulkCopyTimeoutSeconds);
        w.Write(enableStreaming);
        w.WriteArrayHeader(sourceSchema.Length);
        foreach (var col in sourceSchema)
        {
            // 5 fields per source column: name, type code, precision, scale, size.
            w.WriteArrayHeader(5);
            w.Write(col.Name);
            // Bulk copy source schema is always SqlDbType-tagged.
            WriteTypeCode(ref w, col.TypeCode);
            // Precision / Scale use null for "preserve from source" so
            // the agent doesn't override the source's actual precision.
            if (col.NumericPrecision != 0) w.Write((byte)col.NumericPrecision);
            else w.WriteNil();
            if (col.NumericScale != 0) w.Write((byte)col.NumericScale);
            else w.WriteNil();
            w.Write(col.ColumnSize);
        }
        // Each column mapping is a 2-element tuple: the source side and the
        // destination side, each carried as either a name or an ordinal.
        w.WriteArrayHeader(columnMappings.Length);
        foreach (var cm in columnMappings)
        {
            w.WriteArrayHeader(2);
            WriteMappingSide(ref w, cm.SourceOrdinal, cm.SourceName);
            WriteMappingSide(ref w, cm.DestinationOrdinal, cm.DestinationName);
        }
        w.Flush();
        return buffer.WrittenSpan.ToArray();
    }

    /// <summary>
    /// Writes one side of a column-mapping tuple. The source / destination
    /// column identity is carried as a single field that's either the
    /// name string (when non-empty) or the integer ordinal (otherwise),
    /// so the agent can branch on the MessagePack type of the field
    /// without needing a dedicated flag.
    /// </summary>
    private static void WriteMappingSide(
        ref MessagePackWriter w,
        int ordinal,
        string? name)
    {
        // A null or empty name falls back to the ordinal. For example, name "" with ordinal 3
        // writes the integer 3, while name "Id" writes "Id" and ignores the ordinal.
        if (!string.IsNullOrEmpty(name))
            w.Write(name);
        else
            w.Write(ordinal);
    }

    internal static string DeserializeBulkBeginResponse(ReadOnlySequence<byte> bytes)
    {
        var r = new MessagePackReader(bytes);
        _ = r.ReadArrayHeader();
        // A nil session id throws; an empty string is returned as is.
        return r.ReadString() ?? throw new InvalidOperationException("Empty bulk session id in response");
    }

    internal static byte[] SerializeBulkEndRequest(bool success)
    {
        var buffer = new ArrayBufferWriter<byte>();
        var w = new MessagePackWriter(buffer);
        w.WriteArrayHeader(1);
        w.Write(success);
        w.Flush();
        return buffer.WrittenSpan.ToArray();
    }

    internal static long DeserializeBulkEndResponse(ReadOnlySequence<byte> bytes)
    {
        var r = new MessagePackReader(bytes);
        _ = r.ReadArrayHeader();
        // The count is read as Int64, so totals beyond the Int32 range survive.
        return r.ReadInt64();
    }

    internal static long DeserializeBulkChunkResponse(ReadOnlySequence<byte> bytes)
    {
        var r = new MessagePackReader(bytes);
        _ = r.ReadArrayHeader();
        return r.ReadInt64();
    }

    // -- Value writing ------------------------------------------------------

    internal static void WriteValue(ref MessagePackWriter w, object? value, string? parameterName = null)
    {
        // Nil is handled before the type switch, so null and DBNull never reach the default throw.
        if (value is null || value is DBNull) { w.WriteNil(); return; }

        switch (value)
        {
            case bool b: w.Write(b); break;
            case byte b: w.Write(b); break;
            case short s: w.Write(s); break;
            case int i: w.Write(i); break;
            case long l: w.Write(l); break;
            case float f: w.Write(f); break;
            case double d: w.Write(d); break;
            case string s: w.Write(s); break;
            case byte[] bytes: w.Write(bytes); break;
            case Stream stream:
                // Streams are materialized in full and sent as a binary value.
                if (stream is MemoryStream ms) w.Write(ms.ToArray());
                else { using var copy = new MemoryStream(); stream.CopyTo(copy); w.Write(copy.ToArray()); }
                break;
            // TVP rejection happens earlier at SerializeRequest's per-parameter
            // type-code check, so WriteValue never sees a TVP parameter.
            case decimal dec: WriteDecimal(ref w, dec); break;
            case Guid g: WriteGuid(ref w, g); break;
            // DateTime, DateTimeOffset and TimeSpan round-trip through
            // MessagePack ext codes so DateTimeKind / offset survive without
            // string-parsing.
            case DateTime dt: WriteDateTime(ref w, dt); break;
            case DateTimeOffset dto: WriteDateTimeOffset(ref w, dto); break;
            case TimeSpan ts: WriteTimeSpan(ref w, ts); break;
            default:
                // Exhaustiveness gate: anything that fell through the typed
                // arms above has no MessagePack mapping. There is no silent
                // ToString() coercion; callers wanting a string convert the
                // value explicitly before constructing the parameter.
                throw new NotSupportedException(parameterName is null
                    ? $"Cannot serialize value of CLR type '{value.GetType().FullName}'. " +
                      $"Supported: bool, byte, short, int, long, float, double, decimal, string, byte[], Guid, DateTime, DateTimeOffset, TimeSpan, and DBNull/null."
                    : $"Parameter '{parameterName}': cannot serialize value of CLR type '{value.GetType().FullName}'. " +
                      $"Supported: bool, byte, short, int, long, float, double, decimal, string, byte[], Guid, DateTime, DateTimeOffset, TimeSpan, and DBNull/null.");
        }
    }

    // -- SqlType unwrapping ------------------------------------------------

    private static object? UnwrapSqlType(object? value)
        => value switch
        {
            null => null,
            DBNull => value,
            System.Data.SqlTypes.SqlBinary s         => s.IsNull ? null : s.Value,
            System.Data.SqlTypes.SqlBytes s          => s.IsNull ? null : s.Value,
            System.Data.SqlTypes.SqlString s         => s.IsNull ? null : s.Value,
            System.Data.SqlTypes.SqlChars s          => s.IsNull ? null : new string(s.Value),
            System.Data.SqlTypes.SqlXml s            => s.IsNull ? null : s.Value,
            System.Data.SqlTypes.SqlBoolean s        => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlByte s           => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlInt16 s          => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlInt32 s          => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlInt64 s          => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlSingle s         => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlDouble s         => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlDateTime s       => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlGuid s           => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlMoney s          => s.IsNull ? null : (object)s.Value,
            System.Data.SqlTypes.SqlDecimal s        => s.IsNull ? null : (object)s.Value,
            _ => value,
        };

    // -- Variant support ---------------------------------------------------

    /// <summary>
    /// Serialize a SqlDbType.Variant parameter with the inner type code
    /// carried as <c>[int32 inner_sql_db_type_code]</c> alongside the value.
    /// Client picks the type code by inspecting the runtime CLR type of
    /// the value; the agent dispatches directly without probing.
    /// </summary>
    private static void WriteVariantParam(ref MessagePackWriter w, object value, string parameterName)
    {
        w.WriteArrayHeader(2);
        // The inner code comes from the runtime CLR type. For example, an int value gives
        // SqlDbType.Int and a DateTime gives DateTime2. A type outside the list still reaches
        // WriteValue, which throws for it.
        w.Write(ClrTypeToSqlDbType(value.GetType()));
        WriteValue(ref w, value, parameterName);
    }

    private static int ClrTypeToSqlDbType(Type t)
    {
        if (t == typeof(bool)) return (int)System.Data.SqlDbType.Bit;
        if (t == typeof(byte)) return (int)System.Data.SqlDbType.TinyInt;
        if (t == typeof(short)) return (int)System.Data.SqlDbType.SmallInt;
        if (t == typeof(int)) return (int)System.Data.SqlDbType.Int;
        if (t == typeof(long)) return (int)System.Data.SqlDbType.BigInt;
        if (t == typeof(float)) return (int)System.Data.SqlDbType.Real;
        if (t == typeof(double)) return (int)System.Data.SqlDbType.Float;
        if (t == typeof(string)) return (int)System.Data.SqlDbType.NVarChar;
        if (t == typeof(byte[])) return (int)System.Data.SqlDbType.VarBinary;
        if (t == typeof(decimal)) return (int)System.Data.SqlDbType.Decimal;
        if (t == typeof(Guid)) return (int)System.Data.SqlDbType.UniqueIdentifier;
        if (t == typeof(DateTime)) return (int)System.Data.SqlDbType.DateTime2;
        if (t == typeof(DateTimeOffset)) return (int)System.Data.SqlDbType.DateTimeOffset;
        if (t == typeof(TimeSpan)) return (int)System.Data.SqlDbType.Time;
        // Fallback: string representation.
        return (int)System.Data.SqlDbType.NVarChar;
    }

    // -- Schema parsing ----------------------------------------------------

    private static bool? ReadNullableBool(ref MessagePackReader r)
        => r.TryReadNil() ? null : r.ReadBoolean();

    internal static DbColumnDef[] ReadSchema(ReadOnlySequence<byte> msg)
    {
        var r = new MessagePackReader(msg);
        var type = ReadFrameHeader(ref r);
        if (type != FrameType.Schema) throw GatewayDbException.FromProtocol($"Expected Schema frame, got {type}.");
        var n = r.ReadArrayHeader();
        var cols = new DbColumnDef[n];
        for (int i = 0; i < n; i++)
        {
            var fieldCount = r.ReadArrayHeader();
            // A short tuple is rejected before any field is read, so positional reads never run
            // past a truncated column.
            if (fieldCount < SchemaTupleLen)
                throw GatewayDbException.FromProtocol($"Schema tuple is shorter than expected (got {fieldCount}, need {SchemaTupleLen}).");

            var name = r.ReadString();
            var (schemaNs, typeCode) = ReadTypeCode(ref r);
            var def = new DbColumnDef
            {
                Name = name,
                TypeCode = typeCode,
                Namespace = schemaNs,
                AllowDbNull = ReadNullableBool(ref r),
                IsKey = ReadNullableBool(ref r),
                IsIdentity = ReadNullableBool(ref r),
                IsReadOnly = ReadNullableBool(ref r),
                ColumnSize = r.ReadInt32(),
                NumericPrecision = r.ReadInt32(),
                NumericScale = r.ReadInt32(),
                BaseTableName = r.ReadString(),
                BaseColumnName = r.ReadString(),
                BaseSchemaName = r.ReadString(),
                BaseCatalogName = r.ReadString(),
                BaseServerName = r.ReadString(),
                IsAliased = ReadNullableBool(ref r),
                IsExpression = ReadNullableBool(ref r),
                IsHidden = ReadNullableBool(ref r),
                IsLong = ReadNullableBool(ref r),
                IsRowVersion = ReadNullableBool(ref r),
                IsUnique = ReadNullableBool(ref r),
                IsAutoIncrement = ReadNullableBool(ref r),
            };
            // Forward-compat: anything beyond the known fields is a future
            // field we don't yet know how to interpret. Skip it so this build
            // still reads the rest of the tuple cleanly.
            for (int j = SchemaTupleLen; j < fieldCount; j++) r.Skip();
            cols[i] = def;
        }
        return cols;
    }

    /// <summary>
    /// Error-frame parser. Returns <c>true</c> when the byte stream
    /// is a 2-array error frame and populates <paramref name="error"/> with
    /// the decoded <see cref="GatewayErrorInfo"/>. Returns <c>false</c>
    /// if the bytes aren't an error frame — caller is expected to dispatch
    /// per-frame-type when this returns false.
    /// </summary>
    internal static bool TryReadGatewayError(ReadOnlySequence<byte> msg, out GatewayErrorInfo? error)
    {
        error = null;
        // Peek first so a non-error frame returns false without throwing. A fresh reader is then
        // built because the peek consumed its own copy.
        if (!TryPeekFrameType(msg, out var type) || type != FrameType.Error) return false;
        var r = new MessagePackReader(msg);
        ReadFrameHeader(ref r);
        error = ReadErrorPayload(ref r);
        return true;
    }

    private static GatewayErrorInfo ReadErrorPayload(ref MessagePackReader r)
    {
        var arrSize = r.ReadArrayHeader();
        if (arrSize < 6)
            throw GatewayDbException.FromProtocol($"Error frame payload is shorter than expected (got {arrSize} fields, need 6).");

        var kind = (GatewayErrorKind)r.ReadInt32();
        var message = r.ReadString() ?? "";
        var hResult = r.ReadInt32();
        var isTransient = r.ReadBoolean();
        // A nil status code means the error carries no HTTP status.
        int? httpStatusCode = r.TryReadNil() ? (int?)null : r.ReadInt32();

        var errCount = r.ReadArrayHeader();
        var errors = new GatewaySqlErrorInfo[errCount];
        for (int i = 0; i < errCount; i++)
        {
            var fieldCount = r.ReadArrayHeader();
            // 9 fields per SQL error: number, state, class, line, server, procedure, source,
            // message, code.
            if (fieldCount < 9)
                throw GatewayDbException.FromProtocol($"Sql error tuple is shorter than expected (got {fieldCount} fields, need 9).");
            errors[i] = new GatewaySqlErrorInfo
            {
                Number = r.ReadInt32(),
                State = r.ReadByte(),
                Class = r.ReadByte(),
                LineNumber = r.ReadInt32(),
                Server = r.ReadString() ?? "",
                Procedure = r.ReadString() ?? "",
                Source = r.ReadString() ?? "",
                Message = r.ReadString() ?? "",
                Code = r.ReadString() ?? "",
            };
            for (int j = 9; j < fieldCount; j++) r.Skip();
        }

        // Trailing payload fields are skipped only after the error list, since the list is the
        // sixth positional field.
        for (int j = 6; j < arrSize; j++) r.Skip();

        return new GatewayErrorInfo
        {
            Kind = kind,
            Message = message,
            HResult = hResult,
            IsTransient = isTransient,
            HttpStatusCode = httpStatusCode,
            Errors = errors,
        };
    }

    /// <summary>
    /// INFO frame parser; delegates to the shared
    /// <see cref="WireFormat"/> implementation.
    /// </summary>
    internal static bool TryReadInfoFrame(
        ref MessagePackReader reader,
        out int number,
        out byte state,
        out byte @class,
        out int lineNumber,
        out string? procedure,
        out string? server,
        out string message)
        => WireFormat.TryReadInfoFrame(ref reader, out number, out state, out @class, out lineNumber, out procedure, out server, out message);

    // -- OutputParams population ------------------------------------------

    /// <summary>
    /// Parses an <see cref="FrameType.OutputParams"/> frame and populates
    /// <paramref name="parameters"/> with the returned values. Throws a
    /// protocol error on any other frame type.
    /// </summary>
    internal static void PopulateOutputParams(ReadOnlySequence<byte> msg, DbParamDef[]? parameters)
    {
        var r = new MessagePackReader(msg);
        var type = ReadFrameHeader(ref r);
        if (type != FrameType.OutputParams) throw GatewayDbException.FromProtocol($"Expected OutputParams frame, got {type}.");
        PopulateOutputParamsFromReader(ref r, parameters);
    }

    // -- NonQuery result parsing -------------------------------------------

    internal static int ReadNonQueryResponse(ReadOnlySequence<byte> msg, DbParamDef[]? parameters)
    {
        var r = new MessagePackReader(msg);
        var type = ReadFrameHeader(ref r);
        if (type != FrameType.NonQueryResult) throw GatewayDbException.FromProtocol($"Expected NonQueryResult frame, got {type}.");
        // The array header length is not checked. Row count and output parameters are read
        // positionally.
        _ = r.ReadArrayHeader();
        var rowsAffected = r.ReadInt32();
        PopulateOutputParamsFromReader(ref r, parameters);
        return rowsAffected;
    }

    // -- Scalar result parsing ---------------------------------------------

    /// <summary>
    /// Decodes one MessagePack value into a CLR object, given a type-code
    /// namespace and a code within that namespace. The default behaviour
    /// is <see cref="ReadValueForNamespace"/>; callers can pass a per-call
    /// decoder to <see cref="ReadScalarResponse"/> instead.
    /// </summary>
    internal delegate object? ValueDecoder(ref MessagePackReader reader, TypeNamespace ns, int code);

    internal static object? ReadScalarResponse(
        ReadOnlySequence<byte> msg,
        DbParamDef[]? parameters,
        ValueDecoder? decoder = null)
    {
        var r = new MessagePackReader(msg);
        var type = ReadFrameHeader(ref r);
        if (type != FrameType.ScalarResult) throw GatewayDbException.FromProtocol($"Expected ScalarResult frame, got {type}.");
        _ = r.ReadArrayHeader();
        // Namespace and code together pick the decoder, since the same code means different types
        // in different namespaces.
        var (ns, code) = ReadTypeCode(ref r);
        // TypeCode -1 in the unspecified namespace marks "no result": return
        // C# null without invoking the value decoder.
        if (ns == TypeNamespace.Generic && code == -1)
        {
            // The "no result" marker still has a value slot on the wire. Skip it so the reader
            // sits on the output-parameter array; without this the placeholder would be parsed as
            // the output list.
            r.Skip();
            PopulateOutputParamsFromReader(ref r, parameters);
            return null;
        }
        // A caller-supplied decoder replaces only the scalar decode. Output parameters below
        // always go through ReadValueForNamespace.
        object? value = (decoder ?? ReadValueForNamespace)(ref r, ns, code);
        PopulateOutputParamsFromReader(ref r, parameters);
        // A decoded null becomes DBNull.Value, so a SQL NULL scalar and the "no result" case above
        // (plain C# null) stay distinguishable to the caller.
        return value ?? DBNull.Value;
    }

    // -- OutputParams shared parser -----------------------------------------

    /// <summary>
    /// Shared OutputParams payload parser. Walks the
    /// <c>[(name, type_code, value), ...]</c> array and writes every
    /// parameter's round-trip value into <paramref name="parameters"/> by
    /// case-insensitive name match. Called by
    /// <see cref="ReadNonQueryResponse"/>, <see cref="ReadScalarResponse"/>
    /// and <see cref="PopulateOutputParams"/>.
    /// </summary>
    private static void PopulateOutputParamsFromReader(ref MessagePackReader r, DbParamDef[]? parameters)
    {
        var outN = r.ReadArrayHeader();
        for (int i = 0; i < outN; i++)
        {
            var tupleSize = r.ReadArrayHeader();
            if (tupleSize < 3) throw GatewayDbException.FromProtocol($"Output parameter tuple is shorter than expected (got {tupleSize}, need 3).");
            var name = r.ReadString();
            var (ns, typeCode) = ReadTypeCode(ref r);
            // Output-param decode respects the per-namespace decoder.
            var value = ReadValueForNamespace(ref r, ns, typeCode);
            // Extra tuple fields are skipped only after the value is read, because the fields are
            // positional and the value is the third element.
            for (int j = 3; j < tupleSize; j++) r.Skip();
            // The tuple is still fully consumed when parameters is null, so the reader stays
            // aligned for whatever follows.
            if (parameters is not null)
            {
                var match = Array.Find(parameters, p =>
                    string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                // Names match case-insensitively and Array.Find takes the first match. A returned
                // name with no matching parameter is dropped, and if the frame repeats a name, the
                // later tuple's value wins. A null value is stored as DBNull.Value.
                if (match is not null) match.Value = value ?? DBNull.Value;
            }
        }
    }

    /// <summary>
    /// Dispatch a value-code read by <see cref="TypeNamespace"/>: SqliteNative
    /// takes the SQLite route, everything else takes the SqlDbType route via
    /// <see cref="ReadValue"/>. Used by the output-param decoder and as the
    /// default <see cref="ValueDecoder"/> the scalar-result reader falls back to.
    /// </summary>
    internal static object? ReadValueForNamespace(ref MessagePackReader r, TypeNamespace ns, int code)
        => ns == TypeNamespace.Sqlite
            ? ReadSqliteValue(ref r, code)
            : ReadValue(ref r, code);

    /// <summary>
    /// SQLite values ride as their raw MessagePack shape (integer, float64,
    /// binary blob); any other code is read as an ext-encoded value when the
    /// next token is an extension, otherwise as a string. Nil decodes to C# null.
    /// </summary>
    private static object? ReadSqliteValue(ref MessagePackReader r, int sqliteTypeCode)
    {
        // Nil is checked before the code dispatch, so every SQLite type code accepts NULL.
        if (r.TryReadNil()) return null;
        return sqliteTypeCode switch
        {
            1 => r.ReadInt64(),   // integer
            2 => r.ReadDouble(),  // real
            4 => r.ReadBytes() is { } bytes ? bytes.ToArray() : (byte[]?)null,  // blob
            _ => r.NextMessagePackType == MessagePackType.Extension ? ReadSqliteExt(ref r) : r.ReadString(),
        };
    }

    /// <summary>
    /// Reads one ext-class SQLite value and dispatches to the matching CLR
    /// type by ext type code.
    /// </summary>
    private static object ReadSqliteExt(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        // The payload is copied to an array because the WireFormat decoders and the Guid
        // constructor take byte arrays.
        var bytes = ext.Data.ToArray();
        return ext.TypeCode switch
        {
            WireFormat.ExtDecimal => WireFormat.DecodeDecimalExt(bytes),
            WireFormat.ExtGuid => new Guid(bytes),
            WireFormat.ExtDateTime => WireFormat.DecodeDateTime(bytes),
            WireFormat.ExtDateTimeOffset => WireFormat.DecodeDateTimeOffset(bytes),
            WireFormat.ExtTimeSpan => new TimeSpan(BinaryPrimitives.ReadInt64LittleEndian(bytes)),
            _ => throw GatewayDbException.FromProtocol($"Unknown ext type code {ext.TypeCode} in value."),
        };
    }

    // -- Value reading -----------------------------------------------------

    internal static object? ReadValue(ref MessagePackReader r, int sqlDbType)
    {
        // Nil is accepted for every type code before dispatch, so a NULL column never reaches a
        // typed reader.
        if (r.TryReadNil()) return null;
        return (SqlDbType)sqlDbType switch
        {
            SqlDbType.Bit                   => r.ReadBoolean(),
            SqlDbType.TinyInt               => r.ReadByte(),
            SqlDbType.SmallInt              => r.ReadInt16(),
            SqlDbType.Int                   => r.ReadInt32(),
            SqlDbType.BigInt                => r.ReadInt64(),
            SqlDbType.Real                  => r.ReadSingle(),
            SqlDbType.Float                 => r.ReadDouble(),
            // String-shaped types (char / varchar / text families and XML)
            // are carried as MessagePack strings.
            SqlDbType.Char or SqlDbType.NChar or SqlDbType.VarChar or
            SqlDbType.NVarChar or SqlDbType.Text or SqlDbType.NText or
            SqlDbType.Xml                   => r.ReadString(),
            // Byte-array types (binary, varbinary, image, timestamp) are
            // carried as MessagePack binary.
            SqlDbType.Binary or SqlDbType.VarBinary or
            SqlDbType.Image or SqlDbType.Timestamp
                                            => r.ReadBytes() is { } sBytes ? sBytes.ToArray() : (byte[]?)null,
            SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney => ReadDecimal(ref r),
            SqlDbType.UniqueIdentifier      => ReadGuid(ref r),
            // Date/time types ride as ext 0x03 (DateTime ticks + Kind).
            SqlDbType.DateTime or SqlDbType.SmallDateTime or
            SqlDbType.Date or SqlDbType.DateTime2
                                            => ReadDateTime(ref r),
            SqlDbType.DateTimeOffset        => ReadDateTimeOffset(ref r),
            // TimeSpan rides as msgpack ext 0x05.
            SqlDbType.Time                  => ReadTimeSpan(ref r),
            // sql_variant: array-of-2 of [type_code, value]; the value's
            // wire shape is determined by the type_code via the same
            // dispatch ReadValue uses recursively.
            SqlDbType.Variant               => ReadVariant(ref r),
            // Any other type code falls back to reading a string.
            _ => r.ReadString(),
        };
    }

    /// <summary>
    /// sql_variant reader. Wire shape: <c>[type_code_int32,
    /// encoded_value]</c>. The inner type code is decoded as an Int32
    /// SqlDbType and recursively dispatched through
    /// <see cref="ReadValue"/> — the same value reader the top-level
    /// columns use.
    /// </summary>
    private static object? ReadVariant(ref MessagePackReader r)
    {
        var arrCount = r.ReadArrayHeader();  // 2 — type_code + value
        var innerTypeCode = r.ReadInt32();
        // A Variant inner type is rejected so a value cannot recurse through ReadVariant.
        if (innerTypeCode == (int)SqlDbType.Variant)
            throw GatewayDbException.FromProtocol("sql_variant value declares Variant as its inner type; nested variants are not valid.");
        return ReadValue(ref r, innerTypeCode);
    }

    // -- Typed wire helpers ------------------------------------------------

    /// <summary>
    /// Decimal / Guid / DateTime / DateTimeOffset / TimeSpan encoding goes
    /// through the shared <c>WireFormat</c> implementations so the client
    /// and the agent use the same bit layout.
    /// </summary>
    private static void WriteDecimal(ref MessagePackWriter w, decimal value)
        => WireFormat.WriteDecimalString(ref w, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

    private static void WriteGuid(ref MessagePackWriter w, Guid value)
        => WireFormat.WriteGuid(ref w, value);

    private static void WriteDateTime(ref MessagePackWriter w, DateTime value)
        => WireFormat.WriteDateTime(ref w, value);

    private static void WriteDateTimeOffset(ref MessagePackWriter w, DateTimeOffset value)
        => WireFormat.WriteDateTimeOffset(ref w, value);

    private static void WriteTimeSpan(ref MessagePackWriter w, TimeSpan value)
        => WireFormat.WriteTimeSpan(ref w, value);

    /// <summary>
    /// Validates the ext type code before the typed body decoder reads
    /// anything from the payload; a mismatch surfaces as an
    /// <see cref="InvalidCastException"/>.
    /// </summary>
    private static void CheckExtTypeCode(in ExtensionResult ext, sbyte expectedType)
    {
        // A type-code mismatch raises InvalidCastException, not a protocol error, so callers can
        // tell a wrong-type read apart from a corrupt payload.
        if (ext.TypeCode != expectedType)
        {
            throw new InvalidCastException(
                $"Expected MessagePack ext type {expectedType}, got {ext.TypeCode}.");
        }
    }

    /// <summary>
    /// Validates the declared ext payload length against the per-type
    /// size — 16 for Guid, 9 for DateTime, 10 for DateTimeOffset, 8 for the
    /// TimeSpan ticks body. Mismatch surfaces a protocol error before the
    /// payload is decoded.
    /// </summary>
    private static void CheckExtLength(in ExtensionResult ext, int expected)
    {
        // The length is checked before decoding, so the WireFormat readers never see a short or
        // long body.
        if (ext.Data.Length != expected)
        {
            throw GatewayDbException.FromProtocol(
                $"Ext type {ext.TypeCode} payload size mismatch (got {ext.Data.Length}, expected {expected}).");
        }
    }

    // Decimal values ride as ext 0x01: either the 16-byte bit form or an
    // invariant decimal string.
    internal static decimal ReadDecimal(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtDecimal);
        try
        {
            // The decode accepts both the 16-byte bit form and the string form. Each failure type
            // is mapped to its own protocol message below.
            return WireFormat.DecodeDecimalExtResult(ext.Data);
        }
        catch (ArgumentException ex)
        {
            // The bit pattern isn't a valid System.Decimal.
            throw GatewayDbException.FromProtocol("Decimal payload has invalid bit pattern.", ex);
        }
        catch (FormatException ex)
        {
            // The string form didn't parse as a decimal.
            throw GatewayDbException.FromProtocol(
                $"Decimal payload (length {ext.Data.Length}) is neither 16-byte bit form nor a parseable decimal string.",
                ex);
        }
    }

    /// <summary>
    /// Reads a decimal ext value as <c>double</c>. Shares the 16-byte bit
    /// decode with <see cref="ReadDecimal"/>; any other length is parsed as
    /// a UTF-8 decimal string.
    /// </summary>
    internal static double ReadDecimalAsDouble(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtDecimal);
        // Only exactly 16 bytes is treated as the bit form; any other length, including 0, goes to
        // string parsing.
        if (ext.Data.Length == 16)
        {
            try { return (double)WireFormat.DecodeDecimalExtResult(ext.Data); }
            catch (ArgumentException ex)
            {
                throw GatewayDbException.FromProtocol("Decimal payload has invalid bit pattern.", ex);
            }
        }
        // Decimal string fallback path — bytes are an ASCII decimal string.
        var str = ext.Data.IsSingleSegment
            ? System.Text.Encoding.UTF8.GetString(ext.Data.FirstSpan)
            : System.Text.Encoding.UTF8.GetString(ext.Data.ToArray());
        try
        {
            // Invariant culture makes "1.5" parse the same on any locale, and NumberStyles.Float
            // allows an exponent form such as "1E3".
            return double.Parse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException ex)
        {
            throw GatewayDbException.FromProtocol(
                $"Decimal payload (length {ext.Data.Length}) is neither 16-byte bit form nor a parseable decimal string.",
                ex);
        }
    }

    // Guid / DateTime / DateTimeOffset / TimeSpan decode helpers route
    // through the shared WireFormat after validating type code and length.
    internal static Guid ReadGuid(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtGuid);
        CheckExtLength(in ext, 16);
        try
        {
            // Type code and length are already checked, so a failure here only concerns the
            // payload content.
            return WireFormat.ReadGuid(in ext);
        }
        catch (InvalidOperationException ex)
        {
            throw GatewayDbException.FromProtocol("Malformed Guid ext value.", ex);
        }
    }

    internal static DateTime ReadDateTime(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtDateTime);
        CheckExtLength(in ext, 9);
        try
        {
            return WireFormat.ReadDateTime(in ext);
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        {
            throw GatewayDbException.FromProtocol("Malformed DateTime ext value.", ex);
        }
    }

    internal static DateTimeOffset ReadDateTimeOffset(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtDateTimeOffset);
        CheckExtLength(in ext, 10);
        try
        {
            return WireFormat.ReadDateTimeOffset(in ext);
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        {
            throw GatewayDbException.FromProtocol("Malformed DateTimeOffset ext value.", ex);
        }
    }

    /// <summary>
    /// TimeSpan rides as the msgpack ext 0x05 type with an 8-byte ticks body.
    /// </summary>
    internal static TimeSpan ReadTimeSpan(ref MessagePackReader r)
    {
        var ext = r.ReadExtensionFormat();
        CheckExtTypeCode(in ext, WireFormat.ExtTimeSpan);
        CheckExtLength(in ext, 8);
        try
        {
            return WireFormat.ReadTimeSpan(in ext);
        }
        catch (InvalidOperationException ex)
        {
            throw GatewayDbException.FromProtocol("Malformed TimeSpan ext value.", ex);
        }
    }
}
