using Eltador.Endpoints;

namespace Eltador.ClickTracking
{
    public static class ClickTrackingWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the click-tracking service.
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.clicktracking.example/clicktracking/",
            Sandbox = "https://api2-sbx.clicktracking.example/clicktracking/",
            Local = "https://localhost:44330/clicktracking/"
        };

        public static IWebServiceEndpoint UseClickTrackingEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
