/*
 * Fetches asset data over HTTP through a shared transport, resolving every endpoint against
 * settings.Uri. OpenFileStream sends a GET to an absolute URI with a four-minute timeout and
 * returns the response body as a stream. GetAssetNames and GetAssetCounts post the whole
 * identifier collection to endpoints under the assets root. Each then turns the returned list into
 * a dictionary keyed by asset identifier.
 */
namespace LicenseClient

{

    using System;

    using System.Collections.Generic;

    using System.IO;

    using System.Linq;

    using System.Net.Http;

    using System.Threading;

    using System.Threading.Tasks;

    using Eltador.AssetManagement;



    public class AssetDownloadClient : IAssetLookupService

    {

        private readonly ClientSettings settings;



        private readonly HttpTransport transport;



        /// <summary>
        /// Only the GET in OpenFileStream receives this timeout; the two POST calls are made
        /// without one.
        /// </summary>
        private readonly TimeSpan timeout = TimeSpan.FromMinutes(4);



        public AssetDownloadClient(HttpTransport transport, ClientSettings settings)

        {

            this.settings = settings;

            this.transport = transport;

        }



        /// <summary>
        /// Rebuilt on every access from the base URI plus a StringTable segment; under standard
        /// relative resolution, a base without a trailing slash loses its last path segment.
        /// </summary>
        private Uri RootAssetsUri => new Uri(this.settings.Uri, StringTable.GetString(5300));



        public async Task<Stream> OpenFileStream(string remoteUri, CancellationToken cancellationToken = default)

        {

            var response = await HttpRequests

                                 .GetResponseAsync(this.transport, new Uri(remoteUri), cancellationToken, this.timeout)

                                 .ConfigureAwait(false);



            return await ContentReader.ReadAsStreamAsync(response.Content, cancellationToken).ConfigureAwait(false);

        }



        public async Task<Dictionary<Guid, string>> GetAssetNames(

            ICollection<Guid> assetIdentifiers,

            CancellationToken cancellationToken = default)

        {

            var uri = new Uri(this.RootAssetsUri, StringTable.GetString(7323));



            var response = await HttpRequests

                               .PostAsync<ICollection<DownloadUrlResponse>>(this.transport, uri, assetIdentifiers, cancellationToken)

                               .ConfigureAwait(false);



            // ToDictionary throws ArgumentException if the response repeats an Identifier, so a
            // duplicate entry fails the whole call.
            return response.ToDictionary(_ => _.Identifier, _ => _.Url);

        }



        public async Task<Dictionary<Guid, int>> GetAssetCounts(

            ICollection<Guid> assetIdentifiers,

            CancellationToken cancellationToken = default)

        {

            var uri = new Uri(this.RootAssetsUri, StringTable.GetString(7272));



            var response = await HttpRequests

                               .PostAsync<ICollection<AssetRevisionDto>>(this.transport, uri, assetIdentifiers, cancellationToken)

                               .ConfigureAwait(false);



            // Each identifier maps to the Revision of its returned item.
            return response.ToDictionary(_ => _.Identifier, _ => _.Revision);

        }

    }

}
