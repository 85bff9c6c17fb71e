/*
 * Fetches download URL records over HTTP through the shared transport: all of them with a GET, or
 * only those whose ids are posted. Both requests resolve a relative path against the configured
 * server URI.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
public class DownloadUrlClient : IDownloadUrlService
    {
        private readonly ClientSettings _settings;
        private readonly HttpTransport _transport;

        public DownloadUrlClient(HttpTransport transport, ClientSettings settings)
        {
            _settings = settings;
            _transport = transport;
        }

        /// <summary>
        /// Rebuilt on every access, so it follows the current settings' Uri; relative resolution
        /// drops the base's last segment unless it ends with a slash.
        /// </summary>
        private Uri DownloadUrlsUri => new Uri(_settings.Uri, StringTable.GetString(5434));

        public async Task<ICollection<DownloadUrlResponse>> GetAllDownloadUrls(CancellationToken cancellationToken = new CancellationToken()) => await HttpRequests.GetAsync<ICollection<DownloadUrlResponse>>(_transport, DownloadUrlsUri, cancellationToken).ConfigureAwait(false);

        public async Task<ICollection<DownloadUrlResponse>> GetDownloadUrls(ICollection<Guid> ids, CancellationToken cancellationToken = new CancellationToken())
        {
            // Resolved against the computed base, so the same trailing-slash rule applies.
            var requestUri = new Uri(DownloadUrlsUri, StringTable.GetString(7477));
            // The id collection travels as the request body.
            return await HttpRequests.PostAsync<ICollection<DownloadUrlResponse>>(_transport, requestUri, ids, cancellationToken).ConfigureAwait(false);
        }
    }
}
