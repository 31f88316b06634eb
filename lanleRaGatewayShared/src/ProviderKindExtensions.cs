namespace lanleRa.Gateway.Shared;

/// <summary>
/// Provider-can-suggest convention extensions on <see cref="ProviderKind"/>.
/// One source of truth for the type namespace a provider's connection strings
/// are typically interpreted under and for the wire string a provider is identified by.
/// </summary>
public static class ProviderKindExtensions
{
    /// <summary>Default <see cref="TypeNamespace"/> for connection strings of this provider kind.</summary>
    public static TypeNamespace DefaultTypeNamespace(this ProviderKind kind) => kind switch
    {
        ProviderKind.SqlServer => TypeNamespace.SqlServer,
        ProviderKind.Sqlite => TypeNamespace.Sqlite,
        ProviderKind.Postgres => TypeNamespace.Postgres,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown ProviderKind"),
    };

    /// <summary>Lowercase wire string used in ConfigApp CLI, Shared invoke contracts, registry provider_kind column.</summary>
    public static string WireName(this ProviderKind kind) => kind switch
    {
        ProviderKind.SqlServer => "mssql",
        ProviderKind.Sqlite => "sqlite",
        ProviderKind.Postgres => "postgres",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown ProviderKind"),
    };
}
