/*
 * Takes a filename validation result and returns a bool confirmation.
 */
namespace Eltador.Materials.Textures
{
    public interface IFilenameValidationInteractionService
    {
        bool ConfirmValidationResult(IFilenameValidationResult validationResult);
    }
}
