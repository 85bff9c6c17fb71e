/*
 * Token string plus the host that issued it, checked before the token is released.
 */
namespace Eltador.Account.Authentication;

public class AuthenticationToken
{
    public string Domain { get; set; } = null!;
    public string Token { get; set; } = null!;
}
