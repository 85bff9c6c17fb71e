using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Endpoints;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.ClickTracking.Client
{
    /// <summary>
    /// Posts reports to "v1/reports" of the click-tracking service; it needs no sign-in.
    /// </summary>
    public class ClickTrackingClient : ApiClient, IClickTrackingClient
    {
        public ClickTrackingClient(IHttpProvider httpProvider, IWebServiceEndpoints endpoints)
            : base(httpProvider, endpoints.UseClickTrackingEndpoint(), "v1/")
        {
        }

        public async Task SendReportAsync(string json, CancellationToken cancellationToken)
        {
            // The report is already JSON, so it is sent as it is rather than serialized again.
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await SendAsync(HttpMethod.Post, ToAbsoluteUri("reports"), content, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }
}
