/*
 * Fetches server state records for a collection of names with a single unauthorized GET request,
 * skipping the request when the collection is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Panorama;

namespace LicenseClient
{
	public class ServerStateFetcher : ApiClientBase, IPanoramaStateService
	{
		public ServerStateFetcher(HttpClients httpClients, ClientSettings settings)
			: base(httpClients, settings, "PanoramaWebServerStateServices")
		{
		}

		public async Task<IEnumerable<PanoramaServerStateData>> GetServerStates(ICollection<string> names)
		{
			// An empty collection returns an empty list without any HTTP call; a null collection
			// throws here.
			if (!names.Any())
				return new List<PanoramaServerStateData>();

			// All names are joined into one request, using a separator taken from the string
			// table.
			return await ((ServerApiClient)this).Unauthorized.GetAsync<PanoramaServerStateData[]>(StringTable.GetString(5963) + string.Join(StringTable.GetString(5976), names)).ConfigureAwait(false);
		}
	}
}
