/*
 * Configuration for how SellarioRestClient deserializes responses. Per-client handlers are chosen
 * by content type, with XML, JSON and default fallbacks. Per-request options can override the
 * handler and list status codes that skip error validation.
 */
using RestSharp;

namespace lanleRa.ConnectorLib.Rest
{
  public class ResponseHandlerOptions
  {
    // Nothing registered by default.
    public Dictionary<string, IResponseHandler> ContentTypeHandlers { get; set; } = [];
    public IResponseHandler XmlHandler { get; set; } = new XmlResponseHandler();
    public IResponseHandler JsonHandler { get; set; } = new NewtonsoftResponseHandler();
    public IResponseHandler DefaultHandler { get; set; } = new NewtonsoftResponseHandler();
    public IResponseHandler? ForcedHandler { get; set; }
  }

  public class RequestOptions
  {
    public System.Net.HttpStatusCode[]? AcceptableStatuses { get; init; }
    public IResponseHandler? ResponseHandler { get; init; }
  }
}
