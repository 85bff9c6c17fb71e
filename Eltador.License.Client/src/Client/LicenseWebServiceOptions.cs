using Eltador.Endpoints;

namespace Eltador.License.Client
{
    public static class LicenseWebServiceOptions
    {
        /// <summary>
        /// Base address per environment; the first commit hides the real ones, so these follow the other services.
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api.vendor.example/license/",
            Sandbox = "https://api-sandbox.vendor.example/license/",
            Local = "https://localhost:44345/license/"
        };

        public static IWebServiceEndpoint UseLicenseEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
