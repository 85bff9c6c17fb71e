/*
 * Takes JPEG screenshots of the renderer, either as a small thumbnail or at window resolution, and
 * returns the file bytes through a task. Each public method gets the renderer APIs from a short
 * API scope, clears hover effects and hands a prepared settings set to
 * StartScreenshotCaptureAsync. That method saves the current values of only the settings in the
 * given scope, applies the capture settings and marks the capture state as started. When the
 * renderer calls back, it stops the capture state, restores the saved settings and completes the
 * task with the bytes, a cancellation or an error. Both settings sets are built once in the
 * constructor and reused on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class ThumbnailCreator
    {
        /// <summary>
        /// Thumbnail capture settings; the X and Y resolutions set here are overwritten on every
        /// thumbnail call, so concurrent calls share and overwrite this object.
        /// </summary>
        private readonly SettingsData _thumbnailKeepAspectRatioSettings;
        private readonly SettingsData _viewportSettings;

        /// <summary>
        /// Limits which settings LoadSettings applies and which ones are saved and restored around
        /// a thumbnail capture.
        /// </summary>
        private readonly ISet<Type> _thumbnailSettingsScope;
        /// <summary>
        /// A viewport screenshot changes and restores only ScreenshotResolution.
        /// </summary>
        private readonly ISet<Type> _viewportScreenshotScope;

        private readonly IEltadorInstance _eltadorInstance;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ScreenshotCaptureState _captureState;
        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// Bounding box for thumbnails; the real size keeps the camera aspect ratio and fits inside
        /// it.
        /// </summary>
        public const double ThumbnailMaxWidth = 300;
        public const double ThumbnailMaxHeight = 168;

        public ThumbnailCreator(
            IEltadorInstance eltadorInstance,
            ISettingsDataProvider settingsDataProvider,
            ScreenshotCaptureState captureState, 
            IFileSystemProvider fileSystemProvider)
        {
            _eltadorInstance = eltadorInstance;
            _settingsDataProvider = settingsDataProvider;
            _captureState = captureState;
            _fileSystemProvider = fileSystemProvider;

            // other resolution values will be calculated later
            _thumbnailKeepAspectRatioSettings = new SettingsData();
            _thumbnailKeepAspectRatioSettings.Set(new ScreenshotResolutionX { Value = (uint)ThumbnailMaxWidth });
            _thumbnailKeepAspectRatioSettings.Set(new ScreenshotResolutionY { Value = (uint)ThumbnailMaxHeight });
            // CUSTOM resolution mode is set so that the explicit X and Y values above are used.
            _thumbnailKeepAspectRatioSettings.Set(new ScreenshotResolution { Value = BasicTypes.ScreenshotResolution.CUSTOM });
            _thumbnailKeepAspectRatioSettings.Set(new ScreenshotViewportAspectRatio { Value = false });
            _thumbnailKeepAspectRatioSettings.Set(new CustomUiOverlayFile { Value = null });

            _thumbnailSettingsScope = new HashSet<Type>
            {
                typeof(ScreenshotResolutionX),
                typeof(ScreenshotResolutionY),
                typeof(ScreenshotResolution),
                typeof(ScreenshotViewportAspectRatio),
                typeof(CustomUiOverlayFile)
            };

            // Viewport screenshots only switch the resolution mode to WINDOW and leave every other
            // screenshot setting as the user has it.
            _viewportSettings = new SettingsData();
            _viewportSettings.Set(new ScreenshotResolution { Value = BasicTypes.ScreenshotResolution.WINDOW });
            _viewportScreenshotScope = new HashSet<Type>
            {
                typeof(ScreenshotResolution)
            };
        }

        public Task<byte[]> CreateThumbnailWithWindowAspectRatioAsync()
        {
            // We want to generate a thumbnail which fits into the maximum thumbnail size while
            // keeping the aspect ratio of the viewport. The screenshot resolution is scaled down
            // accordingly before capturing.
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                IEltadorCaptureApi captureApi;
                IEltadorCameraApi cameraApi;
                IEltadorSelectionApi selectionApi;
                // Any API that cannot be obtained is reported as the renderer not being started.
                if (!apiScope.TryGetCaptureApi(out captureApi) ||
                    !apiScope.TryGetCameraApi(out cameraApi) ||
                    !apiScope.TryGetSelectionApi(out selectionApi))
                {
                    throw new EltadorNotStartedException();
                }

                EltadorAPI.CameraParams cameraParams;
                cameraApi.GetCamera(out cameraParams);

                var resolutionX = cameraParams.Resolution.x;
                var resolutionY = cameraParams.Resolution.y;

                // The smaller of the two scale factors makes the longer side hit its limit.
                // Example: a 1200x600 camera gives 0.25 and 0.28, so 0.25 is used and the
                // thumbnail is 300x150.
                var scaleFactorX = ThumbnailMaxWidth / resolutionX;
                var scaleFactorY = ThumbnailMaxHeight / resolutionY;

                var scaleFactor = Math.Min(scaleFactorX, scaleFactorY);

                var newResolutionX = resolutionX * scaleFactor;
                var newResolutionY = resolutionY * scaleFactor;

                // The uint casts drop the fraction, so a scaled size never goes past the maximum.
                _thumbnailKeepAspectRatioSettings.Set(new ScreenshotResolutionX { Value = (uint)newResolutionX });
                _thumbnailKeepAspectRatioSettings.Set(new ScreenshotResolutionY { Value = (uint)newResolutionY });

                // Hover highlights are cleared so they don't show up in the captured image.
                selectionApi.DeactivateAllHoverEffects();

                return StartScreenshotCaptureAsync(captureApi, _thumbnailKeepAspectRatioSettings, _thumbnailSettingsScope);
            }
        }

        public Task<byte[]> CreateViewportScreenshotAsync()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                IEltadorCaptureApi captureApi;
                IEltadorSelectionApi selectionApi;
                if (!apiScope.TryGetCaptureApi(out captureApi) ||
                    !apiScope.TryGetSelectionApi(out selectionApi))
                {
                    throw new EltadorNotStartedException();
                }

                selectionApi.DeactivateAllHoverEffects();

                return StartScreenshotCaptureAsync(captureApi, _viewportSettings, _viewportScreenshotScope);
            }
        }

        private Task<byte[]> StartScreenshotCaptureAsync(
            IEltadorCaptureApi captureApi,
            SettingsData settings,
            ISet<Type> settingsScope)
        {
            // A new GUID per capture gives each request its own temp file, so overlapping captures
            // don't read or delete each other's output.
            var tempScreenshotFilename = Path.Combine(TempPath.GetTempPath(), string.Format("EltadorThumbnail_{0}.jpg", Guid.NewGuid()));
            // The current values are captured before the capture settings are loaded; the callback
            // puts them back.
            var originalSettingsProjection = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(settingsScope);
            var originalSettings = originalSettingsProjection.SettingsData;
            _settingsDataProvider.LoadSettings(SettingsChangeType.Automated, settings, settingsScope);

            _captureState.Start();

            var tcs = new TaskCompletionSource<byte[]>();
            // The callback reports the result as a numeric code, which is cast to EltadorResult
            // below; the returned task stays pending until it runs.
            captureApi.StartScreenshotCapturing(tempScreenshotFilename, (code) =>
            {
                _captureState.Stop();
                // Settings are restored before the result is looked at, so cancellations and
                // failures put them back as well.
                _settingsDataProvider.LoadSettings(SettingsChangeType.Automated, originalSettings, settingsScope);

                var result = (EltadorResult)code;
                switch (result)
                {
                    case EltadorResult.SUCCESS:
                        // The file is read before the delete below; on success the task gets the
                        // full JPEG bytes.
                        var fileData = _fileSystemProvider.ReadAllBytes(tempScreenshotFilename);
                        tcs.SetResult(fileData);
                        break;
                    case EltadorResult.CANCELLED:
                        tcs.SetCanceled();
                        break;
                    default:
                        tcs.SetException(new EltadorRendererException(result, "Could not generate thumbnail", null));
                        break;
                }
                // The temp file is removed after every outcome; a failed delete is ignored so it
                // can't affect the task that is already completed.
                if (System.IO.File.Exists(tempScreenshotFilename))
                {
                    try
                    {
                        _fileSystemProvider.Delete(tempScreenshotFilename);
                    }
                    catch
                    {
                        //silently ignoring this                       
                    }
                }

                return;
            });
            return tcs.Task;
        }
    }
}
