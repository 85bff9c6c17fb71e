/*
 * Writes bytes under a suggested name and extension, returns a string, and cleans up leftover
 * files.
 */
namespace Eltador.Materials
{
    public interface ITextureCache
    {
        string Write(byte[] content, string filenameSuggestion, string extension);

        void CleanPreviouslyLeftoverFiles();
    }
}
