namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// How a table joins its parent. The other spellings the connectors use are aliases.
/// </summary>
public enum JoinMethod
{
    Left,
    Inner,
    Right,
    Outer,
    OuterApply,
    WithCompany,

    LEFT = Left, left = Left, LeftJoin = Left, LEFT_JOIN = Left, LeftOuter = Left, LeftOuterJoin = Left, LEFTOUTERJOIN = Left,
    INNER = Inner, inner = Inner, InnerJoin = Inner, Join = Inner, JOIN = Inner,
}
