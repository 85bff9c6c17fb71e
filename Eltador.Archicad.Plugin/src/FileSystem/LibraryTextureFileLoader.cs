using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials.Textures;

namespace Eltador.Archicad.Plugin.FileSystem;

/// <summary>
/// Reads a plain texture file of the library through the host; the file extension gives the
/// image format.
/// </summary>
public class LibraryTextureFileLoader : TextureFileLoaderBase
{
	public LibraryTextureFileLoader (IHostApi hostApi, ILogger logger) : base(hostApi, logger)
	{
	}

	public override bool TryLoadTextureFile (TextureKey textureKey, LibraryPath libraryPath, out TextureContent content)
	{
		content = null;
		if (HostApi.ACWAPI_ReadFile (libraryPath.FilePath, OnFileRead) != HostApiErrCode.NoError || Content?.Data == null)
			return false;

		Content.Description = Filetypes.Configuration[libraryPath.Extension];
		content = Content;
		return true;
	}
}
