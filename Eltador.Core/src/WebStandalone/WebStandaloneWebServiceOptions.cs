using Eltador.Endpoints;

namespace Eltador.WebStandalone
{
    public static class WebStandaloneWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the web standalone service (account and license-based packages).
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.webstandalone.example/webstandalone/",
            Sandbox = "https://api2-sbx.webstandalone.example/webstandalone/",
            Local = "https://localhost:44330/webstandalone/"
        };

        public static IWebServiceEndpoint UseWebStandaloneEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
