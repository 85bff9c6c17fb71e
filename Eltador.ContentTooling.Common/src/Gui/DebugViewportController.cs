/*
 * Runs the preview renderer of the content tools and holds no state of its own beyond the four
 * injected dependencies. Start launches the instance with the configuration's parameters, then
 * applies console commands and a camera pose. LoadAssetProjectAsync unpacks a project's zipped
 * output on a worker thread and passes the chosen glTF to the asset loader. The camera and capture
 * methods each open their own API scope and throw EltadorNotStartedException when the API they
 * need is not available.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.ContentTooling.Common.Gui
{
    /// <summary>
    /// Drives the preview renderer of the asset editing tools: starts it with <see cref="DebugViewportConfiguration"/>,
    /// shows the generated output of an asset project (or its collision model), and reads, sets and captures the
    /// camera for thumbnails.
    /// </summary>
    public class DebugViewportController
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly DebugViewportConfiguration _configuration;
        private readonly ContentToolingAssetLoader _assetLoader;
        private readonly IFileSystemProvider _fileSystemProvider;

        public DebugViewportController(IEltadorInstance eltadorInstance, DebugViewportConfiguration configuration,
            ContentToolingAssetLoader assetLoader, IFileSystemProvider fileSystemProvider)
        {
            _eltadorInstance = eltadorInstance;
            _configuration = configuration;
            _assetLoader = assetLoader;
            _fileSystemProvider = fileSystemProvider;
        }

        public bool IsStarted => _eltadorInstance.IsRunning;

        /// <summary>
        /// Starts the renderer once and applies the configuration's post-startup commands and camera; false when
        /// the renderer did not start.
        /// </summary>
        public bool Start()
        {
            // A repeated call while running returns true without rerunning the commands or
            // resetting the camera, so configuration changes made after start are not applied
            // here.
            if (IsStarted)
            {
                return true;
            }

            if (!_eltadorInstance.Start(_configuration.GetStartupParameters()))
            {
                return false;
            }

            // Each API lookup can fail on its own; a missing API only skips its step, and Start
            // still returns true.
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (apiScope.TryGetSettingsApi(out var settingsApi))
                {
                    foreach (var command in _configuration.GetPostStartupConfigurationCommands())
                    {
                        settingsApi.ExecuteConsoleCommand(command);
                    }
                }

                if (apiScope.TryGetCameraApi(out var cameraApi))
                {
                    var camera = _configuration.GetPostStartupCameraParams();
                    cameraApi.SetCamera(camera);
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the project's generated output: the asset, or with <paramref name="collisionModel"/> its collision
        /// model (which the output holds only when one was imported). The output is unpacked into a temporary
        /// folder of the project, replacing the previous one.
        /// </summary>
        public Task LoadAssetProjectAsync(AssetProject assetProject, bool collisionModel = false, CancellationToken cancellationToken = default)
        {
            // The id and output data are read on the calling thread, before the worker task
            // starts.
            var assetId = assetProject.ProjectInfo.Id;
            var outputData = assetProject.OutputData;
            return Task.Run(() =>
            {
                if (!outputData.HasData)
                {
                    // Clearing the world keeps the viewport from still showing the previously
                    // loaded asset.
                    _assetLoader.ClearWorld();
                    return;
                }

                var directory = Path.Combine(TempPath.GetTempPath(), "ContentTooling", "Preview", assetId.ToString());
                // Deleting any earlier extraction first matters because ExtractToDirectory without
                // the overwrite flag throws an IOException when a file it writes already exists.
                if (_fileSystemProvider.DirectoryExists(directory))
                {
                    _fileSystemProvider.DeleteDirectory(directory, true);
                }
                _fileSystemProvider.CreateDirectory(directory);

                using (var stream = outputData.GetStream())
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(directory);
                }

                // The names follow the same "_phys" suffix rule that GltfDataSanitizer applies to
                // collision models, so "<id>_phys.gltf" is the collision model and "<id>.gltf" is
                // the asset.
                var modelFile = Path.Combine(directory, collisionModel ? $"{assetId}_phys.gltf" : $"{assetId}.gltf");
                // A collision model requested for a project that has none ends here and clears the
                // world instead of throwing.
                if (!_fileSystemProvider.Exists(modelFile))
                {
                    _assetLoader.ClearWorld();
                    return;
                }

                var assetPackage = _assetLoader.LoadAssetPackage(modelFile, Guid.Empty, assetId);
                // The token also goes to SendToRenderer, because the token given to Task.Run only
                // stops the work if cancellation comes before the task starts.
                _assetLoader.SendToRenderer(assetPackage, 0, null, cancellationToken);
            }, cancellationToken);
        }

        public EltadorAPI.CameraParams GetCamera()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (!apiScope.TryGetCameraApi(out var cameraApi))
                {
                    throw new EltadorNotStartedException();
                }

                cameraApi.GetCamera(out var camera);
                return camera;
            }
        }

        /// <summary>
        /// Moves the camera to the given pose, keeping its other parameters.
        /// </summary>
        public void SetCamera(vec3 position, quat orientation)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (!apiScope.TryGetCameraApi(out var cameraApi))
                {
                    throw new EltadorNotStartedException();
                }

                // The current camera is read first so that only position and orientation change
                // and the other parameters are written back unchanged.
                cameraApi.GetCamera(out var camera);
                camera.Position = position;
                camera.Orientation = orientation;
                cameraApi.SetCamera(camera);
            }
        }

        /// <summary>
        /// Captures the viewport as a thumbnail (JPEG) at the capture resolution the configuration sets.
        /// </summary>
        public Task<byte[]> CreateThumbnailAsync()
        {
            // The capture is only started inside this scope; the returned task completes later
            // from the callback, which can run after the scope has been disposed.
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (!apiScope.TryGetCaptureApi(out var captureApi))
                {
                    throw new EltadorNotStartedException();
                }

                // A new name per call keeps concurrent captures apart.
                var file = Path.Combine(TempPath.GetTempPath(), $"EltadorThumbnail_{Guid.NewGuid()}.jpg");
                var tcs = new TaskCompletionSource<byte[]>();
                var result = captureApi.StartScreenshotCapturing(file, code =>
                {
                    try
                    {
                        // The callback receives a raw code, which is cast to EltadorResult to
                        // choose between result, cancellation and fault.
                        var captureResult = (EltadorResult)code;
                        if (captureResult == EltadorResult.SUCCESS)
                        {
                            // The bytes are read here, before the finally block deletes the file.
                            tcs.SetResult(_fileSystemProvider.ReadAllBytes(file));
                        }
                        else if (captureResult == EltadorResult.CANCELLED)
                        {
                            tcs.SetCanceled();
                        }
                        else
                        {
                            tcs.SetException(new EltadorRendererException(captureResult, "Could not generate thumbnail"));
                        }
                    }
                    catch (Exception e)
                    {
                        // TrySetException is used because the exception may come from a Set call
                        // made after the task was already completed, and a second Set call would
                        // throw again.
                        tcs.TrySetException(e);
                    }
                    finally
                    {
                        // The temporary file is removed on every outcome, including failures and
                        // cancellation.
                        if (_fileSystemProvider.Exists(file))
                        {
                            _fileSystemProvider.Delete(file);
                        }
                    }
                });

                // When the capture cannot start, the task faults; TrySet is used because the
                // callback may already have completed it.
                if (result != EltadorResult.SUCCESS)
                {
                    tcs.TrySetException(new EltadorRendererException(result, "Could not start the thumbnail capture"));
                }

                return tcs.Task;
            }
        }
    }
}
