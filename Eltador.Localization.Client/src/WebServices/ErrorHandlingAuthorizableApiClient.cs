using Eltador.Authentication;

namespace Eltador.WebServices;

/// <summary>
/// An API client with two senders for the same path: <see cref="Authorized"/> sends the signed-in user's token,
/// <see cref="Unauthorized"/> sends none.
/// </summary>
public class ErrorHandlingAuthorizableApiClient
{
    public ErrorHandlingAuthorizableApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, string relativeUri)
    {
        Authorized = new ErrorHandlingApiClient(httpProviders.Authorized, endpoint, relativeUri);
        Unauthorized = new ErrorHandlingApiClient(httpProviders.Unauthorized, endpoint, relativeUri);
    }

    protected ErrorHandlingApiClient Authorized { get; }

    protected ErrorHandlingApiClient Unauthorized { get; }

    /// <summary>
    /// Applies the options to both senders.
    /// </summary>
    public void UseOptions(ApiClientOptions options)
    {
        Authorized.UseOptions(options);
        Unauthorized.UseOptions(options);
    }
}
