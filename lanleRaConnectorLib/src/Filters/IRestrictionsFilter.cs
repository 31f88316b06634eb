using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Writes query restrictions onto a REST request. Returns false when it cannot express them all.
/// </summary>
public interface IRestrictionsFilter
{
    bool Apply(RestRequest request, List<QueryRestrictionModel> restrictions);
}
