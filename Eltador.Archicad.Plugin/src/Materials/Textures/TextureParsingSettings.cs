/*
 * Holds texture parsing options: Default keeps unresolved texture paths, while ForRenderer drops
 * them.
 */
namespace Eltador.Archicad.Plugin.Materials.Textures;

public class TextureParsingSettings
{
	public bool AllowInvalidTexturePaths { get; init; } = true;

	public static readonly TextureParsingSettings Default = new();
	public static readonly TextureParsingSettings ForRenderer = new()
	{
		AllowInvalidTexturePaths = false
	};
}
