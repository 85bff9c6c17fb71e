/*
 * Builds the production and sandbox providers, each with its own host, client secret and success
 * page, sharing one HTTP provider, token cache and logger.
 */
using Eltador.Network;

namespace Eltador.UserAccounts
{
    public class ChaosOAuthProviders
    {
        public ChaosOAuthProviders(IHttpProvider httpProvider, OAuthTokenCache oAuthTokenCache, ILogger logger)
        {
            Production = new ChaosOAuthProvider("https://sso.vendor.example", "YOUR_PRODUCTION_CLIENT_SECRET",
                "https://accounts.vendor.example/login/success/", httpProvider, oAuthTokenCache, logger);
            Sandbox = new ChaosOAuthProvider("https://dev.sso.vendor.example", "YOUR_SANDBOX_CLIENT_SECRET",
                "https://dev.accounts.vendor.example/login/success/", httpProvider, oAuthTokenCache, logger);
        }

        public ChaosOAuthProvider Production { get; }

        public ChaosOAuthProvider Sandbox { get; }
    }
}
