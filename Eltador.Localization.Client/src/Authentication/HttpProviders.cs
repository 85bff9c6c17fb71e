using Eltador.Network;

namespace Eltador.Authentication;

/// <inheritdoc />
public class HttpProviders : IHttpProviders
{
    public HttpProviders(IHttpProvider httpProvider, IAuthenticateHttpProvider authenticateHttpProvider)
    {
        Unauthorized = httpProvider;
        Authorized = authenticateHttpProvider;
    }

    public IHttpProvider Authorized { get; }

    public IHttpProvider Unauthorized { get; }
}
