using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Eltador.Network
{
    /// <summary>
    /// Sign-in with OAuth 2.0 (authorization code): the browser opens the authorize page, the reply comes back to a
    /// listener on the loopback redirect address, and the code is exchanged for tokens at the token address. The token
    /// is kept in the <see cref="OAuthTokenCache"/> under the authentication target and refreshed when it expires.
    /// </summary>
    public class OAuthProvider
    {
        private readonly IHttpProvider _httpProvider;
        private readonly OAuthTokenCache _tokenCache;
        private readonly string _authenticationTarget;
        private readonly string _authorizeUri;
        private readonly string _tokenUri;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _redirectUri;
        private readonly ILogger _logger;

        public OAuthProvider(IHttpProvider httpProvider, OAuthTokenCache tokenCache, string authenticationTarget, string authorizeUri,
            string tokenUri, string clientId, string clientSecret, string redirectUri, ILogger logger)
        {
            _httpProvider = httpProvider;
            _tokenCache = tokenCache;
            _authenticationTarget = authenticationTarget;
            _authorizeUri = authorizeUri;
            _tokenUri = tokenUri;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _redirectUri = redirectUri;
            _logger = logger;
        }

        /// <summary>
        /// Raised when a user signs in or out.
        /// </summary>
        public event EventHandler AuthenticationChanged;

        /// <summary>
        /// The stored token, also when it has expired; null when nobody is signed in.
        /// </summary>
        public OAuthTokenInfo? AccessTokenInfo => _tokenCache.Get(_authenticationTarget);

        /// <summary>
        /// A loopback address on a free port (RFC 8252), where the browser hands the sign-in result back.
        /// </summary>
        protected static string GetLocalRedirectUri()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Signs in through the browser; <paramref name="loginHint"/> (e.g. an e-mail address) is prefilled when given.
        /// Throws <see cref="InvalidOperationException"/> when the sign-in is refused.
        /// </summary>
        public async Task<OAuthTokenInfo> LoginAsync(string loginHint, CancellationToken cancellationToken = default)
        {
            var state = Guid.NewGuid().ToString("N");
            var query = new Dictionary<string, string>
            {
                ["response_type"] = "code",
                ["client_id"] = _clientId,
                ["redirect_uri"] = _redirectUri,
                ["state"] = state
            };
            if (!string.IsNullOrEmpty(loginHint))
            {
                query["login_hint"] = loginHint;
            }

            using var listener = new HttpListener();
            listener.Prefixes.Add(_redirectUri);
            listener.Start();
            Process.Start(new ProcessStartInfo(_authorizeUri + "?" + ToQuery(query)) { UseShellExecute = true });

            string code;
            using (cancellationToken.Register(listener.Stop))
            {
                var context = await listener.GetContextAsync().ConfigureAwait(false);
                var error = context.Request.QueryString["error"];
                code = context.Request.QueryString["code"];
                if (error == null && (code == null || context.Request.QueryString["state"] != state))
                {
                    error = "invalid_response";
                }

                OnAuthenticationResultReceived(context, error);
                if (error != null)
                {
                    throw new InvalidOperationException($"Sign-in to {_authenticationTarget} failed: {error}");
                }
            }

            var token = await RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = _redirectUri
            }, cancellationToken).ConfigureAwait(false);
            _tokenCache.Set(_authenticationTarget, token);
            AuthenticationChanged?.Invoke(this, EventArgs.Empty);
            return token;
        }

        /// <summary>
        /// A token that has not expired: the stored one, or one refreshed with its refresh token. Null when nobody is
        /// signed in; a failed refresh signs out and throws.
        /// </summary>
        public async Task<OAuthTokenInfo?> GetSafeAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var token = AccessTokenInfo;
            if (token == null || token.Value.Validate())
            {
                return token;
            }

            if (string.IsNullOrEmpty(token.Value.RefreshToken))
            {
                Logout();
                throw new InvalidOperationException($"The sign-in to {_authenticationTarget} has expired.");
            }

            try
            {
                var refreshed = await RequestTokenAsync(new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = token.Value.RefreshToken
                }, cancellationToken).ConfigureAwait(false);
                _tokenCache.Set(_authenticationTarget, refreshed);
                return refreshed;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogException(ex);
                Logout();
                throw;
            }
        }

        public void Logout()
        {
            if (_tokenCache.Remove(_authenticationTarget))
            {
                AuthenticationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Answers the browser: a short page that says whether the sign-in worked.
        /// </summary>
        protected virtual void OnAuthenticationResultReceived(HttpListenerContext context, string oauthError)
        {
            var text = oauthError == null
                ? "Signed in. You can close this window."
                : "Sign-in failed: " + WebUtility.HtmlEncode(oauthError);
            var body = Encoding.UTF8.GetBytes($"<html><body><p>{text}</p></body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private async Task<OAuthTokenInfo> RequestTokenAsync(Dictionary<string, string> form, CancellationToken cancellationToken)
        {
            form["client_id"] = _clientId;
            form["client_secret"] = _clientSecret;
            var request = new HttpRequestMessage(HttpMethod.Post, _tokenUri) { Content = new FormUrlEncodedContent(form) };
            using var response = await _httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var json = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            var expiresIn = json.Value<double?>("expires_in") ?? 0;
            return new OAuthTokenInfo(DateTimeOffset.Now.AddSeconds(expiresIn), json.Value<string>("access_token"), json.Value<string>("refresh_token"));
        }

        private static string ToQuery(Dictionary<string, string> values)
        {
            var parts = new List<string>();
            foreach (var pair in values)
            {
                parts.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            }

            return string.Join("&", parts);
        }
    }
}
