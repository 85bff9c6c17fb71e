/*
 * Checks a texture file path and reports the outcome, starting from a valid result and marking it
 * UnsupportedFormat when a check fails.
 */
using System.IO;
using Eltador.Materials.Textures;
using Eltador.IO;

namespace Eltador.Gui.Materials.Textures
{
    public class TextureSlotFileValidator : ITextureSlotFileValidator
    {
        private readonly IVideoTextureHandler _videoTextureHandler;

        public TextureSlotFileValidator(IVideoTextureHandler videoTextureHandler)
        {
            _videoTextureHandler = videoTextureHandler;
        }
        public virtual IFilenameValidationResult Validate(string filePath)
        {
            var validationResult = new FilenameValidationResult
            {
                Filename = Path.GetFileNameWithoutExtension(filePath),
                IsValid = true,
                FileNameErrorStatus = FileNameErrorStatus.None
            };

            // Fails on an unsupported extension, or on a video texture file that the video handler
            // rejects. Short-circuit evaluation means the handler is consulted only for supported
            // video files.
            if (!TextureFileExtensions.HasSupportedExtension(filePath)
                || (TextureFileExtensions.IsVideoTextureFile(filePath)
                    && !_videoTextureHandler.ValidateVideoTexture(filePath)))
            {
                validationResult.IsValid = false;
                validationResult.FileNameErrorStatus = FileNameErrorStatus.UnsupportedFormat;
            }

            return validationResult;
        }
    }
}
