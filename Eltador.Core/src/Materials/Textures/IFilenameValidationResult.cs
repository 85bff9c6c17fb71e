/*
 * Validation outcome made of a filename, a validity flag and a FileNameErrorStatus.
 */
namespace Eltador.Materials.Textures
{
    public interface IFilenameValidationResult
    {
        string Filename { get; }

        bool IsValid { get; }

        FileNameErrorStatus FileNameErrorStatus { get; }
    }
}
