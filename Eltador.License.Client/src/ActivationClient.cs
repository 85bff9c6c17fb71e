/*
 * Serializes a license request to JSON and posts it to a URI from the app settings, with one extra
 * header whose value is chosen by the configured endpoint type. The response is disposed without
 * being read, so the returned task completes once the post completes.
 */
namespace LicenseClient
{
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Eltador.Endpoints;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class ActivationClient : INotifier
    {
        private readonly HttpTransport transport;
        private readonly IAppSettings settings;

        public ActivationClient (
            HttpTransport httpTransport,
            IAppSettings appSettings)
        {
            transport = httpTransport;
            settings = appSettings;
        }

        /// <summary>
        /// Read from settings on each send, so a changed setting takes effect on the next call.
        /// </summary>
        private System.Uri EndpointUri => settings.SettingValueTwelve.Uri;

        /// <summary>
        /// CleanUp and PostBuild share the same header value; Apply has its own.
        /// </summary>
        private static readonly Dictionary<EndpointType, string> EndpointHeaders = new Dictionary<EndpointType, string>
        {
            { EndpointType.Apply, StringTable.GetString(2612) },
            { EndpointType.CleanUp, StringTable.GetString(2653) },
            { EndpointType.PostBuild, StringTable.GetString(2653) }
        };

        /// <summary>
        /// Any endpoint type not among the three keys makes the indexer throw KeyNotFoundException
        /// before anything is sent.
        /// </summary>
        private string EndpointHeaderValue => EndpointHeaders[settings.Endpoint];

        public async Task SendMessage (LicenseRequest license)
        {
            string jsonContent = JsonConvert.SerializeObject(license);
            var httpContent = new StringContent(jsonContent, Encoding.UTF8, StringTable.GetString(5930));
            httpContent.Headers.Add(StringTable.GetString(6878), EndpointHeaderValue);
            // The body is never inspected; the using block only disposes the response.
            using (var responseMessage = await HttpRequests.PostAsync(transport, EndpointUri, httpContent).ConfigureAwait(false))
            {
            }
        }
    }
}
