using Eltador.IO;
using Rhino;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Creates the file lookup used while parsing one document's materials (textures relative to the document).
	/// </summary>
	public interface IFileFinderSessionFactory
	{
		IFileFinderSession CreateSession(RhinoDoc document);
	}
}
