/*
 * Tracks one texture file and its copy in the embedded library, keyed by the file name without its
 * extension. LibraryPath is looked up lazily from the texture cache and remembered once found.
 * EnsureUpToDate stores the texture when it has no library path or its path contains
 * "EltadorTextures". Storing goes through the cache's TryAddNew: TextureCreator writes the image
 * and sets LibraryPath on this object, and the cache then records the identifier against that
 * path.
 */
using System.IO;
using Eltador.Archicad.Plugin.FileSystem;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class EmbeddedTexture
{
    public EmbeddedTexture(ITextureCache textureCache, PathString filename, ILogger logger)
    {
        _textureCache = textureCache;
        _logger = logger;
        Filename = filename;
        // For a file named "Brick.png" the identifier is "Brick"; the cache compares identifiers
        // case-insensitively.
        Identifier = CreateIdentifier(filename);
    }

    public EmbeddedTexture(
        ITextureCache textureCache, PathString filename, PathString libraryPath, ILogger logger) : this(textureCache, filename, logger)
    {
        _logger = logger;
        // Setting the path explicitly skips the lazy cache lookup.
        LibraryPath = libraryPath;
    }

    public string Identifier { get; }

    public PathString Filename { get; init; }

    public PathString LibraryPath
    {
        get
        {
            // Only a non-null result is remembered, so a missing texture is looked up again on
            // every read.
            if (_libraryPath == null && Identifier != null)
                _libraryPath = _textureCache.GetTexturePath(Identifier);

            return _libraryPath;
        }
        set => _libraryPath = value;
    }

    public bool ExistsInEmbeddedLibrary => LibraryPath != null;

    public void EnsureUpToDate()
    {
        if (!NeedsUpdateInEmbeddedLibrary())
            return;

        if (!TryStore())
        {
            // A failed store is only logged; the texture is left without a library path.
            _logger.LogWarning($"Failed to write texture {Identifier} from {Filename} to the embedded library.");
        }
    }

    private bool TryStore()
    {
        // On success TextureCreator has already set LibraryPath, so a path that is still null
        // means the host reported success without returning a path.
        if (_textureCache.TryAddNew(this))
        {
            if (!ExistsInEmbeddedLibrary)
                throw new FileNotFoundException($@"Embedded Texture file {Identifier} was expected, but not found.");

            return true;
        }

        // Clearing the path makes the next read ask the cache again.
        LibraryPath = null;
        return false;
    }

    private static string CreateIdentifier(PathString filename)
    {
        return Path.GetFileNameWithoutExtension(filename);
    }

    /// <summary>
    /// Missing textures and those whose path contains "EltadorTextures" are always rewritten; any
    /// other existing library path is left as it is.
    /// </summary>
    private bool NeedsUpdateInEmbeddedLibrary()
    {
        if (!ExistsInEmbeddedLibrary)
            return true;

        if (IsEltadorTexture())
            return true;

        return false;

        // The test uses an ordinal, case-sensitive match on the path text.
        bool IsEltadorTexture() => LibraryPath.ToString().Contains("EltadorTextures");
    }

    private PathString? _libraryPath;
    private readonly ITextureCache _textureCache;
    private readonly ILogger _logger;
}
