using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
#pragma warning disable 1591

    /// <summary>
    /// Handles communication with Eltador Asset Management.
    /// </summary>
    public class AssetMetadataGateway : IAssetMetadataService
    {
        private readonly ClientSettings _settings;
        private readonly HttpTransport _transport;

        /// <summary>
        /// Initializes the class with the specified client instance.
        /// </summary>
        /// <param name="transport">The HTTP client.</param>
        /// <param name="settings">The service settings.</param>
        public AssetMetadataGateway(HttpTransport transport,
            ClientSettings settings)
        {
            _settings = settings;
            _transport = transport;
        }

        #region Properties

        /// <summary>
        /// Gets the service URI for AssetLibrary.
        /// </summary>
        private Uri AssetLibraryUri
        {
            // A new Uri is built on every access. For its path segments to be appended rather than
            // replace the last segment, _settings.Uri must end with a slash. The trailing slash
            // here matters in the same way for the relative paths resolved against it.
            get { return new Uri(_settings.Uri, "AssetLibrary/v1.4/us-US/"); }
        }

        /// <summary>
        /// Gets the query service URI for AssetLibrary.
        /// </summary>
        private Uri QueryServiceUri
        {
            get { return new Uri(_settings.Uri, "AssetManagement/QueryService.svc/QueryAsset/"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a request for the metadata of an asset.
        /// </summary>
        /// <param name="assetId">The asset id.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The asset metadata.</returns>
        public async Task<AssetMetadataResponse> GetAssetMetadataAsync(Guid assetId, CultureInfo cultureInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The culture is formatted by its name, for example "de-DE", so the path becomes
            // get_asset_definition/{guid}/de-DE.
            Uri requestUri = new Uri(AssetLibraryUri,
                string.Format("get_asset_definition/{0}/{1}", assetId, cultureInfo));
            // ConfigureAwait(false) keeps continuations off the caller's synchronization context,
            // so a caller blocking on the task from a UI thread does not deadlock.
            LightweightAssetMetadataResponse response = await _transport.GetAsync<LightweightAssetMetadataResponse>(
                    requestUri, cancellationToken).ConfigureAwait(false);

            // The thumbnail URL must be an absolute URI string. A null or relative value makes the
            // Uri constructor throw before any metadata is returned.
            HttpResponseMessage thumbnailResponse = await _transport.GetResponseAsync(new Uri(response.ThumbnailDownloadUrl), cancellationToken).ConfigureAwait(false);

            // Only these fields are copied from the lightweight response. The thumbnail is filled
            // in separately as raw bytes.
            AssetMetadataResponse metadataResponse = new AssetMetadataResponse
            {
                Category = response.Category,
                ContentProvider = response.ContentProvider,
                Description = response.Description,
                Language = response.Language,
                Name = response.Name,
                Outline = response.Outline,
                Revision = response.Revision,
                Tags = response.Tags
            };
            // The body is read under the same cancellation token, so cancelling during the
            // download discards the metadata already copied.
            metadataResponse.Thumbnail = await ContentReader.ReadAsByteArrayAsync(thumbnailResponse.Content, cancellationToken).ConfigureAwait(false);

            return metadataResponse;
        }

        /// <summary>
        /// Creates a request for the metadata of an asset.
        /// </summary>
        /// <param name="request">The asset query request.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The asset metadata.</returns>
        public Task<AssetMetadataQueryResponse> QueryAssetMetadataAsync(AssetMetadataQueryRequest request, CultureInfo cultureInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the last path segment depends on the culture argument.
            Uri requestUri = new Uri(QueryServiceUri,
                $"QueryPublicAsset/en-US/{cultureInfo}");
            // The task is returned without awaiting it, so exceptions surface to the caller when
            // it awaits.
            return _transport.PostAsync<AssetMetadataQueryResponse>(requestUri, request, cancellationToken);
        }

        /// <summary>
        /// Creates a request to delete several assets at once.
        /// </summary>
        /// <param name="assetIds">The asset ids.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="ICollection{Guid}"/> returned by the service.</returns>
        public Task<ICollection<Guid>> GetAssetIds(ICollection<Guid> assetIds, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri requestUri = new Uri(AssetLibraryUri, "delete_assets");
            return _transport.PostAsync<ICollection<Guid>>(requestUri, assetIds, cancellationToken);
        }

        #endregion
    }
}
