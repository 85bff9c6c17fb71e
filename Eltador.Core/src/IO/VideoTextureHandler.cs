using System;
using System.IO;
using Eltador.FileSystem;
using Eltador.RendererApi;

namespace Eltador.IO
{
    /// <summary>
    /// Checks video textures and makes their thumbnails through the renderer's utilities API; both
    /// fail while the renderer is not running.
    /// </summary>
    public class VideoTextureHandler : IVideoTextureHandler
    {
        private readonly IEltadorInstance _eltadorInstance;

        public VideoTextureHandler(IEltadorInstance eltadorInstance)
        {
            _eltadorInstance = eltadorInstance;
        }

        public bool ValidateVideoTexture(string videoTexturePath)
        {
            using var apiScope = _eltadorInstance.BeginApiScope();
            return apiScope.TryGetUtilitiesApi(out var utilitiesApi)
                   && utilitiesApi.CheckVideoTextureSupport(videoTexturePath) == VideoCheckResult.SUCCESS;
        }

        public bool TryGenerateVideoThumbnail(string videoTexturePath, out string thumbnailPath)
        {
            thumbnailPath = Path.Combine(TempPath.GetTempPath(), $"{Guid.NewGuid():D}.png");
            using var apiScope = _eltadorInstance.BeginApiScope();
            return apiScope.TryGetUtilitiesApi(out var utilitiesApi)
                   && utilitiesApi.TryGenerateVideoThumbnail(videoTexturePath, thumbnailPath);
        }
    }
}
