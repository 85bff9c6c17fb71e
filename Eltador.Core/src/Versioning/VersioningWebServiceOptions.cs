/*
 * Holds the versioning service's base address for each environment. It also adds an extension that
 * turns an IWebServiceEndpoints into the endpoint for that address.
 */
using Eltador.Endpoints;

namespace Eltador.Versioning
{
    public static class VersioningWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the versioning service.
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.versioning.example/versioning/",
            Sandbox = "https://api2-sbx.versioning.example/versioning/",
            Local = "https://localhost:44330/versioning/"
        };

        /// <summary>
        /// Gives all three environment addresses to CreateEndpoint in one call.
        /// </summary>
        public static IWebServiceEndpoint UseVersioningEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
