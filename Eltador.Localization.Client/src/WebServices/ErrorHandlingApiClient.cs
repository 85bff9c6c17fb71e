using System.Net.Http;
using Eltador.Network;
using Eltador.WebServices.Errors;
using Newtonsoft.Json;

namespace Eltador.WebServices;

/// <summary>
/// An API client whose typed calls read the response body as JSON and throw <see cref="ApiClientException"/> for an
/// error status. A response without a body gives the default value.
/// </summary>
public class ErrorHandlingApiClient : ApiClient
{
    public ErrorHandlingApiClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint, string relativeUri)
        : base(httpProvider, endpoint, relativeUri)
    {
    }

    public Task<T> GetAsync<T>(string uri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Get, ToAbsoluteUri(uri), null, cancellationToken);
    }

    public Task<T> GetAsync<T>(Uri uri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Get, uri, null, cancellationToken);
    }

    public Task<T> PostAsync<T>(object body, string uri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Post, ToAbsoluteUri(uri), body, cancellationToken);
    }

    public Task<T> PutAsync<T>(object body, string uri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Put, ToAbsoluteUri(uri), body, cancellationToken);
    }

    public Task<T> PatchAsync<T>(object body, string uri, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Patch, ToAbsoluteUri(uri), body, cancellationToken);
    }

    public Task<T> DeleteAsync<T>(object body, string uri = null, CancellationToken cancellationToken = default)
    {
        return SendAsync<T>(HttpMethod.Delete, ToAbsoluteUri(uri), body, cancellationToken);
    }

    /// <summary>
    /// Gets one page; the filter travels as JSON in the query parameter "filter", left out when null.
    /// </summary>
    public Task<PaginationResult<TResponse>> GetPagedAsync<TFilter, TResponse>(TFilter filter, PageOptions pageOptions, string uri, CancellationToken cancellationToken = default)
    {
        var query = $"{uri}?page={pageOptions.Page}&pageSize={pageOptions.PageSize}";
        if (filter != null)
        {
            query += "&filter=" + Uri.EscapeDataString(JsonConvert.SerializeObject(filter, Options.SerializerSettings));
        }

        return GetAsync<PaginationResult<TResponse>>(query, cancellationToken);
    }

    private async Task<T> SendAsync<T>(HttpMethod method, Uri uri, object body, CancellationToken cancellationToken)
    {
        using var response = await SendAsync(method, uri, ToContent(body), cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new ApiClientException(response.StatusCode, method, uri, content);
        }

        return await FromHttpContentAsync<T>(response.Content).ConfigureAwait(false);
    }
}
