/*
 * Wraps the generic OAuth provider with fixed authorize and token endpoints, a client id and a
 * local redirect address, and exposes it through the collaboration authenticator interface.
 * AuthenticateAsync runs the browser sign-in through LoginAsync. IsAuthenticated and
 * GetAuthenticatedPartyAsync only inspect the token info the base class holds, and
 * RetractAuthentication hands over to Logout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Collaboration;
using Eltador.Network;

namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// Sign-in to BIM Track (OAuth authorization code through the browser), which the BIM Track
    /// API client and the collaboration mode authenticate with.
    /// </summary>
    public class BimTrackOAuthProvider : OAuthProvider, ICollaborationAuthenticator
    {
        private const string AuthenticationTarget = "BIM Track";
        private const string AuthorizeUri = "https://auth.bimtrackapp.co/connect/authorize";
        private const string TokenUri = "https://auth.bimtrackapp.co/connect/token";
        private const string ClientId = "YOUR_CLIENT_ID";

        public BimTrackOAuthProvider(IHttpProvider httpProvider, OAuthTokenCache tokenCache, ILogger logger)
            : base(httpProvider, tokenCache, AuthenticationTarget, OutsideServices.GetAddress(AuthorizeUri), OutsideServices.GetAddress(TokenUri), ClientId, null,
                GetLocalRedirectUri(), logger)
        {
        }

        /// <summary>
        /// True whenever the base class holds token info; expiry is not checked here.
        /// </summary>
        public bool IsAuthenticated => AccessTokenInfo != null;

        /// <summary>
        /// A refused or cancelled sign-in returns false.
        /// </summary>
        public async Task<bool> AuthenticateAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await LoginAsync(null, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (Exception exception) when (exception is InvalidOperationException or OperationCanceledException or ObjectDisposedException)
            {
                // Only these three exception types turn into false; exceptions of any other type
                // propagate to the caller.
                return false;
            }
        }

        public Task<string> GetAuthenticatedPartyAsync()
        {
            // The party is the fixed service name, not the signed-in user; null when no token info
            // is held.
            return Task.FromResult(IsAuthenticated ? AuthenticationTarget : null);
        }

        public void RetractAuthentication()
        {
            Logout();
        }
    }
}
