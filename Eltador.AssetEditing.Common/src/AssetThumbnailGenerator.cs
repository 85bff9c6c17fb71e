/*
 * Captures a thumbnail image from the debug viewport and stores it on an asset project, together
 * with the camera position and orientation. CreateThumbnailForProjectAsync calls
 * GetThumbnailDataAndConfigAsync, which reads the camera before awaiting the image bytes. The
 * configuration then goes to the project info and the image stream to the project metadata.
 */
using System.IO;
using System.Threading.Tasks;
using Eltador.AssetEditing.Common.Gui;

namespace Eltador.AssetEditing.Common
{
    using A;

    public class AssetThumbnailGenerator
    {
        private readonly DebugViewportController _debugViewportController;

        public AssetThumbnailGenerator(DebugViewportController debugViewportController)
        {
            _debugViewportController = debugViewportController;
        }

        public async Task CreateThumbnailForProjectAsync(AssetProject project)
        {
            var value = await GetThumbnailDataAndConfigAsync();
            project.ProjectInfo.ThumbnailConfiguration = value.Item2;
            project.MetaData.SetThumbnail(value.Item1);
        }

        public async Task<(Stream, ThumbnailConfiguration)> GetThumbnailDataAndConfigAsync()
        {
            var thumbnailConfig = GetThumbnailConfig();
            // The awaited byte array is wrapped in a new MemoryStream that the caller receives and
            // must dispose.
            return (new MemoryStream(await _debugViewportController.CreateThumbnailAsync()), thumbnailConfig);
        }

        private ThumbnailConfiguration GetThumbnailConfig()
        {
            var cameraParams = _debugViewportController.GetCamera();
            return new ThumbnailConfiguration
            {
                CameraPosition = cameraParams.Position,
                CameraOrientation = cameraParams.Orientation
            };
        }
    }
}
