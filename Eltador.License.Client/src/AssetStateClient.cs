/*
 * Fetches and saves the current user's asset states over HTTP, implementing IAssetStateService.
 * Both calls build their address from the configured base URI and send it through the authorized
 * client from the shared HttpClients, so reads and writes use the same credentials.
 */
using Eltador.AssetManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class AssetStateClient : IAssetStateService
    {
        private readonly ClientSettings settings;
        private readonly HttpClients clients;

        public AssetStateClient(HttpClients clients, ClientSettings settings)
        {
            this.settings = settings;
            this.clients = clients;
        }

        /// <summary>
        /// Rebuilt on every access, so it follows settings.Uri as it stands at call time.
        /// </summary>
        private Uri StatesUri => new Uri(settings.Uri, "api/states");

        public async Task<ICollection<AssetStateDto>> GetAssetStates()
        {
            var uri = new Uri(StatesUri, "users/self");
            // Reads of the current user's states go through the authorized client, as saving does.
            return await HttpRequests.GetAsync<ICollection<AssetStateDto>>(clients.Authorized, uri).ConfigureAwait(false);
        }

        public async Task SaveAssetStates(ICollection<AssetStateDto> assets)
        {
            var uri = new Uri(StatesUri, "users/self");
            await HttpRequests.PostAsync(clients.Authorized, uri, assets).ConfigureAwait(false);
        }
    }
}
