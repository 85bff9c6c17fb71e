/*
 * Validates a file path and returns an IFilenameValidationResult.
 */
namespace Eltador.Materials.Textures
{
    public interface ITextureSlotFileValidator
    {
        IFilenameValidationResult Validate(string filePath);
    }
}
