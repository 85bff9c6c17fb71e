/*
 * Turns selected CAD views into RenderView jobs with output file patterns and passes them to the
 * batch renderer. For image batches, each view's output folder comes from its linked settings or
 * the current settings' automatic screenshot folder, with a folder prompt when none is usable.
 * Panorama batches write PNG files to a temporary path instead. While rendering, the renderer host
 * window is kept topmost, and a renderer error lowers it again. A continuation on the render task
 * restores the window, detaches the error handler, completes the progress and disposes the
 * cancellation source.
 */
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.Gui.Renderer;
using Eltador.Renderer;
using Eltador.Screenshot;
using Eltador.ViewManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RendererApi = Eltador.RendererApi;

namespace Eltador.Gui.Screenshot
{
    public class ViewBatchRenderer
    {
        private readonly BatchRenderer _batchRenderer;
        private readonly IRendererWindowInteractionProvider _renderWindowInteractionProvider;
        private readonly IInteractionProvider _interactionProvider;
        private readonly Func<IProgressInfo> _progressInfoFactory;
        /// <summary>
        /// Used for any view without linked settings; taken from the provider's projection once, in
        /// the constructor.
        /// </summary>
        private readonly SettingsData _currentSettingsData;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly RendererWindowHostWindowRecord _rendererWindowHostWindowRecord;
        private readonly RendererApi.IEltadorInstance _instance;

        // Static field to store the last used default folder
        private static string _lastTargetFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        public ViewBatchRenderer(BatchRenderer batchRenderer, IRendererWindowInteractionProvider renderWindowInteractionProvider, IInteractionProvider interactionProvider, Func<IProgressInfo> progressInfoFactory, SettingsDataProvider settingsDataProvider, IEltadorViewDataManager eltadorViewDataManager, IFileSystemProvider fileSystemProvider, RendererWindowHostWindowRecord rendererWindowHostWindowRecord, RendererApi.IEltadorInstance instance)
        {
            _batchRenderer = batchRenderer;
            _renderWindowInteractionProvider = renderWindowInteractionProvider;
            _interactionProvider = interactionProvider;
            _progressInfoFactory = progressInfoFactory;
            var settingsProjection = settingsDataProvider.CurrentSettingsData.GetSettingsProjection();
            _currentSettingsData = settingsProjection.SettingsData;
            _eltadorViewDataManager = eltadorViewDataManager;
            _fileSystemProvider = fileSystemProvider;
            _rendererWindowHostWindowRecord = rendererWindowHostWindowRecord;
            _instance = instance;
        }

        /// <summary>
        /// The views are enumerated once. Setup can throw before rendering starts: file names that
        /// are too long, or an OperationCanceledException when the folder prompt is cancelled.
        /// </summary>
        public Task RenderViewsAsync(IEnumerable<ICadView> views, BatchRenderingType batchRenderingType)
        {
            var viewsToRender = views.ToList();
            var renderViews = new List<RenderView>();

            var progressInfo = _progressInfoFactory();
            switch (batchRenderingType)
            {
                case BatchRenderingType.Images:
                    // A single view never triggers the folder prompt: it falls back to the last
                    // used folder, which is not checked for existence.
                    if (viewsToRender.Count == 1)
                    {
                        var renderView = SingleViewToRenderView(viewsToRender[0]);
                        renderViews.Add(renderView);
                    }
                    else
                    {
                        GetRenderViewsFromMultipleViews(viewsToRender, out renderViews);
                    }
                    // The progress total counts render views, and the first view's name is shown
                    // as the current item.
                    progressInfo.SetProgress(0, renderViews.Count, Localization.Commands.BatchRendering_Progress_Description, renderViews[0].View.Name);
                    break;

                case BatchRenderingType.MonoPanoramas:
                    renderViews = GetPanoramaRenderViews(viewsToRender);
                    progressInfo.SetProgress(0, viewsToRender.Count, Localization.Commands.MonoPanoramaBatchRendering_Progress_Description, viewsToRender[0].Name);
                    break;

                case BatchRenderingType.StereoPanoramas:
                    renderViews = GetPanoramaRenderViews(viewsToRender);
                    progressInfo.SetProgress(0, viewsToRender.Count, Localization.Commands.StereoPanoramaBatchRendering_Progress_Description, viewsToRender[0].Name);
                    break;
            }

            // The continuation registered below disposes this source after the render task ends.
            var cancellationTokenSource = new CancellationTokenSource();
            progressInfo.SetCancellationTokenSource(cancellationTokenSource);

            // Only drops the topmost state so error messages are not hidden; rendering is not
            // stopped here.
            void OnRendererError(object sender, Eltador.RendererApi.RendererErrorEventArgs e)
            {
                SetRendererWindowHostTopmost(false);
            }

            // Runs after the render task ends, whatever the outcome, because the continuation
            // below is registered with no options.
            void OnRenderError(Task completedTask)
            {
                SetRendererWindowHostTopmost(false);

                _instance.OnRendererError -= OnRendererError;

                progressInfo.Complete();

                cancellationTokenSource.Dispose();
            }

            try
            {
                SetRendererWindowHostTopmost(true);

                _instance.OnRendererError += OnRendererError;

                Task t = _batchRenderer.RenderAsync(renderViews, batchRenderingType, progressInfo, cancellationTokenSource.Token);

                // The continuation is not returned; callers get the render task itself and can
                // resume before this cleanup has run.
                t.ContinueWith(OnRenderError);

                // A render that failed during startup is rethrown with its inner exception, and
                // the catch block detaches the error handler.
                if (t.IsFaulted)
                    throw t.Exception.InnerException;

                // Progress is shown only after the render has started without an immediate fault.
                _interactionProvider.ShowProgress(progressInfo);
                return t;
            }
            catch
            {
                // The error handler is detached here when starting fails; otherwise it is detached
                // once the render task ends.
                _instance.OnRendererError -= OnRendererError;
                throw;
            }
        }

        private void SetRendererWindowHostTopmost(bool topmost)
        {
            // Invoke runs the change on the window's dispatcher thread and waits for it; nothing
            // happens when no host window is recorded.
            _rendererWindowHostWindowRecord.Window?.Dispatcher.Invoke(() => _rendererWindowHostWindowRecord.Window.Topmost = topmost);
        }

        private RenderView SingleViewToRenderView(ICadView view)
        {
            // The return value is ignored; the override stays null without linked settings, and
            // the current settings are then used.
            _eltadorViewDataManager.TryGetLinkedSettings(view, out var viewSettingsOverride);
            if (!ScreenShotSettingsAutoTargetHelper.TryGetScreenshotAutoFolder(viewSettingsOverride ?? _currentSettingsData, out string targetFolder))
            {
                targetFolder = _lastTargetFolder;
            }

            string targetPattern = GetTargetPattern(viewSettingsOverride, targetFolder);
            RenderView renderView = new RenderView(view, targetPattern, viewSettingsOverride);
            // The length check runs on the file name produced by the pattern; a name that is too
            // long aborts with a plain Exception.
            if (!RenderImageFileHelper.FileNameHasValidLength(renderView.TargetFilename))
                throw new Exception(Localization.Commands.RenderImage_Error_FilenameTooLong_Body);

            return renderView;
        }

        private void GetRenderViewsFromMultipleViews(List<ICadView> viewsToRender, out List<RenderView> renderViews)
        {
            renderViews = new List<RenderView>();
            // For each view, the map holds its linked settings (null means the current settings
            // apply) and its resolved output folder.
            GetViewConfigurations(viewsToRender, out var configurationByView);

            foreach (ICadView view in viewsToRender)
            {
                SettingsData currentSettings = configurationByView[view].Item1;
                string currentTargetFolder = configurationByView[view].Item2;
                string targetPattern = GetTargetPattern(currentSettings, currentTargetFolder);

                renderViews.Add(new RenderView(view, targetPattern, currentSettings));
            }

            // Every view is built first and then checked together, so one name that is too long
            // cancels the whole batch.
            bool viewHasTooLongFileName = renderViews.Any(v => !RenderImageFileHelper.FileNameHasValidLength(v.TargetFilename));
            if (viewHasTooLongFileName)
                throw new PathTooLongException(Localization.Commands.RenderImage_Error_FilenameTooLong_Body);
        }

        private void GetViewConfigurations(List<ICadView> viewsToRender, out Dictionary<ICadView, (SettingsData Setting, string TargetFolder)> configurationByView)
        {
            // Shared by all views in the batch, so the user is asked for a fallback folder at most
            // once.
            string fallBackFolder = null;

            configurationByView = new Dictionary<ICadView, (SettingsData, string)>();

            foreach (ICadView view in viewsToRender)
            {
                _eltadorViewDataManager.TryGetLinkedSettings(view, out SettingsData linkedSettingsData);

                SetTargetFolderForView(out string targetFolder);

                configurationByView[view] = (linkedSettingsData, targetFolder);

                void SetTargetFolderForView(out string viewTargetFolder)
                {
                    // Despite its name, this is true whenever the linked or current settings give
                    // a non-empty automatic folder.
                    bool hasLinkedSettings = ScreenShotSettingsAutoTargetHelper.TryGetScreenshotAutoFolder(linkedSettingsData ?? _currentSettingsData, out viewTargetFolder) && !string.IsNullOrEmpty(viewTargetFolder);
                    // A configured folder that exists is used as is, with no message.
                    if (hasLinkedSettings && _fileSystemProvider.DirectoryExists(viewTargetFolder))
                        return;

                    // Example: views A and B both use presets whose folders are missing. A gets
                    // the message with the folder prompt line, then the folder dialog. B gets the
                    // message without that line and reuses A's chosen folder.
                    if (linkedSettingsData != null && hasLinkedSettings)
                    {
                        _eltadorViewDataManager.TryGetLinkedSettingsName(view, out string presetName);
                        string folderMissingMessage =
                            $"{string.Format(Localization.Commands.RenderImage_PresetFolderMissing_Body, presetName ?? Localization.Miscellaneous.Untitled_Name, view.Name)} \n " +
                            $"{(fallBackFolder == null ? Localization.Commands.RenderImage_PresetFolderMissing_FolderPrompt : "")}";
                        _renderWindowInteractionProvider.RequestAcknowledgment(Localization.Commands.BatchRendering_Title, folderMissingMessage);
                    }

                    // Cancelling the folder dialog throws OperationCanceledException, which aborts
                    // the whole batch.
                    if (fallBackFolder == null && !PromptForDefaultTargetFolder(out fallBackFolder))
                        throw new OperationCanceledException();

                    viewTargetFolder = fallBackFolder;
                }
            }
        }

        /// <summary>
        /// The dialog opens at the last used folder; an empty or null answer counts as a cancel and
        /// leaves that folder unchanged.
        /// </summary>
        private bool PromptForDefaultTargetFolder(out string targetFolder)
        {
            var viewPathRequest = new PathRequest(Localization.Commands.ImageRendering_OutputDir_Title, _lastTargetFolder);
            string destinationFolder = _renderWindowInteractionProvider.RequestFolderReadPath(viewPathRequest);
            if (!string.IsNullOrEmpty(destinationFolder))
            {
                _lastTargetFolder = destinationFolder;
                targetFolder = destinationFolder;
                return true;
            }

            targetFolder = null;
            return false;
        }

        private string GetTargetPattern(SettingsData settingsDataOverride, string targetFolder)
        {
            // The extension comes from the override or the current settings, or from the setting's
            // default value when neither holds it.
            string defaultScreenshotExtension = (settingsDataOverride ?? _currentSettingsData).TryGetValue(out ScreenshotDefaultExtension screenshotDefaultExtension)
                ? screenshotDefaultExtension.Value
                : screenshotDefaultExtension.DefaultValue;

            return RenderImageFileHelper.GetFilePattern(targetFolder, defaultScreenshotExtension);
        }

        /// <summary>
        /// Panorama jobs use the view's linked settings but write PNG files under a temporary path,
        /// with no folder prompt or file name length check.
        /// </summary>
        private List<RenderView> GetPanoramaRenderViews(List<ICadView> viewsToRender)
        {
            var panoramaRenderViews = new List<RenderView>();
            foreach (var view in viewsToRender)
            {
                _eltadorViewDataManager.TryGetLinkedSettings(view, out var settingsDataOverride);
                var tempPath = TempPath.GetTempPath();
                string filePattern = RenderImageFileHelper.GetFilePattern(tempPath, "png");
                panoramaRenderViews.Add(new RenderView(view, filePattern, settingsDataOverride));
            }
            return panoramaRenderViews;
        }
    }
}
