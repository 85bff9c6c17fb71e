using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.Versioning.Client
{
    /// <summary>
    /// The versioning service's client; it needs no sign-in.
    /// </summary>
    public class VersioningClient : ErrorHandlingApiClient, IVersioningClient
    {
        public VersioningClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
            : base(httpProvider, endpoint, "v1/")
        {
        }
    }
}
