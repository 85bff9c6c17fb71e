/*
 * Searches a search path and a project path for a file, reporting success.
 */
namespace Eltador.Revit.Plugin.Export
{
	public interface IFileLocator
	{
		bool Search(string searchPath, string projectPath, out string file);
	}
}
