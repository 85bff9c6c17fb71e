/*
 * Shape the getToken reply is read into; a null Token counts as failure.
 */
namespace Eltador.Account.Dto;

public class TokenData
{
    public string Token { get; set; }
}
