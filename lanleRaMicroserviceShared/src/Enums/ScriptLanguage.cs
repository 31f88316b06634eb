namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// The language of a field or table script. The other spellings the connectors use are aliases.
/// </summary>
public enum ScriptLanguage
{
    SQL,
    TSql,
    ANSI,

    Sql = SQL,
    TSQL = TSql, Transact_Sql = TSql, SqlSrv = TSql,
}
