using System.Net.Http;
using System.Net.Http.Headers;
using Eltador.Network;

namespace Eltador.Authentication;

/// <summary>
/// Adds a bearer token from an <see cref="IAuthenticationTokenProvider"/> to each request, then sends it through the
/// plain provider. Hosts the token provider gives no token for get the request without one.
/// </summary>
public class TokenAuthenticateHttpProvider : IAuthenticateHttpProvider
{
    private readonly IHttpProvider _httpProvider;
    private readonly IAuthenticationTokenProvider _tokenProvider;

    public TokenAuthenticateHttpProvider(IHttpProvider httpProvider, IAuthenticationTokenProvider tokenProvider)
    {
        _httpProvider = httpProvider;
        _tokenProvider = tokenProvider;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
    {
        // A token provider may answer a host it does not serve with no task at all.
        var tokenTask = _tokenProvider.GetAuthenticationTokenAsync(request.RequestUri.Host, cancellationToken);
        var token = tokenTask == null ? null : await tokenTask.ConfigureAwait(false);
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return await _httpProvider.SendAsync(request, cancellationToken, timeout).ConfigureAwait(false);
    }
}
