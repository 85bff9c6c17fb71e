using System.Net.Http;
using Eltador.Network;
using Eltador.WebServices.Http;

namespace Eltador.WebServices;

/// <summary>
/// Sends requests to one path of a web service. Paths given to the request methods are relative to
/// <see cref="AbsoluteUri"/>; the responses are handed back as they come.
/// </summary>
public class ApiClient
{
    private readonly IHttpProvider _httpProvider;
    private readonly IWebServiceEndpoint _endpoint;
    private readonly string _relativeUri;

    public ApiClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint, string relativeUri)
    {
        _httpProvider = httpProvider;
        _endpoint = endpoint;
        // The trailing slash makes request paths append to the client's path instead of replacing its last segment.
        _relativeUri = string.IsNullOrEmpty(relativeUri) || relativeUri.EndsWith('/') ? relativeUri ?? string.Empty : relativeUri + "/";
    }

    protected ApiClientOptions Options { get; private set; } = new();

    /// <summary>
    /// The client's address, built from the endpoint on every use so that a changed environment applies at once.
    /// </summary>
    public Uri AbsoluteUri => new(_endpoint.Uri, _relativeUri);

    public void UseOptions(ApiClientOptions options)
    {
        Options = options;
    }

    public Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        return SendAsync(HttpMethod.Get, uri, null, cancellationToken);
    }

    public Task<HttpResponseMessage> PostAsync(object body, string uri, CancellationToken cancellationToken = default)
    {
        return SendAsync(HttpMethod.Post, ToAbsoluteUri(uri), ToContent(body), cancellationToken);
    }

    public Task<HttpResponseMessage> PutAsync(HttpContent content, Uri uri, CancellationToken cancellationToken = default)
    {
        return SendAsync(HttpMethod.Put, uri, content, cancellationToken);
    }

    protected Task<HttpResponseMessage> SendAsync(HttpMethod method, Uri uri, HttpContent content, CancellationToken cancellationToken)
    {
        return SendAsync(new HttpRequestMessage(method, uri) { Content = content }, cancellationToken);
    }

    protected Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
    {
        return _httpProvider.SendAsync(request, cancellationToken);
    }

    /// <summary>
    /// A null or empty path is the client's own address.
    /// </summary>
    protected Uri ToAbsoluteUri(string uri)
    {
        return string.IsNullOrEmpty(uri) ? AbsoluteUri : new Uri(AbsoluteUri, uri);
    }

    protected HttpContent ToContent(object body)
    {
        return JsonContentFactory.Create(body, Options.SerializerSettings);
    }

    protected Task<T> FromHttpContentAsync<T>(HttpContent content)
    {
        return JsonContentFactory.ReadAsync<T>(content, Options.SerializerSettings);
    }
}
