/*
 * Creates a FileFinderSession for a project path, handing each one the file system provider,
 * alpha-mask extractor and logger held here. Each session owns its own lookup caches, so a new
 * session starts with nothing cached.
 */
using Eltador.FileSystem;
using Eltador.Materials.Textures;

namespace Eltador.IO
{
    public class FileFinder : IFileFinder
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IAlphaMaskExtractor _alphaMaskExtractor;
        private readonly ILogger _logger;
        public FileFinder(IFileSystemProvider fileSystemProvider, IAlphaMaskExtractor alphaMaskExtractor, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _alphaMaskExtractor = alphaMaskExtractor;
            _logger = logger;
        }

        public IFileFinderSession CreateSession(string projectPath)
        {
            return new FileFinderSession(_fileSystemProvider, _alphaMaskExtractor, _logger, projectPath);
        }
    }
}
