/*
 * A RestSharp client that adds retries, authentication refresh, status validation and
 * content-type-based deserialization. Every public call goes through Send, which retries via
 * RetryHandler. On a 401 with a refreshable auth handler, Send refreshes once and resends.
 * ValidateResponse then checks the status unless the request accepts it, and Deserialize picks a
 * handler through ResolveHandler. Query methods are marked safe to retry; Action methods are not.
 */
using lanleRa.ConnectorLib.Rest.Authentication;
using RestSharp;
using RestSharp.Serializers;
using RestSharp.Serializers.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace lanleRa.ConnectorLib.Rest
{
  public class SellarioRestClient : RestClient
  {
    private readonly RetryOptions _retryOptions;
    private readonly ErrorHandlingOptions _errorHandlingOptions;
    private readonly ResponseHandlerOptions _responseHandlerOptions;
    private readonly IAuthenticationHandler? _authHandler;

    /// <summary>
    /// ConfigureOptions runs before the base constructor. This lets the authentication handler
    /// adjust RestClientOptions and add its interceptor before RestSharp uses them.
    /// </summary>
    public SellarioRestClient(SellarioRestClientOptions options)
      : base(ConfigureOptions(options), configureSerialization: ConfigureSerialization)
    {
      _retryOptions = options.RetryOptions;
      _errorHandlingOptions = options.ErrorHandlingOptions;
      _responseHandlerOptions = options.ResponseHandlerOptions;
      _authHandler = options.AuthenticationHandler;
    }

    private static RestClientOptions ConfigureOptions(SellarioRestClientOptions options)
    {
      if (options.AuthenticationHandler is not null)
      {
        options.AuthenticationHandler.Configure(options.RestClientOptions);
        options.RestClientOptions.Interceptors.Add(new AuthenticationHandlerInterceptor(options.AuthenticationHandler));
      }

      return options.RestClientOptions;
    }

    private static void ConfigureSerialization(SerializerConfig config)
    {
      // RestSharp's serializer gets Web defaults (camelCase names, case-insensitive reads) plus
      // the JToken converter.
      var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
      jsonOptions.Converters.Add(new NewtonsoftTokenJsonConverter());
      config.UseSerializer(() => new SystemTextJsonSerializer(jsonOptions));
    }

    public async Task<RestResponse> Query(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      var response = await Send(request, safeToRetry: true, cancellationToken);
      ValidateResponse(response, options);
      return response;
    }

    public async Task<T?> Query<T>(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      var response = await Query(request, options, cancellationToken);
      return Deserialize<T>(response, options);
    }

    // Validated, unedited response body; callers deserialize it themselves.
    public async Task<string> QueryData(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      var response = await Send(request, safeToRetry: true, cancellationToken);
      ValidateResponse(response, options);
      // Whitespace-only bodies count as empty and throw, unlike Query<T>, which may return
      // default.
      return !string.IsNullOrWhiteSpace(response.Content)
        ? response.Content
        : throw new ConnectorException("Response content is null. Unable to deserialize data.", response, this);
    }

    public async Task<T> QueryData<T>(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      var response = await Query(request, options, cancellationToken);

      // Checked before deserializing, so an empty body throws here instead of reaching a handler
      // that would return default.
      if (string.IsNullOrWhiteSpace(response.Content))
        throw new ConnectorException("Response content is null. Unable to deserialize data.", response, this);

      T result = Deserialize<T>(response, options)
        ?? throw new ConnectorException("Response content is null. Unable to deserialize data.", response, this);

      return result;
    }

    public async Task<RestResponse> Action(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      // Sent with safeToRetry false, so it is passed to RetryHandler as not safe to repeat. The
      // 401 refresh path can still resend it once.
      var response = await Send(request, safeToRetry: false, cancellationToken);
      ValidateResponse(response, options);
      return response;
    }

    public async Task<T?> Action<T>(RestRequest request, RequestOptions? options = null, CancellationToken cancellationToken = default)
    {
      var response = await Action(request, options, cancellationToken);
      return Deserialize<T>(response, options);
    }

    private async Task<RestResponse> Send(RestRequest request, bool safeToRetry, CancellationToken cancellationToken)
    {
      var response = await RetryHandler.ExecuteAsyncWithRetry(() => ExecuteAsync(request, cancellationToken), _retryOptions, safeToRetry, cancellationToken);

      // At most one refresh per call: the resent response is returned as is, even if it is still
      // 401.
      if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && _authHandler?.CanRefresh == true)
      {
        await _authHandler.Refresh();
        response = await RetryHandler.ExecuteAsyncWithRetry(() => ExecuteAsync(request, cancellationToken), _retryOptions, safeToRetry, cancellationToken);
      }

      return response;
    }

    private void ValidateResponse(RestResponse response, RequestOptions? options)
    {
      var statusOptions = options?.AcceptableStatuses ?? [];
      // A listed status bypasses RestErrorHandler entirely. An empty or null list means every
      // response is validated.
      if (statusOptions.Length > 0 && statusOptions.Contains(response.StatusCode))
        return;
      RestErrorHandler.ValidateResponse(response, this, _errorHandlingOptions);
    }

    private T? Deserialize<T>(RestResponse response, RequestOptions? options)
    {
      var handler = ResolveHandler(response, options);
      handler.ValidateContent(this, response);
      return handler.Deserialize<T>(response);
    }

    /// <summary>
    /// Order: per-request handler, forced client handler, exact Content-Type key, then substring
    /// checks, then the default. In the substring checks "xml" is tested before "json", so a type
    /// containing both gets the XML handler.
    /// </summary>
    private IResponseHandler ResolveHandler(RestResponse response, RequestOptions? options)
    {
      if (options?.ResponseHandler is not null)
        return options.ResponseHandler;

      if (_responseHandlerOptions.ForcedHandler is not null)
        return _responseHandlerOptions.ForcedHandler;

      var contentType = response.ContentType ?? "";
      if (_responseHandlerOptions.ContentTypeHandlers.TryGetValue(contentType, out var custom))
        return custom;

      if (contentType.Contains("xml", StringComparison.OrdinalIgnoreCase))
        return _responseHandlerOptions.XmlHandler;

      if (contentType.Contains("json", StringComparison.OrdinalIgnoreCase))
        return _responseHandlerOptions.JsonHandler;

      return _responseHandlerOptions.DefaultHandler;
    }

    /// <summary>
    /// If either side is empty, the other is returned unchanged. Otherwise one slash joins them,
    /// with slashes and backslashes at the seam dropped: "base/" + "/items" gives "base/items".
    /// </summary>
    public static string UrlCombine(string url1, string url2)
    {
      if (url1.Length == 0)
        return url2;

      if (url2.Length == 0)
        return url1;

      url1 = url1.TrimEnd('/', '\\');
      url2 = url2.TrimStart('/', '\\');

      return $"{url1}/{url2}";
    }
  }
}
