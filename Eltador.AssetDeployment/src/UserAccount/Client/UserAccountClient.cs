using System.Net.Http;
using System.Net.Http.Headers;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.UserAccount.Client;

/// <summary>
/// Reads the account's licences ("api/licenses") with the given access token.
/// </summary>
public class UserAccountClient : ApiClient, IUserAccountClient
{
    public UserAccountClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
        : base(httpProvider, endpoint, "api")
    {
    }

    /// <summary>
    /// Licences without a key are left out, and a key held twice is given once. An error status throws.
    /// </summary>
    public async Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(AbsoluteUri, "licenses"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var licenses = await FromHttpContentAsync<List<LicenseData>>(response.Content).ConfigureAwait(false);
        return (licenses ?? new List<LicenseData>()).Select(license => license.Key).Where(key => key != null).Distinct().ToArray();
    }
}
