using Eltador.Endpoints;
using Eltador.WebServices;

namespace Eltador.Localization;

public static class LocalizationWebServiceOptions
{
    /// <summary>
    /// Shared by every localization client; CultureInfo values are written by their culture name.
    /// </summary>
    public static ApiClientOptions ApiClientOptions { get; } = new();

    /// <summary>
    /// Base address per environment; the clients' paths start with "v1/".
    /// </summary>
    public static EndpointDependant<string> Endpoint { get; } = new()
    {
        Production = "https://api.vendor.example/localization/",
        Sandbox = "https://api-sandbox.vendor.example/localization/",
        Local = "https://localhost:44315/"
    };

    public static IWebServiceEndpoint UseLocalizationEndpoint(this IWebServiceEndpoints endpoints)
        => endpoints.CreateEndpoint(Endpoint);
}
