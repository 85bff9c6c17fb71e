/*
 * Exports the active video path to a file by driving the renderer's capture API and exposing the
 * work as an awaitable task. ExportVideoAsync checks the licence, engine state, path validity and
 * GUI mode, remembers the target folder, blocks live updates and starts the capture state. It then
 * bridges the renderer's completion callback into a TaskCompletionSource and its progress callback
 * into the progress reporter. Cancelling the token asks the renderer to stop capturing, and a
 * finally block releases the progress scope, completes progress, lifts the live-update block and
 * stops the capture state whatever the outcome.
 */
using Eltador.BasicTypes;
using Eltador.Execution;
using Eltador.Gui;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.VideoRecording
{
    using Commands = Eltador.Localization.Commands;

    public class VideoExporter
    {
        private readonly IEltadorInstance _instance;
        private readonly VideoCaptureState _videoCaptureState;
        private readonly IApplicationState _applicationState;
        private readonly ILicenseLogic _licenseLogic;
        private readonly IProjectSettings _projectSettings;
        private readonly ILiveUpdatesState _liveUpdatesState;

        public VideoExporter(IEltadorInstance instance, ILicenseLogic licenseLogic, VideoCaptureState videoCaptureState, IApplicationState applicationState, IProjectSettings projectSettings, ILiveUpdatesState liveUpdatesState)
        {
            _instance = instance;
            _videoCaptureState = videoCaptureState;
            _applicationState = applicationState;
            _licenseLogic = licenseLogic;
            _projectSettings = projectSettings;
            _liveUpdatesState = liveUpdatesState;
        }

        /// <summary>
        /// Reads the folder stored under the same key that ExportVideoAsync writes.
        /// </summary>
        public string LastSaveFolder => _projectSettings.GetLastUsedPath("VideoExporter");

        /// <summary>
        /// Lossless bitrate maps to a PNG sequence filter and every other mode to MP4, each in the
        /// file-dialog "description|pattern" form.
        /// </summary>
        public static string GetFileSelectFilter(BitrateMode bitrateMode)
        {
            string pngFilterString = Commands.VideoExport_PngSequence_Name + "|*.png";
            string mp4FilterString = Commands.VideoExport_MP4_Name + "|*.mp4";

            return bitrateMode == BitrateMode.LOSSLESS ? pngFilterString : mp4FilterString;                
        }

        /// <summary>
        /// The timestamp is formatted with the invariant culture, so the pattern stays
        /// year-month-day-hour-minute-second on every locale.
        /// </summary>
        public static string DefaultFilename => "Eltador_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns a value indicating whether the current conditions allow the video export command
        /// </summary>
        /// <returns>True if video export is available in the current state, else false.</returns>
        public bool CanExport() => _licenseLogic.IsFeatureVideoAvailable
                                && _instance.IsRunning
                                && _applicationState.GuiMode == GuiMode.VideoEditor
                                && _videoCaptureState.IsAvailable
                                && _videoCaptureState.ActiveVideoPath?.IsValid == true;

        /// <summary>
        /// Each precondition throws before any renderer work: a missing licence, a stopped engine,
        /// an absent or invalid path, or a GUI mode other than the video editor.
        /// </summary>
        public async Task ExportVideoAsync(string fileName, IProgressInfo progressInfo, CancellationToken cancellationToken = default)
        {
            if (!_licenseLogic.IsFeatureVideoAvailable)
                throw new EltadorLicenseInvalidException(Commands.VideoExport_Title);

            if (!_instance.IsRunning)
                throw new EltadorNotStartedException();

            if (_videoCaptureState.ActiveVideoPath?.IsValid != true)
                throw new InvalidOperationException(string.Format(Commands.Shared_Error_EmptyVideoPath, Commands.VideoExport_Title));

            if (_applicationState.GuiMode != GuiMode.VideoEditor)
                throw new InvalidOperationException(string.Format(Commands.Shared_Error_InvalidOperation_Body, Commands.VideoExport_Title));

            try
            {
                // Any exception while saving the folder is ignored, so remembering the folder
                // cannot stop the export.
                _projectSettings.SetLastUsedPath("VideoExporter", Path.GetDirectoryName(fileName));
            }
            catch
            {
                // Error saving the file path when the file name does not exist
            }

            using (var apiScope = _instance.BeginApiScope())
            {
                if (!apiScope.TryGetCaptureApi(out var captureApi))
                    throw new EltadorRendererException(EltadorResult.ENGINE_NOT_INITIALIZED, "Could not acquire capture API");

                // Live updates are blocked just before the try, and the matching removal sits in
                // finally, so every exit from the try lifts the block.
                _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.VideoExport);
                // Declared outside the try so finally can dispose it. The null check covers a
                // failure before StartVideoCapturing assigns it.
                IDisposable progressScope = null;
                try
                {
                    _videoCaptureState.Start();

                    var taskCompletionSource = new TaskCompletionSource<string>();
                    progressInfo.SetProgress(0, Commands.VideoExport_Progress_Title);
                    var captureResult = captureApi.StartVideoCapturing(fileName, code =>
                    {
                        // If the engine has stopped, the task is cancelled directly and the result
                        // code is ignored.
                        if (!_instance.IsRunning)
                        {
                            taskCompletionSource.SetCanceled();
                            return;
                        }

                        EltadorResult result = (EltadorResult)code;
                        // Completing the TaskCompletionSource on a thread-pool task keeps
                        // continuations that run synchronously off the thread that invoked the
                        // callback.
                        Task.Run(() =>
                        {
                            switch (result)
                            {
                                case EltadorResult.SUCCESS:
                                    // Success completes with the file name. CANCELLED makes the
                                    // await throw a cancellation exception, and any other code
                                    // surfaces as EltadorRendererException.
                                    taskCompletionSource.SetResult(fileName);
                                    break;
                                case EltadorResult.CANCELLED:
                                    taskCompletionSource.SetCanceled();
                                    break;
                                default:
                                    taskCompletionSource.SetException(new EltadorRendererException(result, "Video rendering failed"));
                                    break;
                            }
                        });
                    }, progress => progressInfo.SetProgress((int)(progress * 100), progressInfo.Title), out progressScope);

                    // A failed start throws inside the try, so the cleanup in finally still runs.
                    if (captureResult != EltadorResult.SUCCESS)
                        throw new EltadorRendererException(captureResult, Commands.VideoExport_Error);

                    // Cancelling the token only calls StopCapturing, and the task still completes
                    // through the completion callback. Disposing the registration after the await
                    // keeps later cancellations from reaching the capture API.
                    using (cancellationToken.Register(() => captureApi.StopCapturing()))
                        await taskCompletionSource.Task;
                }
                finally
                {
                    progressScope?.Dispose();
                    progressInfo.Complete();
                    _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.VideoExport);
                    // Exceptions from Stop are swallowed so they cannot replace the export's own
                    // result or exception.
                    try { _videoCaptureState.Stop(); } catch { }
                }
            }
        }
    }
}
