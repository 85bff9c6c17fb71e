/*
 * Request body for the getToken post, filled from the login and password.
 */
namespace Eltador.Account.Dto;

public class LoginRequest
{
    public string Username { get; set; }
    public string Password { get; set; }
}
