using Eltador.Endpoints;

namespace Eltador.UserAccount;

public static class UserAccountWebServiceOptions
{
    /// <summary>
    /// Base address per environment.
    /// </summary>
    public static EndpointDependant<string> Endpoint { get; } = new()
    {
        Production = "https://api.vendor.example/user-account/",
        Sandbox = "https://api-sandbox.vendor.example/user-account/",
        Local = "https://localhost:44335/"
    };

    public static IWebServiceEndpoint UseUserAccountEndpoint(this IWebServiceEndpoints endpoints)
        => endpoints.CreateEndpoint(Endpoint);
}
