/*
 * Lets the user choose a texture file and puts it into a slot. It builds a file dialog filter,
 * asks the interaction provider for a path, and has the validator check that path. The validation
 * interaction service must confirm the result before the slot is changed.
 */
using Eltador.Localization;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// Lets the user pick the file of a texture slot; the file is checked first and a refused file
    /// leaves the slot as it was.
    /// </summary>
    public class TextureSlotInteractionService : ITextureSlotInteractionService
    {
        private readonly IInteractionProvider _interactionProvider;
        private readonly ITextureSlotFileValidator _fileValidator;
        private readonly IFilenameValidationInteractionService _validationInteractionService;

        public TextureSlotInteractionService(IInteractionProvider interactionProvider, ITextureSlotFileValidator fileValidator,
            IFilenameValidationInteractionService validationInteractionService)
        {
            _interactionProvider = interactionProvider;
            _fileValidator = fileValidator;
            _validationInteractionService = validationInteractionService;
        }

        public void PromptTextureSourceSelection(TextureSlotBase textureSlot)
        {
            // The filter is the localized title, a bar, then every image and video extension as a
            // wildcard, joined by semicolons; if the lists held .png and .mp4 this gives
            // "Title|*.png;*.mp4".
            var filter = MaterialEditor.AllSupportedTextureFiles_Title + "|"
                         + string.Join(";", System.Linq.Enumerable.Select(
                             System.Linq.Enumerable.Concat(TextureFileExtensions.ImageFileExtensions, TextureFileExtensions.VideoTextureFileExtensions),
                             extension => "*" + extension));
            // The dialog starts in the folder of the slot's current file. GetDirectoryName returns
            // null for a null or root path, and that null becomes an empty string.
            var file = _interactionProvider.RequestFileReadPath(filter, System.IO.Path.GetDirectoryName(textureSlot.FilePath) ?? string.Empty);
            // A cancelled dialog (null or empty path) returns before any validation. Otherwise the
            // slot changes only when the confirmation call returns true.
            if (string.IsNullOrEmpty(file) || !_validationInteractionService.ConfirmValidationResult(_fileValidator.Validate(file)))
            {
                return;
            }

            textureSlot.SetTexture(file, false);
        }
    }
}
