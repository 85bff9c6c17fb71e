using Eltador.Network;

namespace Eltador.Authentication;

/// <summary>
/// An HTTP provider that sends the signed-in user's token with each request.
/// </summary>
public interface IAuthenticateHttpProvider : IHttpProvider
{
}
