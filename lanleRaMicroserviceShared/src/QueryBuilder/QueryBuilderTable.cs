using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;

namespace lanleRa.Microservice.Shared.QueryBuilder;

/// <summary>
/// A table of a built query, with its fields and the child tables joined to it.
/// </summary>
public class QueryBuilderTable
{
    public string Name { get; set; }
    public string Alias { get; set; }
    public bool Summary { get; set; }
    public List<QueryBuilderField> Fields { get; set; } = [];
    public List<QueryBuilderTable> Children { get; set; } = [];
    public JoinMethod? JoinType { get; set; }
    public List<QueryBuilderJoin>? Joins { get; set; }
}

/// <summary>
/// One equality of a join: the parent's FromField with the child's ToField.
/// </summary>
public class QueryBuilderJoin
{
    public string FromField { get; set; }
    public string ToField { get; set; }
}

public class QueryBuilderField
{
    public string Name { get; set; }
    public string Alias { get; set; }
    public FieldType FieldType { get; set; }
    public SummaryMethod? SummaryMethod { get; set; }
    public List<QueryBuilderRestriction>? Restrictions { get; set; }
}

public class QueryBuilderRestriction
{
    public RestrictionType Type { get; set; }
    public List<QueryRestrictionValueModel> Values { get; set; } = [];
}
