/*
 * Reads SQL Server result rows whose column values arrive MessagePack-encoded, and exposes them
 * through the DbDataReader API. The typed getters share one sequence: get a reader for the column,
 * reject NULL, check the column's type namespace and SqlDbType against the getter's allow-list,
 * then decode through CastRead, which turns MessagePack decode failures into InvalidCastException.
 * Binary and text access (GetBytes, GetChars, GetStream, GetTextReader, byte[] values) goes
 * through the base reader's cached decoded value instead. Column metadata from the same _schema
 * entries is projected three ways: CLR type and type name, a DbColumn, and a schema DataTable. The
 * row state (_currentRow, _offsets, _isNull, _schema) is inherited from the base reader.
 */
using System.Buffers;
using System.Data;
using System.Data.Common;
using MessagePack;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

/// <summary>
/// <see cref="DbDataReader"/> for SQL Server rows streamed back from the gateway.
///
/// Implements every per-type GetX that is sound from the wire. Binary bytes round-trip exactly,
/// so GetBytes does chunked reads with dataOffset/bufferOffset/length validation.
/// The per-type getters throw SqlNullValueException on NULL.
/// GetStream / GetTextReader throw InvalidCastException on a non-binary/non-text column.
/// </summary>
public sealed class GatewaySqlDataReader : GatewayDbDataReaderBase
{
    /// <summary>
    /// Adds no state of its own; response, output parameter definitions, behavior, connection and
    /// the optional close callback all pass straight to the base reader.
    /// </summary>
    internal GatewaySqlDataReader(
        ExecuteReaderResponse response,
        DbParamDef[] outputParams,
        CommandBehavior behavior,
        GatewayDbConnectionBase connection,
        Action? onClose = null)
        : base(response, outputParams, behavior, connection, onClose)
    {
    }

    /// <summary>
    /// Untyped decode of one column. It starts a fresh MessagePack reader at the column's byte
    /// offset within the current row and lets MsgPack.ReadValue pick the decoding from the column's
    /// TypeCode.
    /// </summary>
    protected override object DecodeColumn(int ordinal)
    {
        // The namespace check runs before decoding, so a column from another type namespace fails
        // with InvalidCastException and its TypeCode is never read as a SqlDbType.
        RequireSqlServerNamespace(ordinal);
        var reader = new MessagePackReader(_currentRow.Slice(_offsets[ordinal]));
        try
        {
            return MsgPack.ReadValue(ref reader, _schema[ordinal].TypeCode);
        }
        catch (Exception ex) when (ex is MessagePackSerializationException or EndOfStreamException)
        {
            // The error reports the CLR type the column was expected to produce. For example, a
            // Money column named Price whose bytes do not decode yields "Cannot cast column
            // 'Price' (SqlDbType Money) to Decimal."
            var sqlType = (SqlDbType)_schema[ordinal].TypeCode;
            throw new InvalidCastException($"Cannot cast column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) to {SqlDbTypeToClrType(sqlType).Name}.", ex);
        }
    }

    /// <summary>
    /// Both members reinterpret the numeric TypeCode as a SqlDbType. The type name is the enum name
    /// as written, e.g. "NVarChar", unlike the lowercased name used in BuildDbColumn.
    /// </summary>
    protected override Type GetFieldTypeCore(int ordinal) => SqlDbTypeToClrType((SqlDbType)_schema[ordinal].TypeCode);
    protected override string GetDataTypeNameCore(int ordinal) => ((SqlDbType)_schema[ordinal].TypeCode).ToString();

    /// <summary>
    /// Copies one _schema entry into a DbColumn. Empty base server, catalog, schema and table names
    /// become null. An empty BaseColumnName falls back to the column's own Name, so an unaliased
    /// computed column still reports a base column name.
    /// </summary>
    protected override DbColumn BuildDbColumn(int ordinal)
    {
        var col = _schema[ordinal];
        var t = (SqlDbType)col.TypeCode;
        return new GatewaySqlColumn
        {
            ColumnName = col.Name,
            ColumnOrdinal = ordinal,
            DataType = SqlDbTypeToClrType(t),
            DataTypeName = t.ToString().ToLowerInvariant(),
            AllowDBNull = col.AllowDbNull,
            IsKey = col.IsKey,
            IsIdentity = col.IsIdentity,
            IsReadOnly = col.IsReadOnly,
            ColumnSize = col.ColumnSize,
            NumericPrecision = col.NumericPrecision,
            NumericScale = col.NumericScale,
            BaseTableName = string.IsNullOrEmpty(col.BaseTableName) ? null : col.BaseTableName,
            BaseColumnName = string.IsNullOrEmpty(col.BaseColumnName) ? col.Name : col.BaseColumnName,
            BaseSchemaName = string.IsNullOrEmpty(col.BaseSchemaName) ? null : col.BaseSchemaName,
            BaseCatalogName = string.IsNullOrEmpty(col.BaseCatalogName) ? null : col.BaseCatalogName,
            BaseServerName = string.IsNullOrEmpty(col.BaseServerName) ? null : col.BaseServerName,
            IsAliased = col.IsAliased,
            IsExpression = col.IsExpression,
            IsHidden = col.IsHidden,
            IsLong = col.IsLong,
            IsUnique = col.IsUnique,
            IsAutoIncrement = col.IsAutoIncrement,
        };
    }

    /// <summary>
    /// Builds the schema table that GetSchemaTable-style callers read. Column order here must match
    /// the order of values in each row array below, because DataRowCollection.Add assigns values by
    /// position.
    /// </summary>
    protected override DataTable BuildSchemaTable()
    {
        var t = new DataTable("SchemaTable");
        t.Columns.Add("ColumnName", typeof(string));
        t.Columns.Add("ColumnOrdinal", typeof(int));
        t.Columns.Add("ColumnSize", typeof(int));
        t.Columns.Add("NumericPrecision", typeof(int));
        t.Columns.Add("NumericScale", typeof(int));
        t.Columns.Add("IsUnique", typeof(bool));
        t.Columns.Add("IsKey", typeof(bool));
        t.Columns.Add("BaseServerName", typeof(string));
        t.Columns.Add("BaseCatalogName", typeof(string));
        t.Columns.Add("BaseColumnName", typeof(string));
        t.Columns.Add("BaseSchemaName", typeof(string));
        t.Columns.Add("BaseTableName", typeof(string));
        t.Columns.Add("DataType", typeof(Type));
        t.Columns.Add("AllowDBNull", typeof(bool));
        // ProviderType holds the raw numeric TypeCode, i.e. the SqlDbType value, not a CLR type.
        t.Columns.Add("ProviderType", typeof(int));
        t.Columns.Add("IsAliased", typeof(bool));
        t.Columns.Add("IsExpression", typeof(bool));
        t.Columns.Add("IsIdentity", typeof(bool));
        t.Columns.Add("IsAutoIncrement", typeof(bool));
        t.Columns.Add("IsRowVersion", typeof(bool));
        t.Columns.Add("IsHidden", typeof(bool));
        t.Columns.Add("IsLong", typeof(bool));
        t.Columns.Add("IsReadOnly", typeof(bool));

        // Produces one row per result column, in ordinal order. Unlike BuildDbColumn, empty base
        // server, catalog, schema and table names are stored as they come, without conversion to
        // null.
        for (int i = 0; i < _schema.Length; i++)
        {
            var col = _schema[i];
            // Same fallback as in BuildDbColumn: when no base column name was sent, the result
            // column name is used.
            var name = string.IsNullOrEmpty(col.BaseColumnName) ? col.Name : col.BaseColumnName;
            t.Rows.Add(new object?[]
            {
                col.Name,
                i,
                col.ColumnSize,
                col.NumericPrecision,
                col.NumericScale,
                NullableBoolCell(col.IsUnique),
                NullableBoolCell(col.IsKey),
                col.BaseServerName,
                col.BaseCatalogName,
                name,
                col.BaseSchemaName,
                col.BaseTableName,
                SqlDbTypeToClrType((SqlDbType)col.TypeCode),
                NullableBoolCell(col.AllowDbNull),
                col.TypeCode,
                NullableBoolCell(col.IsAliased),
                NullableBoolCell(col.IsExpression),
                NullableBoolCell(col.IsIdentity),
                NullableBoolCell(col.IsAutoIncrement),
                NullableBoolCell(col.IsRowVersion),
                NullableBoolCell(col.IsHidden),
                NullableBoolCell(col.IsLong),
                NullableBoolCell(col.IsReadOnly),
            });
        }

        return t;
    }

    /// <summary>
    /// SqlClient throws SqlNullValueException for the per-type getters on a NULL column.
    /// </summary>
    private void ThrowIfNull(int ordinal)
    {
        if (_isNull[ordinal]) throw new System.Data.SqlTypes.SqlNullValueException();
    }

    /// <summary>
    /// Throws InvalidCastException if the column is not in the SqlServer type namespace.
    /// </summary>
    private void RequireSqlServerNamespace(int ordinal)
    {
        // Every typed getter and the stream, text and chunked readers call this before reading
        // TypeCode, because TypeCode is only meaningful as a SqlDbType inside the SqlServer
        // namespace.
        if (_schema[ordinal].Namespace != TypeNamespace.SqlServer)
            throw new InvalidCastException(
                $"Column '{_schema[ordinal].Name}' has type namespace {_schema[ordinal].Namespace}; this reader only handles SqlServer.");
    }

    /// <summary>
    /// Strict per-getter column-type enforcement: the column must be exactly the expected SqlDbType.
    /// </summary>
    private void EnforceColumnType(int ordinal, SqlDbType expected, string getterTypeName)
    {
        // Checks the namespace first, so a foreign-namespace column gets the namespace message
        // rather than a misleading SqlDbType name.
        RequireSqlServerNamespace(ordinal);
        var actual = (SqlDbType)_schema[ordinal].TypeCode;
        if (actual != expected)
            throw new InvalidCastException(
                $"Column '{_schema[ordinal].Name}' (SqlDbType {actual}) cannot be read as {getterTypeName}.");
    }

    // Unused slots default to -1, which matches no SqlDbType.
    private void EnforceColumnTypeAny(int ordinal, string getterTypeName, SqlDbType a, SqlDbType b, SqlDbType c = (SqlDbType)(-1), SqlDbType d = (SqlDbType)(-1), SqlDbType e = (SqlDbType)(-1), SqlDbType f = (SqlDbType)(-1), SqlDbType g = (SqlDbType)(-1))
    {
        // GetInt32, for instance, passes SmallInt, Int and BigInt as a, b and c. Slots d to g stay
        // at -1 and never equal a real column's type.
        RequireSqlServerNamespace(ordinal);
        var actual = (SqlDbType)_schema[ordinal].TypeCode;
        if (actual == a || actual == b || actual == c || actual == d || actual == e || actual == f || actual == g) return;
        throw new InvalidCastException(
            $"Column '{_schema[ordinal].Name}' (SqlDbType {actual}) cannot be read as {getterTypeName}.");
    }

    // ------------------------------------------------------------------
    // GatewayDbDataReaderBase implementation: per-getter strict type enforcement and dispatch.
    // ------------------------------------------------------------------

    public override bool GetBoolean(int ordinal)
    {
        // Every typed getter calls ReaderAt before ThrowIfNull and the type check. The reader r is
        // then handed by ref to CastRead, which runs the decode delegate on it.
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnType(ordinal, SqlDbType.Bit, nameof(Boolean));
        // Strict: Bit only.
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadBoolean());
    }

    /// <summary>
    /// TinyInt only; SmallInt and wider columns are rejected rather than narrowed.
    /// </summary>
    public override byte GetByte(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnType(ordinal, SqlDbType.TinyInt, nameof(Byte));
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadByte());
    }

    /// <summary>
    /// Accepts all three signed integer widths. Whether a stored value fits in Int16 is left to
    /// MessagePackReader.ReadInt16.
    /// </summary>
    public override short GetInt16(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(Int16), SqlDbType.SmallInt, SqlDbType.Int, SqlDbType.BigInt);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadInt16());
    }

    public override int GetInt32(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(Int32), SqlDbType.SmallInt, SqlDbType.Int, SqlDbType.BigInt);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadInt32());
    }

    public override long GetInt64(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(Int64), SqlDbType.SmallInt, SqlDbType.Int, SqlDbType.BigInt);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadInt64());
    }

    /// <summary>
    /// Order matters here. The Decimal, Money and SmallMoney branch runs before EnforceColumnType,
    /// which only admits Real, so those three types reach the double decoder instead of being
    /// rejected.
    /// </summary>
    public override float GetFloat(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        RequireSqlServerNamespace(ordinal);
        var actual = (SqlDbType)_schema[ordinal].TypeCode;
        // Real is a Single; Decimal/Money/SmallMoney narrow into a float lossily but are
        // accepted here. Every other type is rejected below.
        if (actual is SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney)
            return (float)CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadDecimalAsDouble(ref x));
        // Any type other than Real and the three decimal-family types throws InvalidCastException
        // here. Float (double) columns are not accepted by GetFloat.
        EnforceColumnType(ordinal, SqlDbType.Real, nameof(Single));
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadSingle());
    }

    /// <summary>
    /// Accepts Real and Float as native floating types. Decimal, Money and SmallMoney are decoded
    /// to double through MsgPack.ReadDecimalAsDouble, so precision beyond a double's range of
    /// digits is lost.
    /// </summary>
    public override double GetDouble(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        RequireSqlServerNamespace(ordinal);
        var actual = (SqlDbType)_schema[ordinal].TypeCode;
        if (actual is SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney)
            return CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadDecimalAsDouble(ref x));
        EnforceColumnTypeAny(ordinal, nameof(Double), SqlDbType.Real, SqlDbType.Float);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadDouble());
    }

    /// <summary>
    /// Accepts the seven text types including Xml, whose value is returned as its string form.
    /// </summary>
    public override string GetString(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(String), SqlDbType.NVarChar, SqlDbType.NChar, SqlDbType.NText, SqlDbType.VarChar, SqlDbType.Char, SqlDbType.Text, SqlDbType.Xml);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadString());
    }

    public override Guid GetGuid(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnType(ordinal, SqlDbType.UniqueIdentifier, nameof(Guid));
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadGuid(ref x));
    }

    /// <summary>
    /// Money and SmallMoney share the decimal wire decoding with Decimal.
    /// </summary>
    public override decimal GetDecimal(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(Decimal), SqlDbType.Decimal, SqlDbType.Money, SqlDbType.SmallMoney);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadDecimal(ref x));
    }

    /// <summary>
    /// The four date-bearing types all come back as DateTime. DateTimeOffset and Time columns are
    /// not in this list; GetFieldValue reads those.
    /// </summary>
    public override DateTime GetDateTime(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(DateTime), SqlDbType.DateTime, SqlDbType.DateTime2, SqlDbType.SmallDateTime, SqlDbType.Date);
        return CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadDateTime(ref x));
    }

    /// <summary>
    /// Xml is not accepted here, unlike GetString. Only the first UTF-16 unit is returned: "abc"
    /// yields 'a'. An empty string throws because it has no first character.
    /// </summary>
    public override char GetChar(int ordinal)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        EnforceColumnTypeAny(ordinal, nameof(Char), SqlDbType.NVarChar, SqlDbType.NChar, SqlDbType.NText, SqlDbType.VarChar, SqlDbType.Char, SqlDbType.Text);
        var s = CastRead(ordinal, ref r, static (ref MessagePackReader x) => x.ReadString());
        if (s.Length == 0) throw new InvalidCastException("Column '" + _schema[ordinal].Name + "' is an empty string; cannot read as Char.");
        return s[0];
    }

    /// <summary>
    /// Resolution order: first a few cross-type conversions read raw without the per-getter
    /// allow-lists, then dispatch to the matching typed getter, then special reads for
    /// DateTimeOffset, TimeSpan, byte[], Stream and TextReader, and finally the base implementation
    /// for any other T.
    /// </summary>
    public override T GetFieldValue<T>(int ordinal)
    {
        ThrowIfNoCurrentRow();
        RequireSqlServerNamespace(ordinal);
        var t = typeof(T);
        var sqlType = (SqlDbType)_schema[ordinal].TypeCode;

        // Int widening: SmallInt/Int -> long, SmallInt -> int.
        if (t == typeof(long) && sqlType is SqlDbType.Int or SqlDbType.SmallInt)
            return (T)(object)ReadRawWithCast(ordinal, static (ref MessagePackReader x) => x.ReadInt64());
        if (t == typeof(int) && sqlType == SqlDbType.SmallInt)
            return (T)(object)ReadRawWithCast(ordinal, static (ref MessagePackReader x) => x.ReadInt32());
        // Float fallbacks: Double <- Real widening, Single/Double <- Decimal/Money/SmallMoney.
        if (t == typeof(double) && sqlType == SqlDbType.Real)
            return (T)(object)ReadRawWithCast(ordinal, static (ref MessagePackReader x) => x.ReadDouble());
        // Requesting float from a Money column, for example, decodes the value as a double and
        // then narrows it to float, matching what GetFloat does for the same column.
        if (t == typeof(float) && sqlType is SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney)
            return (T)(object)(float)ReadRawWithCast(ordinal, static (ref MessagePackReader x) => MsgPack.ReadDecimalAsDouble(ref x));
        if (t == typeof(double) && sqlType is SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney)
            return (T)(object)ReadRawWithCast(ordinal, static (ref MessagePackReader x) => MsgPack.ReadDecimalAsDouble(ref x));

        if (t == typeof(bool)) return (T)(object)GetBoolean(ordinal);
        if (t == typeof(byte)) return (T)(object)GetByte(ordinal);
        if (t == typeof(short)) return (T)(object)GetInt16(ordinal);
        if (t == typeof(int)) return (T)(object)GetInt32(ordinal);
        if (t == typeof(long)) return (T)(object)GetInt64(ordinal);
        if (t == typeof(float)) return (T)(object)GetFloat(ordinal);
        if (t == typeof(double)) return (T)(object)GetDouble(ordinal);
        if (t == typeof(decimal)) return (T)(object)GetDecimal(ordinal);
        if (t == typeof(string)) return (T)(object)GetString(ordinal);
        if (t == typeof(char)) return (T)(object)GetChar(ordinal);
        if (t == typeof(Guid)) return (T)(object)GetGuid(ordinal);
        if (t == typeof(DateTime)) return (T)(object)GetDateTime(ordinal);
        // DateTimeOffset and TimeSpan have no GetX method.
        if (t == typeof(DateTimeOffset))
        {
            var r = ReaderAt(ordinal);
            ThrowIfNull(ordinal);
            return (T)(object)CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadDateTimeOffset(ref x));
        }
        if (t == typeof(TimeSpan))
        {
            var r = ReaderAt(ordinal);
            ThrowIfNull(ordinal);
            return (T)(object)CastRead(ordinal, ref r, static (ref MessagePackReader x) => MsgPack.ReadTimeSpan(ref x));
        }
        // A byte[] is returned only when the base cache holds a byte array for this column. Text
        // or numeric columns fall through to the InvalidCastException.
        if (t == typeof(byte[]))
        {
            ThrowIfNoCurrentRow();
            EnsureSequentialAccess(ordinal);
            ThrowIfNull(ordinal);
            if (GetCachedValue(ordinal) is byte[] bytes) return (T)(object)bytes;
            throw new InvalidCastException($"Cannot cast column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) to byte[].");
        }
        // Through GetFieldValue a NULL column throws SqlNullValueException, whereas calling
        // GetStream or GetTextReader directly on NULL returns an empty stream or reader.
        if (t == typeof(Stream))
        {
            ThrowIfNull(ordinal);
            return (T)(object)GetStream(ordinal);
        }
        if (t == typeof(TextReader))
        {
            ThrowIfNull(ordinal);
            return (T)(object)GetTextReader(ordinal);
        }

        return base.GetFieldValue<T>(ordinal);
    }

    /// <summary>
    /// The type check runs before the NULL check, so a NULL column of a non-binary type still
    /// throws InvalidCastException rather than returning an empty stream. The stream wraps the
    /// cached array read-only.
    /// </summary>
    public override Stream GetStream(int ordinal)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        RequireSqlServerNamespace(ordinal);
        var sqlType = (SqlDbType)_schema[ordinal].TypeCode;
        if (sqlType is not (SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp))
            throw new InvalidCastException($"Column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) cannot be read as Stream.");
        // SqlClient parity: GetStream on a NULL column succeeds and yields an empty stream.
        if (_isNull[ordinal]) return new MemoryStream(Array.Empty<byte>(), writable: false);
        if (GetCachedValue(ordinal) is byte[] bytes) return new MemoryStream(bytes, writable: false);
        throw new InvalidCastException($"Cannot cast column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) to Stream.");
    }

    /// <summary>
    /// Same ordering as GetStream. A NULL text column gives an empty StringReader, while a NULL Int
    /// column throws InvalidCastException.
    /// </summary>
    public override TextReader GetTextReader(int ordinal)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        RequireSqlServerNamespace(ordinal);
        var sqlType = (SqlDbType)_schema[ordinal].TypeCode;
        if (sqlType is not (SqlDbType.NVarChar or SqlDbType.NChar or SqlDbType.NText or SqlDbType.VarChar or SqlDbType.Char or SqlDbType.Text or SqlDbType.Xml))
            throw new InvalidCastException($"Column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) cannot be read as TextReader.");
        // SqlClient parity: GetTextReader on a NULL column succeeds and yields an empty reader.
        if (_isNull[ordinal]) return new StringReader(string.Empty);
        if (GetCachedValue(ordinal) is string s) return new StringReader(s);
        throw new InvalidCastException($"Cannot cast column '{_schema[ordinal].Name}' (SqlDbType {sqlType}) to TextReader.");
    }

    // ------------------------------------------------------------------
    // Value reads: wire decode errors surface as InvalidCastException
    // ------------------------------------------------------------------

    // Raw read of the column without a getter's type allow-list.
    private T ReadRawWithCast<T>(int ordinal, MsgPackReadFn<T> read)
    {
        var r = ReaderAt(ordinal);
        ThrowIfNull(ordinal);
        return CastRead(ordinal, ref r, read);
    }

    /// <summary>
    /// Only MessagePack serialization and end-of-stream failures are wrapped. Any other exception
    /// from the delegate propagates unchanged. The reader is passed by ref so the delegate advances
    /// the caller's reader.
    /// </summary>
    private T CastRead<T>(int ordinal, ref MessagePackReader r, MsgPackReadFn<T> read)
    {
        try { return read(ref r); }
        catch (Exception ex) when (ex is MessagePackSerializationException or EndOfStreamException)
        {
            throw new InvalidCastException($"Cannot cast column '{_schema[ordinal].Name}' (SqlDbType {(SqlDbType)_schema[ordinal].TypeCode}) to {typeof(T).Name}.", ex);
        }
    }

    /// <summary>
    /// A custom delegate is needed because MessagePackReader is a ref struct taken by ref, which
    /// Func&lt;&gt; cannot express. The lambdas passed in are static, so they capture nothing.
    /// </summary>
    private delegate T MsgPackReadFn<T>(ref MessagePackReader r);

    // ------------------------------------------------------------------
    // GetBytes / GetChars (chunked reads)
    // ------------------------------------------------------------------

    // A null buffer returns the full value length; otherwise the number of bytes copied.
    // Negative offsets/length or a range beyond the buffer throw ArgumentOutOfRangeException.
    // dataOffset at or past the end: 0. NULL column: InvalidCastException.
    public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        RequireSqlServerNamespace(ordinal);
        if (_isNull[ordinal])
            throw new InvalidCastException("Column '" + _schema[ordinal].Name + "' is NULL.");
        // The value comes from the base reader's cache, so repeated chunked calls on the same
        // column do not decode the bytes again.
        if (GetCachedValue(ordinal) is not byte[] value)
            throw new InvalidCastException("Column '" + _schema[ordinal].Name + "' is not a byte array; GetBytes is only valid for binary columns.");
        // SqlClient parity: null buffer reports the full value length; otherwise the number of
        // bytes that were actually copied into the destination buffer.
        if (buffer is null) return value.Length;
        if (dataOffset < 0) throw new ArgumentOutOfRangeException(nameof(dataOffset), "dataOffset must be non-negative.");
        // bufferOffset equal to buffer.Length is allowed; it then passes the next check only when
        // length is 0.
        if (bufferOffset < 0 || bufferOffset > buffer.Length) throw new ArgumentOutOfRangeException(nameof(bufferOffset), "bufferOffset must be within the destination buffer.");
        if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "length must be non-negative.");
        if (length > buffer.Length - bufferOffset) throw new ArgumentOutOfRangeException(nameof(length), "bufferOffset + length exceeds the destination buffer.");
        // After this check dataOffset is below value.Length, which is at most int.MaxValue, so the
        // int casts below cannot overflow. Example: a 10-byte value read at dataOffset 10 returns
        // 0.
        if (dataOffset >= value.Length) return 0L;
        int available = value.Length - (int)dataOffset;
        // Copies whichever is smaller, the request or the remainder. With a 10-byte value,
        // dataOffset 8 and length 5, available is 2, so 2 bytes are copied and 2 is returned.
        int toCopy = Math.Min(length, available);
        // Reached only when length is 0, since available is positive here.
        if (toCopy <= 0) return 0L;
        Buffer.BlockCopy(value, (int)dataOffset, buffer, bufferOffset, toCopy);
        return toCopy;
    }

    // Mirror of GetBytes for char columns; operates on UTF-16 char positions.
    public override long GetChars(int ordinal, long dataOffset, char[]? buffer, int bufferOffset, int length)
    {
        ThrowIfNoCurrentRow();
        EnsureSequentialAccess(ordinal);
        RequireSqlServerNamespace(ordinal);
        if (_isNull[ordinal])
            throw new InvalidCastException("Column '" + _schema[ordinal].Name + "' is NULL.");
        // Only string values from the cache qualify, which limits GetChars to the text types. A
        // binary column ends here even though GetBytes would accept it.
        if (GetCachedValue(ordinal) is not string value)
            throw new InvalidCastException("Column '" + _schema[ordinal].Name + "' is not a string; GetChars is only valid for text columns.");
        // SqlClient parity: null buffer reports the full value length.
        if (buffer is null) return value.Length;
        if (dataOffset < 0) throw new ArgumentOutOfRangeException(nameof(dataOffset), "dataOffset must be non-negative.");
        if (bufferOffset < 0 || bufferOffset > buffer.Length) throw new ArgumentOutOfRangeException(nameof(bufferOffset), "bufferOffset must be within the destination buffer.");
        if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "length must be non-negative.");
        if (length > buffer.Length - bufferOffset) throw new ArgumentOutOfRangeException(nameof(length), "bufferOffset + length exceeds the destination buffer.");
        // Same bounds logic as GetBytes. With a 6-character string, dataOffset 4 and length 10,
        // available is 2, so 2 chars are copied.
        if (dataOffset >= value.Length) return 0L;
        int available = value.Length - (int)dataOffset;
        int toCopy = Math.Min(length, available);
        if (toCopy <= 0) return 0L;
        value.AsSpan((int)dataOffset, toCopy).CopyTo(buffer.AsSpan(bufferOffset, toCopy));
        return toCopy;
    }

    /// <summary>
    /// Single mapping from SqlDbType to the CLR type used by errors, GetFieldType,
    /// DbColumn.DataType and the schema table. Types not listed, such as Variant or Udt, report
    /// object.
    /// </summary>
    private static Type SqlDbTypeToClrType(SqlDbType t) => t switch
    {
        SqlDbType.Bit => typeof(bool),
        SqlDbType.TinyInt => typeof(byte),
        SqlDbType.SmallInt => typeof(short),
        SqlDbType.Int => typeof(int),
        SqlDbType.BigInt => typeof(long),
        SqlDbType.Real => typeof(float),
        SqlDbType.Float => typeof(double),
        SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney => typeof(decimal),
        SqlDbType.Char or SqlDbType.NChar or SqlDbType.NText or SqlDbType.NVarChar or SqlDbType.Text or SqlDbType.VarChar or SqlDbType.Xml => typeof(string),
        SqlDbType.Binary or SqlDbType.Image or SqlDbType.Timestamp or SqlDbType.VarBinary => typeof(byte[]),
        SqlDbType.UniqueIdentifier => typeof(Guid),
        SqlDbType.DateTime or SqlDbType.SmallDateTime or SqlDbType.Date or SqlDbType.DateTime2 => typeof(DateTime),
        SqlDbType.DateTimeOffset => typeof(DateTimeOffset),
        SqlDbType.Time => typeof(TimeSpan),
        _ => typeof(object),
    };

    /// <summary>
    /// <see cref="DbColumn"/> whose properties have public setters.
    /// </summary>
    private sealed class GatewaySqlColumn : DbColumn
    {
        public new string? ColumnName { get => base.ColumnName; set => base.ColumnName = value; }
        public new int? ColumnOrdinal { get => base.ColumnOrdinal; set => base.ColumnOrdinal = value; }
        public new Type? DataType { get => base.DataType; set => base.DataType = value; }
        public new string? DataTypeName { get => base.DataTypeName; set => base.DataTypeName = value; }
        public new bool? AllowDBNull { get => base.AllowDBNull; set => base.AllowDBNull = value; }
        public new bool? IsKey { get => base.IsKey; set => base.IsKey = value; }
        public new bool? IsIdentity { get => base.IsIdentity; set => base.IsIdentity = value; }
        public new bool? IsReadOnly { get => base.IsReadOnly; set => base.IsReadOnly = value; }
        public new int? ColumnSize { get => base.ColumnSize; set => base.ColumnSize = value; }
        public new int? NumericPrecision { get => base.NumericPrecision; set => base.NumericPrecision = value; }
        public new int? NumericScale { get => base.NumericScale; set => base.NumericScale = value; }
        public new string? BaseTableName { get => base.BaseTableName; set => base.BaseTableName = value; }
        public new string? BaseColumnName { get => base.BaseColumnName; set => base.BaseColumnName = value; }
        public new string? BaseSchemaName { get => base.BaseSchemaName; set => base.BaseSchemaName = value; }
        public new string? BaseCatalogName { get => base.BaseCatalogName; set => base.BaseCatalogName = value; }
        public new string? BaseServerName { get => base.BaseServerName; set => base.BaseServerName = value; }
        public new bool? IsAliased { get => base.IsAliased; set => base.IsAliased = value; }
        public new bool? IsExpression { get => base.IsExpression; set => base.IsExpression = value; }
        public new bool? IsHidden { get => base.IsHidden; set => base.IsHidden = value; }
        public new bool? IsLong { get => base.IsLong; set => base.IsLong = value; }
        public new bool? IsUnique { get => base.IsUnique; set => base.IsUnique = value; }
        public new bool? IsAutoIncrement { get => base.IsAutoIncrement; set => base.IsAutoIncrement = value; }
    }
}
