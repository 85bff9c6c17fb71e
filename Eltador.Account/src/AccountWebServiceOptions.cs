/*
 * Holds shared client options and per-environment base addresses for the account web service.
 */
using Eltador.Endpoints;
using Eltador.WebServices;

namespace Eltador.Account;

public static class AccountWebServiceOptions
{
    public static ApiClientOptions ApiClientOptions { get; } = new()
    {
        
    };
    public static EndpointDependant<string> Endpoint { get; } = new()
    {
        Production = "https://api2.service.example/v6/",
        Sandbox = "https://api2-sbx.service.example/v6/",
        Local = "https://api2-sbx.service.example/v6/",
    };
    
    /// <summary>
    /// Extension hook for endpoint setup; the Local entry points at the same address as Sandbox.
    /// </summary>
    public static IWebServiceEndpoint UseAccountEndpoint(this IWebServiceEndpoints endpoints)
        => endpoints.CreateEndpoint(Endpoint);
}
