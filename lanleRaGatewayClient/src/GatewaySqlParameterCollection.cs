namespace lanleRa.Gateway.Client;

using System.Collections;
using System.Data;
using System.Data.Common;
using lanleRa.Gateway.Shared.Models;

/// <summary>
/// Ordered, name-indexable collection of <see cref="GatewaySqlParameter"/> for a
/// <see cref="GatewaySqlCommand"/>.
/// </summary>
public sealed class GatewaySqlParameterCollection : DbParameterCollection, IGatewayParameterCollection
{
    /// <summary>
    /// Order of this list is the order parameters are sent in by ToDbParamDefs.
    /// </summary>
    private readonly List<GatewaySqlParameter> _list = [];

    // === IGatewayParameterCollection ===
    /// <inheritdoc />
    public override int Count => _list.Count;
    /// <inheritdoc />
    public override object SyncRoot => ((ICollection)_list).SyncRoot;

    /// <inheritdoc />
    public new GatewaySqlParameter this[int index] { get => _list[index]; set => _list[index] = value; }

    /// <inheritdoc />
    public new GatewaySqlParameter this[string parameterName]
    {
        // Name lookup goes through IndexOf, so it ignores case and returns the first match; a
        // missing name throws IndexOutOfRangeException.
        get => _list[GetIndex(parameterName)];
        // Replaces the first parameter with this name; nothing checks that the new parameter
        // carries the same name.
        set => _list[GetIndex(parameterName)] = value;
    }

    /// <summary>Creates and appends a parameter of the given SQL Server type.</summary>
    public GatewaySqlParameter Add(string name, SqlDbType sqlDbType)
    {
        // Setting SqlDbType here marks it explicit, so the type is not inferred from a later
        // Value.
        var p = new GatewaySqlParameter { ParameterName = name, SqlDbType = sqlDbType };
        _list.Add(p);
        return p;
    }

    /// <summary>Creates and appends a parameter with a size constraint.</summary>
    public GatewaySqlParameter Add(string name, SqlDbType sqlDbType, int size)
    {
        var p = new GatewaySqlParameter { ParameterName = name, SqlDbType = sqlDbType, Size = size };
        _list.Add(p);
        return p;
    }

    /// <summary>Creates and appends a parameter with a size and source column mapping.</summary>
    public GatewaySqlParameter Add(string name, SqlDbType sqlDbType, int size, string sourceColumn)
    {
        var p = new GatewaySqlParameter { ParameterName = name, SqlDbType = sqlDbType, Size = size, SourceColumn = sourceColumn };
        _list.Add(p);
        return p;
    }

    /// <summary>Creates and appends a fully-configured parameter in one call.</summary>
    public GatewaySqlParameter Add(string name, SqlDbType sqlDbType, object value)
    {
        // The type is explicit, so Value is sent under sqlDbType and not inferred.
        var p = new GatewaySqlParameter { ParameterName = name, SqlDbType = sqlDbType, Value = value };
        _list.Add(p);
        return p;
    }

    /// <summary>
    /// Creates and appends a parameter with the given value; a null value is sent as <see cref="DBNull"/>.
    /// </summary>
    public GatewaySqlParameter AddWithValue(string parameterName, object? value)
    {
        // SqlDbType is left unset, so the wire type is inferred from the value; for example 5 goes
        // as Int, and DBNull goes as NVarChar.
        var p = new GatewaySqlParameter { ParameterName = parameterName, Value = value ?? DBNull.Value };
        _list.Add(p);
        return p;
    }

    /// <inheritdoc />
    public override int Add(object value)
    {
        // Any other parameter type throws InvalidCastException from the cast.
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        _list.Add((GatewaySqlParameter)value);
        // The new item is always appended, so its index is Count - 1.
        return _list.Count - 1;
    }

    /// <inheritdoc />
    public override void AddRange(Array values)
    {
        ArgumentNullException.ThrowIfNull(values, nameof(values));
        // Items are added one at a time, so a bad element partway leaves the earlier ones in the
        // list.
        foreach (var v in values)
        {
            _list.Add((GatewaySqlParameter)v!);
        }
    }

    // === IGatewayParameterCollection
    /// <inheritdoc />
    public override void Clear() => _list.Clear();

    /// <inheritdoc />
    public override bool Contains(object value) => value is not null && _list.Contains((GatewaySqlParameter)value);
    /// <inheritdoc />
    public override bool Contains(string parameterName) => IndexOf(parameterName) >= 0;

    /// <inheritdoc />
    public override void CopyTo(Array array, int index) => ((ICollection)_list).CopyTo(array, index);
    /// <inheritdoc />
    public override IEnumerator GetEnumerator() => _list.GetEnumerator();

    /// <inheritdoc />
    public override int IndexOf(object? value) => value is null ? -1 : _list.IndexOf((GatewaySqlParameter) value);

    /// <inheritdoc />
    public override int IndexOf(string parameterName)
    {
        for (var i = 0; i < _list.Count; i++)
        {
            // Names compare ordinal and case-insensitively, so "@Id" and "@ID" match; duplicates
            // are allowed and the first wins.
            if (string.Equals(_list[i].ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <inheritdoc />
    public override void Insert(int index, object value)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        _list.Insert(index, (GatewaySqlParameter)value);
    }

    /// <inheritdoc />
    public override void Remove(object value)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        // Removing a parameter that is not in the list does nothing.
        _list.Remove((GatewaySqlParameter)value);
    }

    /// <inheritdoc />
    public override void RemoveAt(int index) => _list.RemoveAt(index);

    /// <inheritdoc />
    public override void RemoveAt(string parameterName) => RemoveAt(GetIndex(parameterName));

    // === DbParameterCollection accessors ===
    /// <inheritdoc />
    protected override DbParameter GetParameter(int index) => _list[index];
    /// <inheritdoc />
    protected override DbParameter GetParameter(string parameterName) => _list[GetIndex(parameterName)];
    /// <inheritdoc />
    protected override void SetParameter(int index, DbParameter value)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value)); 
        _list[index] = (GatewaySqlParameter)value;
    }
    /// <inheritdoc />
    protected override void SetParameter(string parameterName, DbParameter value)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        _list[GetIndex(parameterName)] = (GatewaySqlParameter)value;
    }

    // === Serialization support ===
    /// <summary>
    /// Converts all parameters to <see cref="DbParamDef"/>
    /// wire-format values for transmission over the Gateway protocol.
    /// </summary>
    internal DbParamDef[] ToDbParamDefs() => [.. _list.ConvertAll(p => p.ToDbParamDef())];

    /// <inheritdoc />
    DbParamDef[] IGatewayParameterCollection.ToDbParamDefs() => ToDbParamDefs();

    private int GetIndex(string name)
    {
        var i = IndexOf(name);
        if (i < 0)
        {
            // Throws IndexOutOfRangeException instead of returning -1, so indexers and
            // RemoveAt(string) fail loudly on unknown names.
            throw new IndexOutOfRangeException($"Parameter '{name}' not found.");
        }

        return i;
    }
}
