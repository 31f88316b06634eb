using lanleRa.Microservice.Shared.Query;

namespace lanleRa.Microservice.Shared.Request;

public class QueryRequest : BaseRequest
{
    public string Entity { get; set; }
    public string? Company { get; set; }
    public string? CompanyName { get; set; }
    public QueryModel Query { get; set; } = new();
}

/// <summary>
/// A lookup on one entity, with its restrictions, sorting and row limit given directly.
/// </summary>
public class SearchRequest : BaseRequest
{
    public string Entity { get; set; }
    public List<QueryRestrictionModel>? Restrictions { get; set; }
    public List<QuerySortModel>? Sorting { get; set; }
    public int? MaxRecords { get; set; }
}
