/*
 * Declares a factory that opens a file-finder session for a project path string.
 */
namespace Eltador.IO
{
    public interface IFileFinder
    {
        IFileFinderSession CreateSession(string projectPath);
    }
}
