/*
 * Locates texture files for material export, using the Archicad host and the file system. The
 * locator holds the host API, file system access, texture creator and logger. Each call to Create
 * builds a session whose constructor asks the host to enumerate every file it knows and fills a
 * texture cache from them. Lookups go through TryLocateTextureFile, which tries that cache first
 * and falls back to loading a file found at the given path. Texture-name uniqueness is answered by
 * the host directly, without a session.
 */
using System.IO;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.FileSystem;

namespace Eltador.Archicad.Plugin.FileSystem;

public class ArchicadMaterialFileLocator
{
    public const int MaxFileNameLength = 256;

    private readonly TextureCreator _textureCreator;
    private readonly IHostApi _hostApi;
    private readonly IFileSystemProvider _fileSystem;
    private readonly ILogger _logger;

    public ArchicadMaterialFileLocator(
        TextureCreator textureCreator,
        IHostApi hostApi,
        IFileSystemProvider fileSystemProvider,
        ILogger logger)
    {
        _textureCreator = textureCreator;
        _hostApi = hostApi;
        _fileSystem = fileSystemProvider;
        _logger = logger;
    }

    /// <summary>
    /// Each call builds a new session, so the host's file enumeration and cache filling run again
    /// every time; the session shares this locator's host API, file system and texture creator.
    /// </summary>
    public IMaterialFileLocatorSession Create()
    {
        return new MaterialFileLocatorSession(this, _logger);
    }

    /// <summary>
    /// Asks the Archicad host whether a given texture name is unique.
    /// </summary>
    public bool IsUniqueTextureName(string textureName)
    {
        // The host writes the answer into the out flag, and the method returns that flag
        // unchanged.
        _hostApi.ELTADOR_ValidateTextureNameUniqueness(textureName, out bool isUnique);
        return isUnique;
    }

    /// <summary>
    /// The texture cache belongs to the session, so textures registered in one session are not seen
    /// by another.
    /// </summary>
    private class MaterialFileLocatorSession : IMaterialFileLocatorSession
    {
        private readonly ILogger _logger;
        private readonly IHostApi _hostApi;
        private readonly IFileSystemProvider _fileSystem;
        private readonly TextureCreator _textureCreator;

        public ITextureCache TextureCache { get; }

        public MaterialFileLocatorSession(ArchicadMaterialFileLocator parent, ILogger logger)
        {
            _logger = logger;
            _hostApi = parent._hostApi;
            _fileSystem = parent._fileSystem;
            _textureCreator = parent._textureCreator;
            TextureCache = new TextureCache(_textureCreator);
            // Initialize runs after the cache is created because its callback adds entries to that
            // cache.
            Initialize();
        }

        private void Initialize()
        {
            _hostApi.ACWAPI_EnumerateAllFiles(location =>
            {
                var file = Path.GetFileName(location);
                // Path.GetFileName yields null only for a null location; such an entry is not
                // registered, and the callback answers false for it instead of true.
                if (file is null)
                {
                    return false;
                }

                FileExtension extension = (FileExtension)Path.GetExtension(file);

                // Files with a supported texture extension become embedded textures named by the
                // bare file name and pointing at the full location. GSM files are registered
                // separately. Any other extension is ignored but still answers true.
                if (Filetypes.Configuration.IsSupported(extension))
                {
                    EmbeddedTexture texture = new(TextureCache, (PathString)file, (PathString)location, _logger);
                    TextureCache.AddExisting(texture);
                }
                else if (GsmTextureFileLoader.IsGsmExtension(extension))
                {
                    TextureCache.AddExistingGsm(new LibraryPath((PathString)file), (PathString)location);
                }

                return true;
            });
        }

        public bool TryLocateOnFileSystem(PathString path, out PathString location)
        {
            // An existing path is returned exactly as given; no other folders are searched here.
            if (_fileSystem.Exists(path))
            {
                location = path;
                return true;
            }

            location = null;
            return false;
        }

        public bool TryLocateTextureFile(string textureFile, uint? gsmTextureIdentifier, out FileContentTextureSource textureSource)
        {
            // A null or empty name fails at once with a null source, before any cache key is
            // built.
            if (string.IsNullOrEmpty(textureFile))
            {
                textureSource = null;
                return false;
            }

            // When a GSM identifier is present, the lookup uses a GsmTextureKey that carries both
            // the name and the identifier, not a key with the name alone.
            TextureKey textureKey = gsmTextureIdentifier.HasValue
                ? new GsmTextureKey() { Name = textureFile, GsmIdentifier = gsmTextureIdentifier.Value }
                : new TextureKey() { Name = textureFile };

            // Cache hits, including textures registered by Initialize, return without touching the
            // file system.
            if (TextureCache.TryGetTexture(textureKey, out textureSource))
            {
                return true;
            }

            // On a cache miss, the texture name itself is tried as a file path.
            if (TryLocateOnFileSystem((PathString)textureFile, out var location))
            {
                LibraryPath libraryPath = new LibraryPath(location);
                // Returns true only when the file exists and its texture source loads.
                return _textureCreator.TryLoadTextureSource(textureKey, libraryPath, out textureSource);
            }

            return false;
        }
    }
}
