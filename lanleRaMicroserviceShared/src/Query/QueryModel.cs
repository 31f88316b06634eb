namespace lanleRa.Microservice.Shared.Query;

/// <summary>
/// What a query asks of an entity: fields, restrictions, sorting and a row limit, or free query text.
/// </summary>
public class QueryModel
{
    public string? QueryText { get; set; }
    public List<QueryFieldModel>? Fields { get; set; }
    public bool HasRestrictions => Restrictions?.Count > 0;
    public List<QueryRestrictionModel>? Restrictions { get; set; }
    public List<QuerySortModel>? Sorting { get; set; }
    public int? MaxRecords { get; set; }
}
