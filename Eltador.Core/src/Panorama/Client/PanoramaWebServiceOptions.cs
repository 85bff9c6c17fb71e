using Eltador.Endpoints;

namespace Eltador.Panorama.Models
{
    public static class PanoramaWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the panorama service (account and anonymous panoramas).
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.panorama.example/panorama/",
            Sandbox = "https://api2-sbx.panorama.example/panorama/",
            Local = "https://localhost:44330/panorama/"
        };

        /// <summary>
        /// The older panorama service; it has one address for every environment but the local one.
        /// </summary>
        public static EndpointDependant<string> LegacyEndpoint { get; } = new()
        {
            Production = "https://panorama.vendor.example/api/",
            Sandbox = "https://panorama.vendor.example/api/",
            Local = "https://localhost:44330/legacy-panorama/"
        };

        public static IWebServiceEndpoint UsePanoramaEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);

        public static IWebServiceEndpoint UseLegacyPanoramaEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(LegacyEndpoint);
    }
}
