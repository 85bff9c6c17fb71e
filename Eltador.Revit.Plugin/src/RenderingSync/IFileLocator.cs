/*
 * Searches a path with an optional project path, returning success and the file.
 */
namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IFileLocator
    {
        bool Search(string searchPath, string? projectPath, out string? file);
    }
}
