/*
 * Connects to the host API to write embedded images and to load texture files from library paths.
 * Loading picks a loader by key type and wraps the loaded bytes with their encoding and a file
 * name hint. Storing asks the host to create the embedded image and writes the path the host
 * returns back onto the EmbeddedTexture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class TextureCreator
{
    public TextureCreator(IHostApi hostApi, ILogger logger)
    {
        HostApi = hostApi;
        Logger = logger;
    }

    public bool TryLoadTextureSource(TextureKey key, LibraryPath libraryPath, [NotNullWhen(true)] out FileContentTextureSource? fileContentTextureSource)
    {
        // The GsmTextureKey arm must stay above the general TextureKey arm, which would otherwise
        // match every key first. A null key matches neither type pattern and throws.
        return key switch
        {
            GsmTextureKey => TryLoadTextureSource(new GsmTextureFileLoader(HostApi, Logger), key, libraryPath, out fileContentTextureSource),
            TextureKey => TryLoadTextureSource(new LibraryTextureFileLoader(HostApi, Logger), key, libraryPath, out fileContentTextureSource),
            _ => throw new ArgumentOutOfRangeException(nameof(key)),
        };
    }

    public bool TryStoreTexture(EmbeddedTexture embeddedTexture)
    {
        if (TryWriteToLibrary(embeddedTexture))
            return true;

        Logger.LogError($"Failed to write texture {embeddedTexture.Filename} to embedded texture library.");
        return false;
    }

    private bool TryWriteToLibrary(EmbeddedTexture embeddedTexture)
    {
        // The host is given the buffer's capacity of 256 characters as the limit for the returned
        // library path.
        var stringBuilder = new StringBuilder(256);

        if (HostApi.ELTADOR_CreateEmbeddedImage(embeddedTexture.Filename, stringBuilder, stringBuilder.Capacity) != HostApiErrCode.NoError)
            return false;

        // This assignment is what EmbeddedTexture.TryStore relies on to find the path after a
        // successful store.
        embeddedTexture.LibraryPath = stringBuilder.ToString();
        return true;
    }

    private bool TryLoadTextureSource(TextureFileLoaderBase textureFileLoader, TextureKey textureKey, LibraryPath libraryPath, out FileContentTextureSource? fileContentTextureSource)
    {
        fileContentTextureSource = null;

        if (!textureFileLoader.TryLoadTextureFile(textureKey, libraryPath, out var textureContent))
            return false;

        // Content without a description counts as a failed load, because the image encoding comes
        // from it.
        if (textureContent.Description == null)
            return false;

        fileContentTextureSource = new FileContentTextureSource
        {
            Content = textureContent.Data,
            ImageType = textureContent.Description.Encoding,
            FilenameHint = libraryPath.FileNameWithExtension
        };

        return true;
    }

    protected readonly ILogger Logger;
    protected readonly IHostApi HostApi;
}
