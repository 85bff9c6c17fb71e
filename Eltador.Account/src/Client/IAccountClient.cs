/*
 * Token fetch the manager depends on; null signals rejected credentials or a missing token.
 */
using Eltador.Account.Authentication;

namespace Eltador.Account.Client;

public interface IAccountClient
{
    Task<AuthenticationToken?> GetTokenAsync(string login, string password, CancellationToken cancellationToken = default);
}
