/*
 * Describes one SQL Server command parameter and turns it into the DbParamDef value sent over the
 * Gateway protocol. SqlDbType and DbType read and write the same stored field, and setting either
 * one marks the type as explicit. DbType goes through two lossy enum tables, so a value read back
 * can differ from the one set. When no type was set, ToDbParamDef infers one from the CLR value at
 * send time, so a value assigned after construction still gets a matching type.
 */
namespace lanleRa.Gateway.Client;

using System.Data;
using System.Data.Common;
using lanleRa.Gateway.Shared;
using lanleRa.Gateway.Shared.Models;

/// <summary>
/// ADO.NET <see cref="DbParameter"/> implementation for Gateway SQL commands.
/// </summary>
public sealed class GatewaySqlParameter : GatewayDbParameterBase
{
    /// <summary>
    /// Used as-is when no type was set and the value is null or DBNull, and it is why DbType reads
    /// back String before anything is assigned.
    /// </summary>
    private SqlDbType _sqlDbType = SqlDbType.NVarChar;    // sane default
    /// <summary>
    /// Inference in ToDbParamDef runs only while this is false; both type setters turn it on and
    /// only OnResetDbType turns it off.
    /// </summary>
    private bool _sqlDbTypeSetExplicitly;                    // track if user set it

    /// <summary>Gets or sets the SQL Server-specific type.</summary>
    public SqlDbType SqlDbType
    {
        get => _sqlDbType; set { _sqlDbType = value; _sqlDbTypeSetExplicitly = true; }
    }

    /// <inheritdoc />
    public override DbType DbType
    {
        get => SqlDbTypeToDbType(_sqlDbType);
        // Round trips are lossy: setting DbType.Currency stores Decimal, so DbType then reads back
        // Decimal, and StringFixedLength reads back String.
        set { _sqlDbType = DbTypeToSqlDbType(value); _sqlDbTypeSetExplicitly = true; }
    }

    /// <inheritdoc />
    protected override void OnResetDbType()
    {
        _sqlDbType = SqlDbType.NVarChar;
        _sqlDbTypeSetExplicitly = false;
    }

    internal override DbParamDef ToDbParamDef()
    {
        // Starts from the stored type, which is what gets sent when the type is explicit or the
        // value is null or DBNull.
        var typeToSend = _sqlDbType;

        // If the user never set SqlDbType, infer it from the actual value.
        // This handles AddWithValue path correctly.
        if (!_sqlDbTypeSetExplicitly && Value is not null && Value is not DBNull)
        {
            // E.g. AddWithValue("@id", 42L) never sets a type, so the long goes out as BigInt
            // rather than the NVarChar default; CLR types with no match fall back to NVarChar.
            typeToSend = InferSqlDbType(Value);
        }

        // The type code and direction travel as plain integer enum values tagged with the
        // SqlServer namespace, and a null ParameterName is sent as an empty string.
        return new DbParamDef
        {
            Name = ParameterName ?? "",
            TypeCode = (int)typeToSend,
            Namespace = TypeNamespace.SqlServer,
            Value = Value,
            Direction = (int)Direction,
            Size = Size,
            Precision = Precision,
            Scale = Scale,
        };
    }

    // --- Type inference from CLR value ---
    private static SqlDbType InferSqlDbType(object value) => value switch
    {
        bool => SqlDbType.Bit,
        byte => SqlDbType.TinyInt,
        short => SqlDbType.SmallInt,
        int => SqlDbType.Int,
        long => SqlDbType.BigInt,
        float => SqlDbType.Real,
        double => SqlDbType.Float,
        decimal => SqlDbType.Decimal,
        string => SqlDbType.NVarChar,
        byte[] => SqlDbType.VarBinary,
        Stream => SqlDbType.VarBinary,
        Guid => SqlDbType.UniqueIdentifier,
        DateTime => SqlDbType.DateTime2,
        DateTimeOffset => SqlDbType.DateTimeOffset,
        TimeSpan => SqlDbType.Time,
        _ => SqlDbType.NVarChar,          // safe fallback
    };

    // --- Enum mapping helpers ---
    private static DbType SqlDbTypeToDbType(SqlDbType t) => t switch // Enum to DbType map
    {
        SqlDbType.Bit => System.Data.DbType.Boolean,
        SqlDbType.TinyInt => System.Data.DbType.Byte,
        SqlDbType.SmallInt => System.Data.DbType.Int16,
        SqlDbType.Int => System.Data.DbType.Int32,
        SqlDbType.BigInt => System.Data.DbType.Int64,
        SqlDbType.Real => System.Data.DbType.Single,
        SqlDbType.Float => System.Data.DbType.Double,
        SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney => System.Data.DbType.Decimal,
        SqlDbType.NChar or SqlDbType.NVarChar or SqlDbType.NText => System.Data.DbType.String,
        SqlDbType.Char or SqlDbType.VarChar or SqlDbType.Text => System.Data.DbType.AnsiString,
        SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp => System.Data.DbType.Binary,
        SqlDbType.UniqueIdentifier => System.Data.DbType.Guid,
        SqlDbType.DateTime or SqlDbType.SmallDateTime or SqlDbType.DateTime2 => System.Data.DbType.DateTime,
        SqlDbType.Date => System.Data.DbType.Date,
        SqlDbType.DateTimeOffset => System.Data.DbType.DateTimeOffset,
        SqlDbType.Time => System.Data.DbType.Time,
        SqlDbType.Xml => System.Data.DbType.Xml,
        _ => System.Data.DbType.Object,
    };

    /// <summary>
    /// Unlisted DbType values such as Object, SByte, UInt32 and VarNumeric map to NVarChar, and
    /// both DateTime and DateTime2 become DateTime2.
    /// </summary>
    private static SqlDbType DbTypeToSqlDbType(DbType t) => t switch
    {
        DbType.Boolean => SqlDbType.Bit,
        DbType.Byte => SqlDbType.TinyInt,
        DbType.Int16 => SqlDbType.SmallInt,
        DbType.Int32 => SqlDbType.Int,
        DbType.Int64 => SqlDbType.BigInt,
        DbType.Single => SqlDbType.Real,
        DbType.Double => SqlDbType.Float,
        DbType.Decimal or DbType.Currency => SqlDbType.Decimal,
        DbType.String or DbType.StringFixedLength => SqlDbType.NVarChar,
        DbType.AnsiString or DbType.AnsiStringFixedLength => SqlDbType.VarChar,
        DbType.Binary => SqlDbType.VarBinary,
        DbType.Guid => SqlDbType.UniqueIdentifier,
        DbType.DateTime or DbType.DateTime2 => SqlDbType.DateTime2,
        DbType.Date => SqlDbType.Date,
        DbType.DateTimeOffset => SqlDbType.DateTimeOffset,
        DbType.Time => SqlDbType.Time,
        DbType.Xml => SqlDbType.Xml,
        _ => SqlDbType.NVarChar,
    };
}
