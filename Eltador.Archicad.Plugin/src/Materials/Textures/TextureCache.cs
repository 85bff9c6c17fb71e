/*
 * Maps texture names to library locations and caches loaded texture content per key. Names come
 * from existing GSM entries, from embedded textures, or from textures newly stored through
 * TextureCreator. TryGetTexture first checks the content cache, then resolves the key's name to a
 * location and asks TextureCreator to load it; only successful loads are cached.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class TextureCache : ITextureCache
{
    public TextureCache(TextureCreator textureCreator)
    {
        _textureCreator = textureCreator;
    }

    public void AddExistingGsm(LibraryPath libraryPath, PathString location)
    {
        // A later registration for the same name overwrites the earlier location.
        _textureFilePaths[libraryPath.FileNameWithoutExtension] = location;
    }

    public void AddExisting(EmbeddedTexture embeddedTexture)
    {
        // Reading LibraryPath may itself query this cache, and the value stored may be null.
        _textureFilePaths[embeddedTexture.Identifier] = embeddedTexture.LibraryPath;
    }

    public bool TryAddNew(EmbeddedTexture embeddedTexture)
    {
        if (_textureCreator.TryStoreTexture(embeddedTexture))
        {
            AddExisting(embeddedTexture);
            return true;
        }

        return false;
    }

    [return: MaybeNull]
    public PathString GetTexturePath(string textureName)
        => _textureFilePaths.TryGetValue(textureName, out var result) ? result : null;

    public bool TryGetTexture(TextureKey textureKey, [NotNullWhen(true)] out FileContentTextureSource? textureSource)
    {
        textureSource = null;

        if (_textureContentCache.TryGetValue(textureKey, out var createdSource))
        {
            textureSource = createdSource;
            return true;
        }

        if (!_textureFilePaths.TryGetValue(textureKey.Name, out var location))
            return false;

        var libraryPath = new LibraryPath(location);

        if (!_textureCreator.TryLoadTextureSource(textureKey, libraryPath, out textureSource))
            return false;

        // Add cannot hit a duplicate here, because this line runs only after a cache miss for this
        // key.
        _textureContentCache.Add(textureKey, textureSource);
        return true;
    }

    private readonly TextureCreator _textureCreator;

    /// <summary>
    /// Names are compared case-insensitively with the invariant culture, so "brick" and "Brick"
    /// share one entry.
    /// </summary>
    private readonly Dictionary<string, PathString> _textureFilePaths = new(StringComparer.InvariantCultureIgnoreCase);
    /// <summary>
    /// Failed loads are not stored, so they are retried on every request.
    /// </summary>
    private readonly Dictionary<TextureKey, FileContentTextureSource> _textureContentCache = [];
}
