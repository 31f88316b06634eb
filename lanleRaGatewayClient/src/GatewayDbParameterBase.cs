/*
 * Holds the settable DbParameter state for gateway parameters and turns null names and source
 * columns into empty strings. Direction defaults to Input and SourceVersion to Current. Subclasses
 * own the type reset through OnResetDbType and the conversion into a DbParamDef through
 * ToDbParamDef.
 */
using System.Data;
using System.Data.Common;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

public abstract class GatewayDbParameterBase : DbParameter
{
    public override bool IsNullable { get; set; }

    private string _parameterName = "";
    public override string ParameterName
    {
        get => _parameterName;
        // A null assignment is stored as "", so the non-nullable getter never returns null.
        set => _parameterName = value ?? "";
    }

    public override int Size { get; set; }

    private string _sourceColumn = "";
    public override string SourceColumn
    {
        get => _sourceColumn;
        set => _sourceColumn = value ?? "";
    }

    public override bool SourceColumnNullMapping { get; set; }
    public override object? Value { get; set; }
    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override byte Precision { get; set; }
    public override byte Scale { get; set; }
    public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

    /// <summary>
    /// The public reset forwards to the subclass hook, so each concrete parameter clears its own
    /// type fields.
    /// </summary>
    public override void ResetDbType() => OnResetDbType();

    protected abstract void OnResetDbType();

    internal abstract DbParamDef ToDbParamDef();
}
