using Eltador.Endpoints;

namespace Eltador.LanguageReporting
{
    public static class LanguageReportingWebServiceOptions
    {
        /// <summary>
        /// Base address per environment of the language-report service.
        /// </summary>
        public static EndpointDependant<string> Endpoint { get; } = new()
        {
            Production = "https://api2.languagereport.example/languagereport/",
            Sandbox = "https://api2-sbx.languagereport.example/languagereport/",
            Local = "https://localhost:44330/languagereport/"
        };

        public static IWebServiceEndpoint UseLanguageReportingEndpoint(this IWebServiceEndpoints endpoints)
            => endpoints.CreateEndpoint(Endpoint);
    }
}
