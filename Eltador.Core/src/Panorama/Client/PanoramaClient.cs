using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Authentication;
using Eltador.Panorama.Dto;
using Eltador.WebServices;
using Eltador.WebServices.Errors;

namespace Eltador.Panorama.Client
{
    /// <summary>
    /// Account panoramas go under "account/panoramas/" with the user's token; anonymous uploads and their states go
    /// under "panoramas/" without one. Images travel to and from the addresses the service hands out.
    /// </summary>
    public class PanoramaClient : ErrorHandlingAuthorizableApiClient, IPanoramaClient
    {
        public PanoramaClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
            : base(httpProviders, endpoint, "v1/")
        {
        }

        public Task<AccountPanoramaUploadData> RequestAccountPanoramaUploadAsync()
        {
            return Authorized.PostAsync<AccountPanoramaUploadData>(null, "account/panoramas/upload-target");
        }

        public Task<AccountPanoramaServerStateData> FinishAccountPanoramaUploadAsync(AccountPanoramaMetaData metaData)
        {
            return Authorized.PostAsync<AccountPanoramaServerStateData>(metaData, "account/panoramas");
        }

        public Task<AccountPanoramaUploadData> RequestAccountPanoramaReplaceAsync(Guid targetId)
        {
            return Authorized.PostAsync<AccountPanoramaUploadData>(null, $"account/panoramas/{targetId:D}/upload-target");
        }

        public Task<AccountPanoramaServerStateData> FinishAccountPanoramaReplaceAsync(AccountPanoramaReplaceRequest request)
        {
            return Authorized.PutAsync<AccountPanoramaServerStateData>(request, $"account/panoramas/{request.PanoramaGuid:D}");
        }

        public Task<AccountPanoramaServerStateData> GetAccountPanoramaAsync(Guid accountViewId)
        {
            return Authorized.GetAsync<AccountPanoramaServerStateData>($"account/panoramas/{accountViewId:D}");
        }

        public Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramasAsync(CancellationToken cancellationToken)
        {
            return Authorized.GetAsync<ICollection<AccountPanoramaServerStateData>>("account/panoramas", cancellationToken);
        }

        public async Task<bool> DeleteAccountPanoramaAsync(Guid accountViewId)
        {
            try
            {
                await Authorized.DeleteAsync<object>(null, $"account/panoramas/{accountViewId:D}").ConfigureAwait(false);
                return true;
            }
            catch (ApiClientException exception) when (exception.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public Task<byte[]> DownloadImageAsync(string url)
        {
            return Unauthorized.GetAsync<byte[]>(new Uri(url));
        }

        public async Task UploadPanoramaImageAsync(byte[] data, string uploadUrl, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            using var response = await Unauthorized.PutAsync(new ByteCountProgressContent(data, progress, "image/jpeg"), new Uri(uploadUrl), cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public Task<OngoingPanoramaRequest> RequestOnlinePanoramaUploadAsync(PanoramaMetaData metaData)
        {
            return Unauthorized.PostAsync<OngoingPanoramaRequest>(metaData, "panoramas");
        }

        public async Task DeleteOnlinePanoramaAsync(string deleteLink)
        {
            using var response = await Unauthorized.GetAsync(new Uri(deleteLink)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public async Task<IEnumerable<PanoramaServerStateData>> RequestServerStateDataAsync(ICollection<Guid> viewIds)
        {
            if (viewIds.Count == 0)
            {
                return Enumerable.Empty<PanoramaServerStateData>();
            }

            return await Unauthorized.PostAsync<PanoramaServerStateData[]>(viewIds, "panoramas/states").ConfigureAwait(false);
        }
    }
}
