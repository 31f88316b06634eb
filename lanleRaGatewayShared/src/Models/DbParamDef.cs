/*
 * Serializable description of one command parameter, carrying its type code with the provider
 * namespace that gives the code meaning.
 */
namespace lanleRa.Gateway.Shared.Models;

/// <summary>
/// Serializable snapshot of a single parameter.
/// </summary>
public sealed class DbParamDef
{
    public string Name      { get; set; } = "";
    public int    TypeCode  { get; set; }
    public TypeNamespace Namespace { get; set; } = TypeNamespace.SqlServer;
    /// <summary>
    /// Stored as the int value of ParameterDirection, defaulting to Input.
    /// </summary>
    public int    Direction { get; set; } = (int)System.Data.ParameterDirection.Input;
    public object? Value    { get; set; }
    public int    Size      { get; set; }
    public byte   Precision { get; set; }
    public byte   Scale     { get; set; }
}
