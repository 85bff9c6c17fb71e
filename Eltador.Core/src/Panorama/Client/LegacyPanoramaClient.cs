using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.Panorama.Client
{
    /// <summary>
    /// Reads upload states from the older panorama service; it needs no sign-in.
    /// </summary>
    public class LegacyPanoramaClient : ErrorHandlingApiClient, ILegacyPanoramaClient
    {
        public LegacyPanoramaClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
            : base(httpProvider, endpoint, string.Empty)
        {
        }

        public async Task<IEnumerable<PanoramaServerStateData>> GetPanoramaStatesAsync(ICollection<string> viewIds)
        {
            // No ids, no request.
            if (viewIds.Count == 0)
            {
                return Enumerable.Empty<PanoramaServerStateData>();
            }

            return await GetAsync<PanoramaServerStateData[]>("states?ids=" + string.Join(",", viewIds)).ConfigureAwait(false);
        }
    }
}
