using System.Net.Http;
using Eltador.Network;
using Eltador.WebServices.Http;

namespace Eltador;

/// <summary>
/// JSON requests over an <see cref="IHttpProvider"/> for clients that build absolute addresses themselves. A response
/// with an error status throws <see cref="HttpRequestException"/>.
/// </summary>
public static class HttpProviderExtensionMethods
{
    public static Task<HttpResponseMessage> GetAsync(this IHttpProvider httpProvider, Uri uri, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
    {
        return httpProvider.SendAsync(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken, timeout);
    }

    public static Task<T> GetJsonAsync<T>(this IHttpProvider httpProvider, Uri uri, CancellationToken cancellationToken = default)
    {
        return httpProvider.SendJsonAsync<T>(HttpMethod.Get, uri, null, cancellationToken);
    }

    public static Task<T> PostJsonAsync<T>(this IHttpProvider httpProvider, Uri uri, object body, CancellationToken cancellationToken = default)
    {
        return httpProvider.SendJsonAsync<T>(HttpMethod.Post, uri, body, cancellationToken);
    }

    public static Task<T> PutJsonAsync<T>(this IHttpProvider httpProvider, Uri uri, object body, CancellationToken cancellationToken = default)
    {
        return httpProvider.SendJsonAsync<T>(HttpMethod.Put, uri, body, cancellationToken);
    }

    public static Task PutJsonAsync(this IHttpProvider httpProvider, Uri uri, object body, CancellationToken cancellationToken = default)
    {
        return httpProvider.SendJsonAsync<HttpResponseMessage>(HttpMethod.Put, uri, body, cancellationToken);
    }

    /// <summary>
    /// Asking for an <see cref="HttpResponseMessage"/> gives the (successful) response itself.
    /// </summary>
    private static async Task<T> SendJsonAsync<T>(this IHttpProvider httpProvider, HttpMethod method, Uri uri, object body, CancellationToken cancellationToken)
    {
        var request = new HttpRequestMessage(method, uri) { Content = JsonContentFactory.Create(body) };
        var response = await httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        if (typeof(T) == typeof(HttpResponseMessage))
        {
            return (T)(object)response;
        }

        using (response)
        {
            return await JsonContentFactory.ReadAsync<T>(response.Content, null, cancellationToken).ConfigureAwait(false);
        }
    }
}
