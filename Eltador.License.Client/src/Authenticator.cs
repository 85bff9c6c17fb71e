/*
 * Keeps at most one token from the injected provider and hands it out only for a matching domain.
 * AuthenticateAsync always drops the current token before asking the provider, then stores a
 * non-null result or stays unauthenticated. All status changes go through SetStatus, so
 * AuthenticationStatusChanged fires only when the status actually changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class Authenticator : IAuthenticationService, IAuthenticator
    {
        private readonly ITokenProvider tokenProvider;
        private AuthToken authToken;
        private AuthStatus authenticationStatus;

        public Authenticator(ITokenProvider tokenProvider)
        {
            this.tokenProvider = tokenProvider;
        }

        public AuthStatus AuthenticationStatus
        {
            get
            {
                return authenticationStatus;
            }
            private set
            {
                authenticationStatus = value;
            }
        }
        public event Action<AuthStatus> AuthenticationStatusChanged;
        /// <summary>
        /// Returns the stored token only if one exists and its domain matches (for example
        /// "Example.com" matches "example.com"); otherwise the returned Task itself is null, not a
        /// task holding null.
        /// </summary>
        public Task<string> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (authToken == null)
            {
                return null;
            }
            if (!DomainMatches(domain, authToken.Domain))
            {
                return null;
            }
            return Task.FromResult(authToken.Token);
        }

        public async Task<AuthStatus> AuthenticateAsync
        (
            string login
            , string password
            , CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            // Clearing first means a failed or throwing request leaves no earlier token behind. A
            // re-login from Authenticated therefore raises Unauthenticated and then Authenticated.
            ClearAuthenticationToken();
            AuthToken new_auth_token = await tokenProvider.RequestTokenAsync(login, password, cancellationToken).ConfigureAwait(false);
            if (new_auth_token == null)
            {
                return SetStatus(AuthStatus.Unauthenticated);
            }
            authToken = new_auth_token;
            return SetStatus(AuthStatus.Authenticated);
        }

        public void ClearAuthenticationToken()
        {
            authToken = null;
            SetStatus(AuthStatus.Unauthenticated);
        }

        /// <summary>
        /// Repeated clears raise no events because the status is unchanged. Returning the status
        /// lets AuthenticateAsync return it in one step.
        /// </summary>
        private AuthStatus SetStatus(AuthStatus status)
        {
            if (AuthenticationStatus != status)
            {
                AuthenticationStatus = status;
                AuthenticationStatusChanged?.Invoke(status);
            }
            return status;
        }

        /// <summary>
        /// Compares without regard to case or culture, and two null domains count as a match.
        /// </summary>
        private static bool DomainMatches(string requestedDomain, string tokenDomain)
        {
            if (String.Equals(requestedDomain, tokenDomain, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
