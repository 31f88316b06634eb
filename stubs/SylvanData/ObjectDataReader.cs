// Stand-in for Sylvan.Data's ObjectDataReader (the package is not served here): only the builder
// members that the exporter's SplitHelper and CsvCopyHelper call, reading a sequence of objects as a data reader.
using System.Collections;
using System.Collections.ObjectModel;
using System.Data.Common;

namespace Sylvan.Data;

public static class ObjectDataReader
{
    public static Builder<T> CreateBuilder<T>() => new();

    public sealed class Builder<T>
    {
        private readonly List<(string Name, Func<T, object?> Get)> columns = new();

        public Builder<T> AddColumn(string name, Func<T, object?> get)
        {
            columns.Add((name, get));
            return this;
        }

        public DbDataReader Build(IEnumerable<T> data) => new Reader<T>(columns, data.GetEnumerator());
    }

    private sealed class Reader<T>(List<(string Name, Func<T, object?> Get)> columns, IEnumerator<T> rows) : DbDataReader, IDbColumnSchemaGenerator
    {
        private bool closed;

        public override bool Read() => !closed && rows.MoveNext();
        public override bool NextResult() => false;
        public override int FieldCount => columns.Count;
        public override string GetName(int ordinal) => columns[ordinal].Name;
        public override int GetOrdinal(string name) => columns.FindIndex(c => c.Name == name);
        /// <summary>
        /// Every column reports type object and type name Object, whatever its getter returns,
        /// whereas Sylvan's builder gives each column the type of its getter's result.
        /// </summary>
        public override Type GetFieldType(int ordinal) => typeof(object);
        public override string GetDataTypeName(int ordinal) => nameof(Object);
        public override object GetValue(int ordinal) => columns[ordinal].Get(rows.Current) ?? DBNull.Value;
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal))!;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => GetValue(ordinal) is Guid g ? g : Guid.Parse(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override long GetChars(int ordinal, long dataOffset, char[]? buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => 0;
        public override bool HasRows => true;
        public override bool IsClosed => closed;
        public override int RecordsAffected => -1;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close() => closed = true;
        // Sylvan's CSV writer reads the columns from here.
        public ReadOnlyCollection<DbColumn> GetColumnSchema() => columns.Select((c, i) => (DbColumn)new Column(c.Name, i)).ToList().AsReadOnly();
    }

    private sealed class Column : DbColumn
    {
        public Column(string name, int ordinal) => (ColumnName, ColumnOrdinal, DataType, AllowDBNull) = (name, ordinal, typeof(object), true);
    }
}
