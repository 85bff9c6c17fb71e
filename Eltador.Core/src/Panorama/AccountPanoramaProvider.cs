/*
 * Keeps local panorama records in step with the panoramas stored on the account server, all
 * through IPanoramaClient. Upload and replace follow the same three steps: ask the server for an
 * upload target (a guid plus image and thumbnail URLs), send both images as JPEG through
 * UploadImagesAsync, then finish with a metadata request. A local record is tied to its server
 * copy only by AccountPanoramaGuid; clearing that guid to Guid.Empty is how the code breaks the
 * tie. AdjustForUploadedPanoramasAsync and DownloadThumbnailsAsync each fetch the full server list
 * on every call. The user id from IUserDataProvider is stamped on uploads and decides whether a
 * matching server entry belongs to the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;

namespace Eltador.Panorama
{
    public class AccountPanoramaProvider : IAccountPanoramaProvider
    {
        private readonly IPanoramaClient _panoramaClient;
        private readonly IUserDataProvider _userDataProvider;

        public AccountPanoramaProvider(IPanoramaClient panoramaClient, IUserDataProvider userDataProvider)
        {
            _panoramaClient = panoramaClient;
            _userDataProvider = userDataProvider;
        }

        /// <summary>
        /// Takes two round trips: the metadata lookup for the view id supplies the download URL,
        /// and a second request fetches the image bytes.
        /// </summary>
        public async Task<byte[]> GetPanoramaImageAsync(Guid accountViewId)
        {
            var panoramaData = await _panoramaClient.GetAccountPanoramaAsync(accountViewId);
            return await _panoramaClient.DownloadImageAsync(panoramaData.ImageDownloadUrl);
        }

        /// <summary>
        /// Clears the guid and view link only when the server reports success; on false the record
        /// stays linked.
        /// </summary>
        public async Task DeleteAsync(PanoramaData panorama)
        {
            var success = await _panoramaClient.DeleteAccountPanoramaAsync(panorama.AccountPanoramaGuid);
            if (success)
            {
                // we broke the link
                panorama.AccountPanoramaGuid = Guid.Empty;
                panorama.AccountViewLink = null;
            }
        }

        /// <summary>
        /// The images must be uploaded before the finish call, because the finish request refers to
        /// uploadRequest.Guid. Unlike UploadAsync, this sets no field on sourcePanoramaData and
        /// returns that same instance.
        /// </summary>
        public async Task<PanoramaData> ReplaceAsync(PanoramaData sourcePanoramaData, IProgress<ByteCountProgress> progress, Guid targetId)
        {
            var uploadRequest = await _panoramaClient.RequestAccountPanoramaReplaceAsync(targetId);
            await UploadImagesAsync(sourcePanoramaData, uploadRequest, progress);

            var finishRequest = new AccountPanoramaReplaceRequest
            {
                PanoramaGuid = uploadRequest.Guid,
                IsStereo = sourcePanoramaData.IsStereo,
                ProjectName = sourcePanoramaData.ProjectName,
                UserId = _userDataProvider.UserIdForPanorama,
                Width = sourcePanoramaData.Width,
                Height = sourcePanoramaData.Height,
                Camera = PanoramaUtils.ConvertCameraParams(sourcePanoramaData.Camera)
            };

            await _panoramaClient.FinishAccountPanoramaReplaceAsync(finishRequest);

            return sourcePanoramaData;
        }

        /// <summary>
        /// Runs two passes. The first pass walks the server list and sorts each entry into one of
        /// three cases: no local match, a match owned by another user, or a match owned by this
        /// user. The second pass unlinks every local record whose guid is not on the server.
        /// Example: local A has guid g1 and the same user, local B has g2, and the server holds g1
        /// and g3. A gets linked, g3 is added under its Title, and B is unlinked.
        /// </summary>
        public async Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas)
        {
            var accountPanoramas = await _panoramaClient.GetAllAccountPanoramasAsync(CancellationToken.None);

            foreach (var accountPanorama in accountPanoramas)
            {
                // If several local records share a guid, only the first one found is reconciled.
                var localPanorama = panoramas.Values.FirstOrDefault(x => x.AccountPanoramaGuid == accountPanorama.AccountViewGuid);
                if (localPanorama == null)
                {
                    // Panorama not found locally, download online meta data
                    AddOnlinePanorama(panoramas, accountPanorama);
                }
                else if (_userDataProvider.UserIdForPanorama != accountPanorama.UserId)
                {
                    // Panorama found locally, but the user of the panorama is different
                    // In this case, open the local version AND the panorama of the different user
                    BreakLink(localPanorama);
                    // BreakLink has already cleared the local guid, so the online copy is added as
                    // a separate entry next to the unlinked local one.
                    AddOnlinePanorama(panoramas, accountPanorama);
                }
                else
                {
                    // Panorama found locally, and it is linked with the same user
                    // In this case, the online panorama AND the locally stored panorama can be combined if the available data is sufficient
                    LinkWithOnline(localPanorama, accountPanorama);
                }
            }

            // Records added in the first pass carry server guids, so this pass leaves them linked.
            var onlinePanoramaGuids = accountPanoramas.Select(x => x.AccountViewGuid).ToList();
            foreach (var panoramaData in panoramas.Values)
            {
                if (!onlinePanoramaGuids.Contains(panoramaData.AccountPanoramaGuid))
                {
                    BreakLink(panoramaData);
                }
            }
        }

        /// <summary>
        /// Every panorama passed in must have a guid that is in the server list. Otherwise the
        /// indexer below throws KeyNotFoundException, and ToDictionary throws if the server returns
        /// duplicate guids.
        /// </summary>
        public async Task DownloadThumbnailsAsync(IDictionary<string, PanoramaData> panoramas, Action<PanoramaReadEventArgs> onFinished)
        {
            // Returning here skips the server request when there is nothing to fill.
            if (!panoramas.Any())
            {
                return;
            }

            var serverPanoramaLookup = (await _panoramaClient.GetAllAccountPanoramasAsync(CancellationToken.None))
               .ToDictionary(x => x.AccountViewGuid);

            // The downloads are started without awaiting each one, so they run concurrently.
            // onFinished fires for each panorama as its own download completes, in no fixed order,
            // and all of them fire before WhenAll returns.
            var tasks = new List<Task>();
            foreach (var panorama in panoramas)
            {
                var accountPanoramaData = serverPanoramaLookup[panorama.Value.AccountPanoramaGuid];

                tasks.Add(DownloadThumbnail(accountPanoramaData.ThumbnailDownloadUrl, panorama.Key, panorama.Value));
            }

            await Task.WhenAll(tasks);

            async Task DownloadThumbnail(string url, string fileName, PanoramaData panorama)
            {
                var thumb = await _panoramaClient.DownloadImageAsync(url);
                panorama.ThumbnailContent = thumb;
                onFinished(new PanoramaReadEventArgs(fileName, panorama));
            }
        }

        /// <summary>
        /// The server's reply is written back into the record: guid, view link and trial flag. This
        /// write-back is what links the local record to its server copy. The title joins the
        /// project name with the creation time, converted to local time and formatted with "G".
        /// </summary>
        public async Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress)
        {
            var uploadData = await _panoramaClient.RequestAccountPanoramaUploadAsync();
            await UploadImagesAsync(panorama, uploadData, progress);

            var metaData = new AccountPanoramaMetaData
            {
                PanoramaGuid = uploadData.Guid,
                LicenseId = _userDataProvider.CustomerId,
                UserId = _userDataProvider.UserIdForPanorama,
                IsStereo = panorama.IsStereo,
                Title = $"{panorama.ProjectName} {panorama.TimeOfCreation.ToLocalTime():G}",
                ProjectName = panorama.ProjectName,
                Width = panorama.Width,
                Height = panorama.Height,
                Camera = PanoramaUtils.ConvertCameraParams(panorama.Camera)
            };

            var serverData = await _panoramaClient.FinishAccountPanoramaUploadAsync(metaData);

            panorama.AccountPanoramaGuid = serverData.PanoramaGuid;
            panorama.AccountViewLink = serverData.ViewLink;
            panorama.AccountPanoramaUploadedWithTrial = serverData.IsTrial;
        }

        /// <summary>
        /// Both images are re-encoded as JPEG at quality 95. They upload one after the other: the
        /// main image reports progress, and the thumbnail does not. Neither upload can be
        /// cancelled.
        /// </summary>
        private async Task UploadImagesAsync(PanoramaData panorama, AccountPanoramaUploadData uploadData, IProgress<ByteCountProgress> progress)
        {
            var image = PanoramaUtils.ConvertToJpeg(panorama.ImageContent, 95);
            var thumbnail = PanoramaUtils.ConvertToJpeg(panorama.ThumbnailContent, 95);
            await _panoramaClient.UploadPanoramaImageAsync(image, uploadData.ImageUploadUrl, progress, CancellationToken.None);

            await _panoramaClient.UploadPanoramaImageAsync(thumbnail, uploadData.ThumbnailUploadUrl, null, CancellationToken.None);
        }

        /// <summary>
        /// Builds a record from server metadata only. It carries no ImageContent or
        /// ThumbnailContent, and ImageIsRotated is always set to true.
        /// </summary>
        private static PanoramaData ToPanoramaData(AccountPanoramaServerStateData serverData)
        {
            return new PanoramaData
            {
                ProjectName = serverData.ProjectName,
                AccountPanoramaGuid = serverData.AccountViewGuid,
                AccountViewLink = serverData.ViewLink,
                Camera = PanoramaUtils.ConvertCameraParams(serverData.Camera),
                Height = serverData.Height,
                IsStereo = serverData.IsStereo,
                TimeOfCreation = serverData.CreatedAt,
                ImageIsRotated = true,
                AccountPanoramaUploadedWithTrial = serverData.IsTrial,
                Width = serverData.Width,
            };
        }

        /// <summary>
        /// The dictionary key is the server Title. IDictionary.Add throws ArgumentException if that
        /// key is already present.
        /// </summary>
        private static void AddOnlinePanorama(IDictionary<string, PanoramaData> panoramas, AccountPanoramaServerStateData accountPanorama)
        {
            var serverPanoramaData = ToPanoramaData(accountPanorama);
            panoramas.Add(accountPanorama.Title, serverPanoramaData);
        }

        /// <summary>
        /// Clears only the guid; DeleteAsync also clears AccountViewLink.
        /// </summary>
        private static void BreakLink(PanoramaData localPanorama)
        {
            localPanorama.AccountPanoramaGuid = Guid.Empty;
        }

        /// <summary>
        /// The guids already match here, so only the view link and the trial flag are refreshed
        /// from the server.
        /// </summary>
        private static void LinkWithOnline(PanoramaData localPanorama, AccountPanoramaServerStateData accountPanorama)
        {
            localPanorama.AccountViewLink = accountPanorama.ViewLink;
            localPanorama.AccountPanoramaUploadedWithTrial = accountPanorama.IsTrial;
        }
    }
}
