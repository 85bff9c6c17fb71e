/*
 * Stands in for account authentication in the standalone host, which has no sign-in: it reports no
 * account and a fixed status, and hands out no token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.ClickTracking;
using Eltador.UserAccounts;

namespace Eltador.Host;

/// <summary>
/// Always unauthenticated; subscriptions are discarded, so the events never fire.
/// </summary>
public class StandaloneChaosAuthenticationManager : IChaosAuthenticationManager
{
    /// <summary>
    /// No account id, which matches the fixed unauthenticated status below.
    /// </summary>
    public string AccountId => null;

    public AuthenticationStatus AuthenticationStatus => AuthenticationStatus.UNAUTHENTICATED;
    
    public event EventHandler<AccountUserAction> AccountAction
    {
        add {}
        remove {}
    }
    
    public event Action<AuthenticationStatus> AuthenticationStatusChanged
    {
        add {}
        remove {}
    }

    public Task<AuthenticationStatus> AuthenticateAsync(string login, string password,
        CancellationToken cancellationToken = default)
    {
        // Login and token clearing throw; use GetAuthenticationTokenAsync, which returns null.
        throw new NotImplementedException();
    }

    public void ClearAuthenticationToken()
    {
        throw new NotImplementedException();
    }

    public Task<string> GetAuthenticationTokenAsync(CancellationToken cancellationToken = default)
    {
        // Returns a task that has already completed with a null token, so awaiting callers get no
        // token at once and must handle null.
        return Task.FromResult<string>(null);
    }
}
