/*
 * Bundles what SellarioRestClient needs. Each part has a default instance except
 * AuthenticationHandler, which stays null, so no auth interceptor or refresh is set up.
 */
using lanleRa.ConnectorLib.Rest.Authentication;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest
{
  public class SellarioRestClientOptions
  {
    public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();
    public IAuthenticationHandler? AuthenticationHandler { get; set; }
    public RetryOptions RetryOptions { get; set; } = new RetryOptions();
    public ErrorHandlingOptions ErrorHandlingOptions { get; set; } = new ErrorHandlingOptions();
    public ResponseHandlerOptions ResponseHandlerOptions { get; set; } = new ResponseHandlerOptions();
  }
}
