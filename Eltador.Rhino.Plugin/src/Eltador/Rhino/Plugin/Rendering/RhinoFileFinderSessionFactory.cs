/*
 * Creates a file finder session for one Rhino document. It passes the shared file system provider,
 * alpha mask extractor and logger, together with the document's path. Each call builds a new
 * session, so nothing found during one parse carries into the next.
 */
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Materials.Textures;
using Rhino;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// One file finder session per parse, rooted at the document's folder.
	/// </summary>
	public class RhinoFileFinderSessionFactory : IFileFinderSessionFactory
	{
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly IAlphaMaskExtractor _alphaMaskExtractor;
		private readonly ILogger _logger;

		public RhinoFileFinderSessionFactory(IFileSystemProvider fileSystemProvider, IAlphaMaskExtractor alphaMaskExtractor, ILogger logger)
		{
			_fileSystemProvider = fileSystemProvider;
			_alphaMaskExtractor = alphaMaskExtractor;
			_logger = logger;
		}

		public IFileFinderSession CreateSession(RhinoDoc document)
			=> new FileFinderSession(_fileSystemProvider, _alphaMaskExtractor, _logger, document.Path);
	}
}
