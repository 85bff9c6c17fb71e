using System.Collections.Concurrent;

namespace Eltador.Network
{
    /// <summary>
    /// The tokens of the signed-in users, one per authentication target (e.g. an SSO service), for this process.
    /// </summary>
    public class OAuthTokenCache
    {
        private readonly ConcurrentDictionary<string, OAuthTokenInfo> _tokens = new ConcurrentDictionary<string, OAuthTokenInfo>();

        public OAuthTokenInfo? Get(string authenticationTarget)
        {
            return _tokens.TryGetValue(authenticationTarget, out var token) ? token : null;
        }

        public void Set(string authenticationTarget, OAuthTokenInfo token)
        {
            _tokens[authenticationTarget] = token;
        }

        public bool Remove(string authenticationTarget)
        {
            return _tokens.TryRemove(authenticationTarget, out _);
        }
    }
}
