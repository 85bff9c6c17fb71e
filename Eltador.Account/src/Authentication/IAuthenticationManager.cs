/*
 * Login-facing view of the manager: start a login, drop the token, and watch the status through a
 * property or a change event.
 */
namespace Eltador.Account.Authentication;

public interface IAuthenticationManager
{
    event Action<AuthenticationStatus> AuthenticationStatusChanged;
    AuthenticationStatus AuthenticationStatus { get; }
    Task<AuthenticationStatus> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default);
    void ClearAuthenticationToken();
}
