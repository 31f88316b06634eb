/*
 * Serializable description of one result-set column: a type code read within its provider
 * namespace, DDL hint flags that stay null until set, and the base server, catalog, schema, table
 * and column names.
 */
namespace lanleRa.Gateway.Shared.Models;

/// <summary>
/// Serializable snapshot of a single schema column.
/// </summary>
public sealed class DbColumnDef
{
    // ── Identity ──────────────────────────────────────────────────
    public string Name       { get; set; } = "";

    // ── Type ─────────────────────────────────────────────────────
    public int TypeCode             { get; set; }
    /// <summary>
    /// TypeCode is read against this namespace, and the default is SqlServer, so a column from
    /// another provider must set it explicitly.
    /// </summary>
    public TypeNamespace Namespace { get; set; } = TypeNamespace.SqlServer;

    // ── DDL hints ────────────────────────────────────────────────
    public bool? IsKey              { get; set; }
    public bool? IsIdentity         { get; set; }
    public bool? IsReadOnly         { get; set; }
    /// <summary>
    /// Unlike the other nullable flags, this one starts as true rather than null, so a column reads
    /// as nullable unless the sender sets it.
    /// </summary>
    public bool? AllowDbNull        { get; set; } = true;
    public int   ColumnSize         { get; set; }
    public int   NumericPrecision   { get; set; }
    public int   NumericScale       { get; set; }
    public bool? IsAliased          { get; set; }
    public bool? IsExpression       { get; set; }
    public bool? IsHidden           { get; set; }
    public bool? IsLong             { get; set; }
    public bool? IsRowVersion       { get; set; }
    public bool? IsUnique           { get; set; }

    // ── Base names ────────────────────────────────────────────────
    public string BaseTableName    { get; set; } = "";
    public string BaseColumnName   { get; set; } = "";
    public string BaseSchemaName   { get; set; } = "";
    public string BaseCatalogName  { get; set; } = "";
    public string BaseServerName   { get; set; } = "";
    public bool? IsAutoIncrement    { get; set; }
}
