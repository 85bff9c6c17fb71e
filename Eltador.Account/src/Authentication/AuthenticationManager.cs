/*
 * Keeps one token in memory after a login through the account client and gives it out only for the
 * host it was issued for. Each login first clears the old token, so a failed or thrown attempt
 * leaves the manager unauthenticated. Every status change passes through one setter, which raises
 * the event only on a real change.
 */
using Eltador.Account.Client;
using Eltador.Authentication;

namespace Eltador.Account.Authentication;

public class AuthenticationManager : IAuthenticationManager, IAuthenticationTokenProvider
{
    private readonly IAccountClient _accountClient;
    
    private AuthenticationToken _token;
    public AuthenticationStatus AuthenticationStatus { get; private set; }
    public event Action<AuthenticationStatus> AuthenticationStatusChanged;

    public AuthenticationManager(IAccountClient accountClient)
    {
        _accountClient = accountClient;
    }

    public Task<string?> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default)
    {
        if (_token == null)
            return Task.FromResult<string?>(null);

        // Exact, case-insensitive host match: a host differing only in letter case passes, but a
        // subdomain or any other host gets null.
        if (!IsHostAllowed(domain, _token.Domain))
            return Task.FromResult<string?>(null);

        return Task.FromResult<string?>(_token.Token);
    }

    public async Task<AuthenticationStatus> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default)
    {
        ClearAuthenticationToken();
        
        var token = await _accountClient.GetTokenAsync(login, password, cancellationToken).ConfigureAwait(false);
        
        if (token == null)
            return SetAuthenticationStatus(AuthenticationStatus.UNAUTHENTICATED);

        _token = token;
        
        return SetAuthenticationStatus(AuthenticationStatus.AUTHENTICATED);
    }

    public void ClearAuthenticationToken()
    {
        // null! only quiets the nullable checker; the token getter tests for null.
        _token = null!;
        SetAuthenticationStatus(AuthenticationStatus.UNAUTHENTICATED);
    }

    private AuthenticationStatus SetAuthenticationStatus(AuthenticationStatus value)
    {
        // So clearing twice in a row raises the event once at most.
        if (AuthenticationStatus != value)
        {
            AuthenticationStatus = value;
            AuthenticationStatusChanged?.Invoke(value);
        }

        return value;
    }
    
    private static bool IsHostAllowed(string requestedDomain, string tokenDomain)
    {
        if (string.Equals(requestedDomain, tokenDomain, StringComparison.InvariantCultureIgnoreCase))
            return true;

        return false;
    }
}
