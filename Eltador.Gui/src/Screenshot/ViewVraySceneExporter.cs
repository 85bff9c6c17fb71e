/*
 * Exports CAD views as .vrscene files into a target folder. For each view it gathers world info,
 * camera, sun position, section plane, settings and asset names, then starts the export on a
 * long-running task. Views are prepared one after another, but their exports can overlap. During
 * the export, CAD is blocked and a cancellable progress is shown; the finally block always
 * completes the progress, unblocks CAD and disposes the token source.
 */
using Eltador.Assets;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Screenshot;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Gui.Screenshot
{
    public class ViewVraySceneExporter
    {
        private readonly Func<VrsceneExporter> _vrsceneExporterFactory;
        private readonly IWorldInfoProvider _worldInfoProvider;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly IInteractionProvider _interactionProvider;
        private readonly Gui.Progress.RendererWindowHostCadBlocker _rendererWindowHostCadBlocker;
        private readonly IAssetNameProvider _assetNameProvider;

        public ViewVraySceneExporter(Func<VrsceneExporter> vrsceneExporterFactory, IWorldInfoProvider worldInfoProvider, IEltadorViewDataManager eltadorViewDataManager, ISettingsDataProvider settingsDataProvider, Func<IProgressInfo> progressInfoFactory, IInteractionProvider interactionProvider, Gui.Progress.RendererWindowHostCadBlocker rendererWindowHostCadBlocker, IAssetNameProvider assetNameProvider)
        {
            _worldInfoProvider = worldInfoProvider;
            _vrsceneExporterFactory = vrsceneExporterFactory;
            _eltadorViewDataManager = eltadorViewDataManager;
            _settingsDataProvider = settingsDataProvider;
            _progressInfoFactory = progressInfoFactory;
            _interactionProvider = interactionProvider;
            _rendererWindowHostCadBlocker = rendererWindowHostCadBlocker;
            _assetNameProvider = assetNameProvider;
        }

        public async Task ExportViewsAsync(IEnumerable<ICadView> views, string targetFolder)
        {
            // An empty sequence returns before any progress is shown or CAD is blocked.
            if (!views.Any())
                return;

            ICadView[] viewsToExport = views.ToArray();
            var progressInfo = _progressInfoFactory();
            progressInfo.SetProgress(0, viewsToExport.Length, Localization.Commands.VraySceneExport_Progress_Title, viewsToExport[0].Name);

            var cancellationTokenSource = new CancellationTokenSource();
            progressInfo.SetCancellationTokenSource(cancellationTokenSource);

            try
            {
                _rendererWindowHostCadBlocker.BlockCad(progressInfo);

                _interactionProvider.ShowProgress(progressInfo);

                var exportTasks = new List<Task>();
                var completedExports = 0;

                foreach (var view in viewsToExport)
                {
                    // Only the preparation is awaited; the returned inner task is the export
                    // itself, so the next view's preparation can start while earlier exports are
                    // still running.
                    var beginExportTask = await BeginExportViewAsync(view, targetFolder, cancellationTokenSource.Token);
                    exportTasks.Add(beginExportTask);

                    // The progress continuation is also collected, so WhenAll waits for the
                    // progress updates as well as the exports.
                    exportTasks.Add(beginExportTask.ContinueWith((Task t) =>
                    {
                        // Runs on the captured synchronization context and only after a successful
                        // export. Example: with 3 views, the second export to finish shows 2 of 3
                        // with that view's name.
                        progressInfo.SetProgress(++completedExports, viewsToExport.Length, progressInfo.Title, view.Name);
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext()));
                }

                await Task.WhenAll(exportTasks.ToArray());
                await Task.Delay(100);
            }
            finally
            {
                progressInfo.Complete();
                _rendererWindowHostCadBlocker.UnblockCad(progressInfo);
                cancellationTokenSource.Dispose();
            }
        }

        private async Task<Task> BeginExportViewAsync(ICadView cadView, string targetFolder, CancellationToken cancellationToken)
        {
            // A cancel requested before this view's preparation starts stops the loop with an
            // exception.
            cancellationToken.ThrowIfCancellationRequested();

            // All four reads start before anything is awaited, so they run at the same time.
            var worldInfoTask = _worldInfoProvider.GetWorldInfoAsync(cadView);
            var cameraTask = cadView.GetCameraAsync();
            var sunTask = cadView.GetSunPositionAsync();
            var sectionPlaneTask = cadView.GetSectionPlaneAsync();
            // Without linked settings, a projection of the current settings is used.
            if (!_eltadorViewDataManager.TryGetLinkedSettings(cadView, out SettingsData settingsData))
            {
                var settingsProjection = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection();
                settingsData = settingsProjection.SettingsData;
            }

            var fileNamePattern = RenderImageFileHelper.GetFilePattern(targetFolder, "vrscene");
            var fileName = RenderImageFileHelper.GetFileName(cadView.Name, fileNamePattern);

            // ConfigureAwait(false) lets the rest run off the caller's context; the .Result reads
            // below do not block, because all four tasks have completed.
            await Task
                .WhenAll(worldInfoTask, cameraTask, sunTask, sectionPlaneTask)
                .ConfigureAwait(false);

            // Comparing against a null tree makes every model in the world count as added; their
            // definition contents are then filtered to exported assets.
            var allAssets = new TreeDifferences(null, worldInfoTask.Result.World.RootInstance)
                .AddedModels
                .Select(x => x.Definition.Content)
                .OfType<ExportedAsset>()
                // distinct: make sure a model definition is processed only once
                .Distinct()
                .ToArray();

            // Asset names are resolved once per view, before the export starts.
            var assetNames = await _assetNameProvider.TryGetNamesAsync(allAssets.Select(x => new AssetReference { Id = x.Id, AssetSource = x.Source }), cancellationToken);

            // A new exporter is created for each view; passing the token also keeps the task from
            // starting if a cancel comes before it is scheduled.
            return Task.Factory.StartNew(() => _vrsceneExporterFactory()
                .Export(
                    fileName,
                    worldInfoTask.Result.World.RootInstance,
                    worldInfoTask.Result.Materials,
                    cameraTask.Result,
                    sunTask.Result,
                    sectionPlaneTask.Result,
                    settingsData,
                    assetNames,
                    EltadorVRayConv.QualityLevel.Final,
                    false,
                    true,
                    true,
                    cancellationToken),
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Current);
        }
    }
}
