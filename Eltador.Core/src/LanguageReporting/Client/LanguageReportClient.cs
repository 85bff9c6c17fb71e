using Eltador.Endpoints;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.LanguageReporting.Client
{
    /// <summary>
    /// The language-report service's client; it takes its endpoint from the shared environment selection.
    /// </summary>
    public class LanguageReportClient : ErrorHandlingApiClient, ILanguageReportClient
    {
        public LanguageReportClient(IHttpProvider httpProvider, IWebServiceEndpoints endpoints)
            : base(httpProvider, endpoints.UseLanguageReportingEndpoint(), "v1/")
        {
        }
    }
}
