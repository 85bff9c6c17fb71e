/*
 * Posts the login and password to the getToken path and turns the reply into a token tagged with
 * this client's host. A 401 reply or a body without a token gives null, which the manager reads as
 * a failed login.
 */
using Eltador.Account.Authentication;
using Eltador.Account.Dto;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.Account.Client;

/// <summary>
/// Endpoint to manage the users account
/// </summary>
public class AccountClient : ApiClient, IAccountClient
{
    public AccountClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint) : base(httpProvider, endpoint, "api")
    {
    }
    
    public async Task<AuthenticationToken?> GetTokenAsync(string login, string password, CancellationToken cancellationToken = default)
    {
        using var response = await PostAsync(new LoginRequest
        {
            Username = login,
            Password = password
        }, "getToken", cancellationToken).ConfigureAwait(false);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            return null;
        
        var result = await FromHttpContentAsync<TokenData>(response.Content).ConfigureAwait(false);
        
        if (result?.Token == null)
            return null;

        // Using the endpoint host here is what limits the manager to releasing the token for that
        // host alone.
        return new AuthenticationToken
        {
            Domain = AbsoluteUri.Host,
            Token = result.Token
        };
    }

}
