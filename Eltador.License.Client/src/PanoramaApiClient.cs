/*
 * Sends panorama and migration requests through two HTTP helpers from the base class. Unauthorized
 * handles ongoing-request metadata, state lookups by id, cancellation and raw byte transfers to
 * caller-supplied URLs. Authorized handles account-scoped panorama calls and migration. Endpoint
 * paths come from StringTable entries, and some are formatted with a Guid. Upload and download
 * targets arrive as URL strings rather than table entries.
 */
namespace LicenseClient
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Eltador.Panorama;

    public class PanoramaApiClient : ApiClientBase, IPanoramaClient
    {
        public PanoramaApiClient(HttpClients httpClients, ClientSettings settings)
            : base(httpClients, settings, "")
        {
        }

        public async Task<OngoingPanoramaRequest> GetOngoingRequest(PanoramaMetaData metaData)
        {
            return await this.Unauthorized.PostAsync<OngoingPanoramaRequest>(metaData, StringTable.GetString(375)).ConfigureAwait(false);
        }

        public async Task CancelPanoramaRequest(string url)
        {
            // The url must be absolute, because new Uri throws on a relative or malformed string
            // before any request is made.
            await this.Unauthorized.GetAsync(new Uri(url), CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<ICollection<PanoramaServerStateData>> GetServerStatesByIds(ICollection<Guid> ids)
        {
            // The server's array result is returned directly as the ICollection, since arrays
            // implement that interface.
            return await this.Unauthorized.PostAsync<PanoramaServerStateData[]>(ids, StringTable.GetString(6350)).ConfigureAwait(false);
        }

        public async Task<AccountPanoramaUploadData> GetUploadData()
        {
            return await this.Authorized.GetAsync<AccountPanoramaUploadData>(StringTable.GetString(6287)).ConfigureAwait(false);
        }

        public async Task<AccountPanoramaServerStateData> CreateAccountPanorama(AccountPanoramaMetaData metaData)
        {
            return await this.Authorized.PostAsync<AccountPanoramaServerStateData>(metaData, StringTable.GetString(6083)).ConfigureAwait(false);
        }

        public async Task<AccountPanoramaServerStateData> GetAccountPanorama(Guid accountId)
        {
            // The template from entry 5979 is filled with accountId by string.Format, so the Guid
            // appears in its default hyphenated form.
            return await this.Authorized.GetAsync<AccountPanoramaServerStateData>(string.Format(StringTable.GetString(5979), accountId)).ConfigureAwait(false);
        }

        public async Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramas(CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.Authorized.GetAsync<AccountPanoramaServerStateData[]>(StringTable.GetString(6144), cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> PanoramaExists(Guid panoramaId)
        {
            // Uses the same template as GetAccountPanorama but fills it with panoramaId, and
            // ExistsAsync turns the reply into a bool instead of a body.
            return await this.Authorized.ExistsAsync(string.Format(StringTable.GetString(5979), panoramaId), CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<AccountPanoramaUploadData> GetPanoramaUploadData(Guid accountId)
        {
            // Differs from GetUploadData by formatting accountId into its path, so the upload data
            // is scoped to that account.
            return await this.Authorized.GetAsync<AccountPanoramaUploadData>(string.Format(StringTable.GetString(6214), accountId)).ConfigureAwait(false);
        }

        public async Task<AccountPanoramaServerStateData> ReplaceAccountPanorama(AccountPanoramaReplaceRequest request)
        {
            return await this.Authorized.PostAsync<AccountPanoramaServerStateData>(request, StringTable.GetString(6020)).ConfigureAwait(false);
        }

        public async Task<byte[]> DownloadPanoramaBytes(string url)
        {
            HttpResponseMessage response = await this.Unauthorized.GetAsync(new Uri(url), CancellationToken.None).ConfigureAwait(false);
            // A non-success status throws HttpRequestException here, before the body is read, so
            // an error body is never returned as panorama bytes.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        public async Task UploadPanorama(byte[] data, string uriText, IProgress<CopyProgress> progress, CancellationToken cancellationToken)
        {
            Uri uri = new Uri(uriText);
            // The whole byte array is wrapped together with the caller's progress reporter, and
            // the same reporter is used for the entire PUT.
            ChunkedProgressContent content = new ChunkedProgressContent(data, progress);
            // The content type must be set before PutAsync, because content headers go out with
            // the request.
            content.Headers.ContentType = new MediaTypeHeaderValue(StringTable.GetString(6416));
            // The cancellation token flows into the PUT, and the using block disposes the response
            // once its status has been checked.
            using (HttpResponseMessage response = await this.Unauthorized.PutAsync(content, uri, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task<Uri> GetMigrationUri(MigrationRequest request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await this.Authorized.PostAsync(request, StringTable.GetString(6177), cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // Location is null if the server omits that header, even when the status is a success.
            return response.Headers.Location;
        }

        public async Task UpdateMigration(MigrationUpdateRequest request, CancellationToken cancellationToken)
        {
            // The response status is checked, so a failing status code throws from this method.
            using (HttpResponseMessage response = await this.Authorized.PutAsync(request, StringTable.GetString(6361), cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
