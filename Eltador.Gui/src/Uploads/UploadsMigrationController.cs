/*
 * Runs the migration as one sequential pass over the migration data: plain panoramas first, then
 * conflicting panoramas, then standalones, each awaited before the next starts. Every item goes
 * through a MigrateAsync wrapper that turns any failure except cancellation into a MigrationResult
 * naming the failed item, so one bad item does not stop the rest. Record collects those results
 * and advances the progress. Cancellation is checked before each item and is also passed to the
 * standalone request. It leaves the method as an OperationCanceledException, so no failure lists
 * are returned. The data provider's Reset runs in every case.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Panorama;
using Eltador.UploadsMigration;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Moves the uploads made without an account into the signed-in user's account, one at a time:
    /// an anonymous panorama is uploaded to the account and its anonymous copy deleted; a panorama whose account
    /// copy already exists only loses its anonymous copy; a package uploaded under a licence is moved by the
    /// server. A failed item is logged and reported back; cancelling stops between items. The migration data is
    /// read anew afterwards.
    /// </summary>
    public class UploadsMigrationController
    {
        private readonly IUploadsMigrationDataProvider _migrationDataProvider;
        private readonly IPanoramaProvider _panoramaProvider;
        private readonly ILocalPanoramaProvider _localPanoramaProvider;
        private readonly IAccountPanoramaProvider _accountPanoramaProvider;
        private readonly IOnlinePanoramaProvider _onlinePanoramaProvider;
        private readonly IAccountWebStandaloneClient _accountWebStandaloneClient;
        private readonly ILogger _logger;

        public UploadsMigrationController(
            IUploadsMigrationDataProvider migrationDataProvider,
            IPanoramaProvider panoramaProvider,
            ILocalPanoramaProvider localPanoramaProvider,
            IAccountPanoramaProvider accountPanoramaProvider,
            IOnlinePanoramaProvider onlinePanoramaProvider,
            IAccountWebStandaloneClient accountWebStandaloneClient,
            ILogger logger)
        {
            _migrationDataProvider = migrationDataProvider;
            _panoramaProvider = panoramaProvider;
            _localPanoramaProvider = localPanoramaProvider;
            _accountPanoramaProvider = accountPanoramaProvider;
            _onlinePanoramaProvider = onlinePanoramaProvider;
            _accountWebStandaloneClient = accountWebStandaloneClient;
            _logger = logger;
        }

        public async Task<(IEnumerable<PanoramaData> FailedPanoramas, IEnumerable<UserIdentifiedPackageDetails> FailedStandalones)> MigrateUploadsAsync(
            IProgressInfo progressInfo, CancellationToken cancellationToken)
        {
            // Read once, so items that appear while the migration runs are not part of this pass.
            MigrationReadyUploadData data = await _migrationDataProvider.GetAllMigrationDataAsync();
            var failedPanoramas = new List<PanoramaData>();
            var failedStandalones = new List<UserIdentifiedPackageDetails>();
            int done = 0;

            // The local function shares the two failure lists and the counter with all three
            // loops.
            void Record(MigrationResult result)
            {
                if (result.FailedPanorama != null)
                {
                    failedPanoramas.Add(result.FailedPanorama);
                }
                if (result.FailedStandalone != null)
                {
                    failedStandalones.Add(result.FailedStandalone);
                }
                // Every item counts, whether it failed or not; with an AllMigrationItemsCount of
                // 6, the third item reports 3 of 6.
                progressInfo.SetProgress(++done, data.AllMigrationItemsCount, Localization.UploadManagement.Migration_Progress_Title);
            }

            try
            {
                foreach (MigrationPanoramaData panorama in data.Panoramas)
                {
                    // Checked only between items. The panorama steps get no token, so an item that
                    // has started runs to its end.
                    cancellationToken.ThrowIfCancellationRequested();
                    Record(await MigrateAsync(panorama.Data, () => MigratePanoramaAsync(panorama)));
                }
                foreach (MigrationPanoramaConflictData conflict in data.ConflictingPanoramas)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // A failure is recorded against the old anonymous panorama data.
                    Record(await MigrateAsync(conflict.OldOnlinePanoramaData, () => DropAnonymousCopyAsync(conflict)));
                }
                foreach (UserIdentifiedPackageDetails standalone in data.Standalones)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The token also reaches the server request, so cancelling can interrupt a
                    // standalone in flight.
                    Record(await MigrateAsync(standalone, cancellationToken));
                }
            }
            finally
            {
                // Runs on cancellation and on unexpected exceptions as well.
                _migrationDataProvider.Reset();
            }

            // Two empty lists mean that every item moved.
            return (failedPanoramas, failedStandalones);
        }

        private async Task<MigrationResult> MigrateAsync(PanoramaData panorama, Func<Task> migrate)
        {
            try
            {
                await migrate();
                return new MigrationResult();
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Cancellation exceptions are not caught here, so they abort the whole run instead
                // of counting as a failed item.
                _logger.LogException(exception, $"The panorama of {panorama.ProjectName} could not be migrated");
                // The constructor that takes the panorama marks it as failed; the parameterless
                // one means success.
                return new MigrationResult(panorama);
            }
        }

        private async Task<MigrationResult> MigrateAsync(UserIdentifiedPackageDetails standalone, CancellationToken cancellationToken)
        {
            try
            {
                await _accountWebStandaloneClient.MigrateAsync(MigrationRequestBuilder.BuildStandaloneMigrationRequest(standalone), cancellationToken);
                return new MigrationResult();
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                _logger.LogException(exception, $"The standalone {standalone.Id} could not be migrated");
                return new MigrationResult(standalone);
            }
        }

        private async Task MigratePanoramaAsync(MigrationPanoramaData item)
        {
            PanoramaData panorama = await _localPanoramaProvider.ReadPanoramaAsync(item.Filename);
            // The anonymous copy is deleted only after this upload returns, so a failed upload
            // leaves the anonymous copy in place.
            await _accountPanoramaProvider.UploadAsync(panorama, null);
            await _onlinePanoramaProvider.DeleteAsync(panorama);
            // After both calls the same object is written back to the file it came from.
            _panoramaProvider.Save(item.Filename, panorama);
        }

        /// <summary>
        /// The local file that holds the account copy keeps it and loses the anonymous links.
        /// </summary>
        private async Task DropAnonymousCopyAsync(MigrationPanoramaConflictData conflict)
        {
            // The online anonymous copy is deleted before the local files are touched; if this
            // throws, no local file changes.
            await _onlinePanoramaProvider.DeleteAsync(conflict.OldOnlinePanoramaData);
            // Every local file is checked, and each one whose account Guid matches is updated, not
            // just the first.
            foreach (string file in _localPanoramaProvider.GetPanoramaFiles())
            {
                // Only the metadata is read for the comparison; the full panorama is read only for
                // a match.
                PanoramaData metaData = await _localPanoramaProvider.ReadPanoramaMetaDataAsync(file);
                if (metaData.AccountPanoramaGuid == conflict.AccountPanoramaId)
                {
                    PanoramaData panorama = await _localPanoramaProvider.ReadPanoramaAsync(file);
                    // Clears the three anonymous links and keeps the rest of the panorama.
                    panorama.ViewId = null;
                    panorama.ViewLink = null;
                    panorama.DeleteLink = null;
                    _panoramaProvider.Save(file, panorama);
                }
            }
        }
    }
}
