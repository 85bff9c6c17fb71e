/*
 * Finds a file, given a search path and a project path.
 */
namespace Eltador.Revit.Plugin.Export
{
    public interface IFileLocator
    {
        bool Search(string searchPath, string projectPath, out string file);
    }
}
