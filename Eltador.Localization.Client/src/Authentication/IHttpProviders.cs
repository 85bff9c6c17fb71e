using Eltador.Network;

namespace Eltador.Authentication;

/// <summary>
/// The two ways a client sends requests: with the signed-in user's token, or without it (e.g. to pre-signed
/// download and upload addresses).
/// </summary>
public interface IHttpProviders
{
    IHttpProvider Authorized { get; }

    IHttpProvider Unauthorized { get; }
}
