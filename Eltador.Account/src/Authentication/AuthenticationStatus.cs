/*
 * Login state; its zero default, UNAUTHENTICATED, is what a new manager starts with.
 */
namespace Eltador.Account.Authentication;

public enum AuthenticationStatus
{
    UNAUTHENTICATED,
    AUTHENTICATED
}
