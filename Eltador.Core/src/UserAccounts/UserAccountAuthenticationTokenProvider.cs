/*
 * Hands out the authentication manager's token only for requests to one fixed domain or its
 * subdomains. For every other domain no token is fetched.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Authentication;

namespace Eltador.UserAccounts
{
    /// <summary>
    /// Provides authentication token for webservice client requests
    /// </summary>
    public class UserAccountAuthenticationTokenProvider : IAuthenticationTokenProvider
    {
        private readonly IChaosAuthenticationManager _authenticationManager;

        public UserAccountAuthenticationTokenProvider(IChaosAuthenticationManager authenticationManager)
        {
            _authenticationManager = authenticationManager;
        }

        /// <inheritdoc />
        public Task<string> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default)
        {
            if (!IsHostAllowed(domain))
            {
                return null;
            }

            return _authenticationManager.GetAuthenticationTokenAsync(cancellationToken);
        }

        /// <summary>
        /// Host must be non-null. Matching ignores case and takes the domain itself or any name
        /// ending in "." plus the domain, so "api.&lt;domain&gt;" passes but "x&lt;domain&gt;"
        /// without the dot does not.
        /// </summary>
        private static bool IsHostAllowed(string requestedDomain)
        {
            return string.Equals(requestedDomain, "vendor.example", StringComparison.InvariantCultureIgnoreCase)
                   || requestedDomain.EndsWith(".vendor.example", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
