/*
 * Resolves names to Guids with a single authorized JSON POST of the names to a path under the
 * configured service Uri.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Eltador.AssetManagement;

namespace LicenseClient
{
	public class PageClient : IIdentityResolver
	{
		private readonly HttpClients _token;
		private readonly ClientSettings _clients;

		public PageClient(HttpClients token, ClientSettings clients)
		{
			_token = token;
			_clients = clients;
		}

		private Uri BaseUri => new Uri(_clients.Uri, StringTable.GetString(5279));

		public async Task<Guid> ResolveId(String name)
		{
			var assetids = await ResolveIds(new[] { name }).ConfigureAwait(false);
			// Only the Guid of the first returned pair is used, and an empty reply makes this
			// index throw ArgumentOutOfRangeException.
			return assetids[0].Item1;
		}

		public Task<List<Tuple<Guid, String>>> ResolveIds(IEnumerable<String> names)
		{
			var uri = new Uri(BaseUri, StringTable.GetString(5490));

			return HttpRequests.PostJsonAsync<List<Tuple<Guid, String>>>(_token.Authorized, uri, names);
		}
	}
}
