/*
 * TryFindFile takes the path by ref, so it can rewrite the caller's string variable.
 */
namespace Eltador.IO
{
    public interface IFileFinderSession
    {
        bool TryFindFile(ref string filePath);

        bool HasAlphaChannel(string texturePath);
    }
}
