using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Query;

/// <summary>
/// A condition on a field: one Value, or a list of Values for list and range types.
/// </summary>
public class QueryRestrictionModel
{
    public QueryFieldModel? Field { get; set; }
    public RestrictionType Type { get; set; }
    public QueryRestrictionValueModel? Value { get; set; }
    public List<QueryRestrictionValueModel>? Values { get; set; }
    public RestrictionConjunctive? Conjunctive { get; set; }
}

/// <summary>
/// A value to compare with: a constant, another field, or a relative date, as Type says.
/// </summary>
public class QueryRestrictionValueModel
{
    public QueryRestrictionValueModel()
    {
    }

    public QueryRestrictionValueModel(string constantValue)
    {
        Type = RestrictionValueType.Constant;
        ConstantValue = constantValue;
    }

    public RestrictionValueType Type { get; set; }
    public string? ConstantValue { get; set; }
    public DateTime? DateConstant { get; set; }
    public DateValue? DateValue { get; set; }
    public QueryFieldModel? Field { get; set; }
}

public class QuerySortModel
{
    public QueryFieldModel? Field { get; set; }
    public SortDirection Direction { get; set; }
}
