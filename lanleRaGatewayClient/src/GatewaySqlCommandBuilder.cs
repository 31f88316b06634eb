/*
 * Lets DbCommandBuilder generate insert, update and delete commands for a GatewaySqlDataAdapter,
 * using bracket quoting and @-prefixed named parameters.
 */
using System.Data;
using System.Data.Common;

namespace lanleRa.Gateway.Client;

/// <summary>
/// SQL Server identifier-quoting semantics for the generated UpdateCommand / DeleteCommand / InsertCommand
/// that the abstract <see cref="DbCommandBuilder"/> assembles.
/// </summary>
public sealed class GatewaySqlCommandBuilder : DbCommandBuilder
{
    public GatewaySqlCommandBuilder() { QuotePrefix = "["; QuoteSuffix = "]"; }
    public GatewaySqlCommandBuilder(GatewaySqlDataAdapter adapter) : this() { DataAdapter = adapter; }

    public new GatewaySqlDataAdapter? DataAdapter
    {
        get => (GatewaySqlDataAdapter?)base.DataAdapter;
        set => base.DataAdapter = value;
    }

    protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
    {
        // Use the schema row's ProviderType when it carries one; otherwise fall back to NVarChar.
        var typed = (GatewaySqlParameter)parameter;
        typed.SqlDbType = row["ProviderType"] is int providerType
            ? (System.Data.SqlDbType)providerType
            : System.Data.SqlDbType.NVarChar;
    }

    protected override string GetParameterName(int parameterOrdinal) => $"@p{parameterOrdinal}";
    protected override string GetParameterName(string parameterName) => "@" + parameterName;
    protected override string GetParameterPlaceholder(int parameterOrdinal) => $"@p{parameterOrdinal}";
    protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { /* no-op */ }

    public override string QuoteIdentifier(string unquotedIdentifier)
    {
        if (unquotedIdentifier is null) throw new ArgumentNullException(nameof(unquotedIdentifier));
        // Embedded closing brackets are doubled, so a]b becomes [a]]b].
        return "[" + unquotedIdentifier.Replace("]", "]]") + "]";
    }

    public override string UnquoteIdentifier(string quotedIdentifier)
    {
        if (quotedIdentifier is null) throw new ArgumentNullException(nameof(quotedIdentifier));
        // Only a value wrapped in brackets is unquoted, with ]] inside turned back into ], so
        // [a]]b] returns a]b and a plain name comes back unchanged.
        if (quotedIdentifier.Length >= 2 && quotedIdentifier[0] == '[' && quotedIdentifier[^1] == ']')
            return quotedIdentifier[1..^1].Replace("]]", "]");
        return quotedIdentifier;
    }
}
