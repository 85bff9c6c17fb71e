/*
 * Configures the generic OAuthProvider for one SSO host: authorize and token endpoints are built
 * from the host, and a fixed client id and a local redirect URI are passed in. A successful
 * browser callback is answered with a redirect to a success page, while errors go to the base
 * class for rendering. User name and email are fetched from the host's OIDC userinfo endpoint with
 * the access token.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Network;
using Newtonsoft.Json.Linq;

namespace Eltador.UserAccounts
{
    public class ChaosOAuthProvider : OAuthProvider
    {
        private const string AuthorizePath = "/oauth/authorize";
        private const string TokenUriPath = "/oauth/token";
        private const string UserInfoPath = "/oidc/userinfo";

        private const string AuthenticationTarget = "ChaosSSO";
        private const string ClientId = "YOUR_CLIENT_ID";

        private readonly string _userInfoUri;

        private readonly string _successUri;

        private readonly IHttpProvider _httpProvider;

        /// <summary>
        /// Runs once per process before the first instance, and adds TLS 1.2 to the process-wide
        /// ServicePointManager protocols while keeping the ones already enabled.
        /// </summary>
        static ChaosOAuthProvider()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// The paths are appended directly to the host, so the host must not end with a slash, or
        /// the URIs get a double slash.
        /// </summary>
        public ChaosOAuthProvider(string host, string clientSecret, string successUri, IHttpProvider httpProvider, OAuthTokenCache oAuthTokenCache, ILogger logger)
            : base(httpProvider, oAuthTokenCache, AuthenticationTarget, host + AuthorizePath, host + TokenUriPath, ClientId, clientSecret, GetLocalRedirectUri(), logger)
        {
            _userInfoUri = host + UserInfoPath;
            _successUri = successUri;
            _httpProvider = httpProvider;
        }

        /// <inheritdoc />
        protected override void OnAuthenticationResultReceived(HttpListenerContext context, string oauthError)
        {
            // Only a non-null oauthError counts as failure and goes to the base class to be
            // rendered.
            if (oauthError != null)
            {
                // Render failure result
                base.OnAuthenticationResultReceived(context, oauthError);
                return;
            }

            // Redirect to success page
            context.Response.StatusCode = (int)HttpStatusCode.Redirect;
            // Answers with a 302 to the success page and closes the response, which ends the
            // callback request.
            context.Response.Headers.Set(HttpResponseHeader.Location, _successUri);
            context.Response.Close();
        }

        /// <summary>
        /// Start the OAuth Authorization Code Flow.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the task.</param>
        /// <returns>Returns the token info received from the login process.</returns>
        public Task<OAuthTokenInfo> LoginAsync(CancellationToken cancellationToken = default)
        {
            // Delegates to the base overload, passing null as its first argument.
            return LoginAsync(null, cancellationToken);
        }

        /// <summary>
        /// Posts to the userinfo endpoint with a bearer header; a non-success status throws
        /// HttpRequestException through EnsureSuccessStatusCode.
        /// </summary>
        public async Task<(string name, string email)> GetUserInfoAsync(OAuthTokenInfo token, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _userInfoUri);
            request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

            HttpResponseMessage response = await _httpProvider.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();

            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            var firstName = json.Value<string>("given_name");
            var lastName = json.Value<string>("family_name");
            var email = json.Value<string>("email");

            // Missing JSON fields read as null and concatenate as empty, so given "A" and family
            // "B" give "A B", and neither gives a single space.
            return (firstName + ' ' + lastName, email);
        }
    }
}
