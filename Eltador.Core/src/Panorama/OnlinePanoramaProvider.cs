/*
 * Compares locally stored panoramas against the upload services, and uploads or removes them.
 * GetDeletedAsync splits uploaded panoramas by whether their ViewId parses as a Guid, asks the
 * matching client for each group's server state, and returns those reported invalid or deleted.
 * AdjustForUploadedPanoramasAsync uses that list to clear links in place. UploadAsync and
 * DeleteAsync change the passed PanoramaData only after their service calls complete.
 */
using Eltador.ExtensionMethods;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    /// <summary>
    /// Provides panoramas from the web upload service.
    /// </summary>
    public class OnlinePanoramaProvider : IOnlinePanoramaProvider
    {
        private readonly IPanoramaClient _panoramaClient;
        private readonly ILogger _logger;
        private readonly ILegacyPanoramaClient _legacyPanoramaClient;
        private readonly IUserDataProvider _userDataProvider;

        public OnlinePanoramaProvider(IPanoramaClient panoramaClient, ILegacyPanoramaClient legacyPanoramaClient, ILogger logger, IUserDataProvider userDataProvider)
        {
            _panoramaClient = panoramaClient;
            _legacyPanoramaClient = legacyPanoramaClient;
            _logger = logger;
            _userDataProvider = userDataProvider;
        }

        /// <inheritdoc />
        public async Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas)
        {
            var deleted = await GetDeletedAsync(panoramas);
            // Entries are matched by ViewLink, and ViewId stays set on the cleared entries; when
            // GetDeletedAsync failed it returns an empty sequence, so nothing is cleared.
            var deletedViewLinks = deleted.Select(x => x.ViewLink);

            panoramas.Where(x => deletedViewLinks.Contains(x.Value.ViewLink)).ForEach(x =>
            {
                x.Value.ViewLink = null;
                x.Value.DeleteLink = null;
            });
        }

        /// <inheritdoc />
        public async Task<IEnumerable<PanoramaData>> GetDeletedAsync(IDictionary<string, PanoramaData> panoramas)
        {
            // Only panoramas with a ViewLink count as uploaded; with none, no service is called.
            var uploaded = panoramas.Where(p => p.Value.ViewLink != null).Select(x => x.Value).ToList();

            if (uploaded.Count == 0)
            {
                return new List<PanoramaData>();
            }

            var legacyIds = new List<string>();
            var awsIds = new List<Guid>();

            foreach (var panorama in uploaded)
            {
                if (panorama.ViewId == null)
                {
                    // Fills a missing ViewId from the last path segment of the link and keeps it
                    // on the passed object. Example: a link ending in /v/abc123 gives abc123.
                    panorama.ViewId = panorama.ViewLink.Split('/').Last();
                }

                // Guid ids go to the panorama client, and any other id goes to the legacy client,
                // URI-escaped.
                if (Guid.TryParse(panorama.ViewId, out var id))
                {
                    awsIds.Add(id);
                }
                else
                {
                    legacyIds.Add(Uri.EscapeDataString(panorama.ViewId));
                }
            }

            var deleted = new List<PanoramaData>();

            try
            {
                var awsStates = await _panoramaClient.RequestServerStateDataAsync(awsIds);

                // Both clients are called even when their id list is empty.
                var panoramaStates = (await _legacyPanoramaClient.GetPanoramaStatesAsync(legacyIds)).Concat(awsStates).ToArray();

                // Built from all panoramas with a ViewId, including ones filled in above; two
                // entries sharing a ViewId make ToDictionary throw, which ends in the catch.
                var panoramasByViewId = panoramas
                    .Where(x => !string.IsNullOrEmpty(x.Value.ViewId))
                    .ToDictionary(x => x.Value.ViewId, y => y.Value);

                foreach (var panoramaState in panoramaStates)
                {
                    // A state whose ViewId is not in the dictionary throws KeyNotFoundException,
                    // which is also caught below, so one unmatched state discards the whole
                    // result.
                    var panoramaData = panoramasByViewId[panoramaState.ViewId];

                    if (!panoramaState.IsValid || panoramaState.IsDeleted)
                    {
                        deleted.Add(panoramaData);
                    }
                }

                return deleted;
            }
            catch (Exception e)
            {
                // Any service or lookup failure is logged and treated as no deletions.
                _logger.LogException(e, "Error reading panorama status", LogLevel.Error);

                return Enumerable.Empty<PanoramaData>();
            }
        }

        public async Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress)
        {
            var image = PanoramaUtils.ConvertToJpeg(panorama.ImageContent, 95);
            var panoramaData = new PanoramaMetaData { LicenseId = _userDataProvider.CustomerId,  UserId = _userDataProvider.UserIdForPanorama, IsStereo = panorama.IsStereo };

            var uploadResult = await _panoramaClient.RequestOnlinePanoramaUploadAsync(panoramaData);

            // The token passed cannot be cancelled, so the upload runs until it completes or
            // fails.
            await _panoramaClient.UploadPanoramaImageAsync(image, uploadResult.UploadUrl, progress, new CancellationToken());

            // Set only after both requests succeed; an exception from either leaves the panorama
            // unchanged.
            panorama.ViewId = uploadResult.ViewKey.ToString();
            panorama.ViewLink = uploadResult.ViewLink;
            panorama.DeleteLink = uploadResult.DeleteLink;
            // Derived from the license id that was sent: an empty customer id marks the upload as
            // trial.
            panorama.UploadedWithTrial = string.IsNullOrEmpty(panoramaData.LicenseId);
        }

        public async Task DeleteAsync(PanoramaData panorama)
        {
            // If the delete request throws, the id and links stay in place.
            await _panoramaClient.DeleteOnlinePanoramaAsync(panorama.DeleteLink);

            panorama.ViewId = null;
            panorama.ViewLink = null;
            panorama.DeleteLink = null;
        }
    }
}
