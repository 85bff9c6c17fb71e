/*
 * Extension helpers that move between Archicad texture and material data and the generic texture
 * model. They pick the texture out of a settings variant, choose between an in-memory content
 * source and a path source, and read a path, file name hint or content back out of a
 * TextureSource. The pattern switches throw ArgumentOutOfRangeException for unknown subclasses and
 * NotSupportedException for BitmapTextureSource, so a new settings or source type needs a matching
 * case here.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public static class ArchicadTextureExtensions
{
	public static FileContentTextureSource ToFileContentTextureSource(this ArchicadTexture archicadTexture)
	{
		// The image type is detected from the path and bytes; when no description is recognised,
		// the encoding falls back to default(BitmapEncoding) instead of failing.
		return new FileContentTextureSource
		{
			Content = archicadTexture.Content,
			ImageType = new TextureFileLoader.TextureContent(archicadTexture.Filepath, archicadTexture.Content).Description?.Encoding ?? default(BitmapEncoding),
			FilenameHint = Path.GetFileName(archicadTexture.Filepath)
		};
	}
	
	public static Texture? GetTexture(this AlbedoSettings settings)
	{
		return (settings as TextureAlbedoSettings)?.Texture;
	}

	/// <summary>
	/// A null settings object yields null, while an unhandled subclass throws.
	/// </summary>
	public static ImageTexture? GetTexture(this HeightSettings? heightSettings)
	{
		return heightSettings switch
		{
			BumpHeightSettings bumpHeightSettings => bumpHeightSettings.BumpTexture,
			DisplacementHeightSettings displacementHeightSettings => displacementHeightSettings.DisplacementTexture,
			NormalHeightSettings normalHeightSettings => normalHeightSettings.NormalTexture,
			UnspecifiedHeightSettings unspecifiedHeightSettings => unspecifiedHeightSettings.Texture,
			null => null,
			_ => throw new ArgumentOutOfRangeException(nameof(heightSettings))
		};
	}

	/// <summary>
	/// Plain roughness has no texture, so it yields null just like a null argument.
	/// </summary>
	public static ImageTexture? GetTexture(this RoughnessSettings roughnessSettings)
	{
		return roughnessSettings switch
		{
			PlainRoughnessSettings => null,
			TextureRoughnessSettings textureRoughnessSettings => textureRoughnessSettings.RoughnessTexture,
			null => null,
			_ => throw new ArgumentOutOfRangeException(nameof(roughnessSettings))
		};
	}

	public static ImageTexture? GetTexture(this TransparencySettings transparencySettings)
	{
		return transparencySettings switch
		{
			FrostedGlassTransparencySettings => null,
			TransparencyTextureTransparencySettings transparencyTextureSettings => transparencyTextureSettings.TransparencyTexture,
			AlphaTransparencySettings => null,
			MaskTextureTransparencySettings maskTextureSettings => maskTextureSettings.MaskTexture,
			null => null,
			_ => throw new ArgumentOutOfRangeException(nameof(transparencySettings))
		};
	}

	public static TextureSource? GetTextureSource(this Texture? texture)
	{
		return (texture as ImageTexture)?.ImageSource;
	}
	
	/// <summary>
	/// Missing or empty content gives a path source, or null when the location is empty too.
	/// Content with an unrecognised encoding also falls back to the path source, so those bytes are
	/// not carried over. Only recognised content becomes a FileContentTextureSource.
	/// </summary>
	public static TextureSource? GetTextureSource(this ArchicadMaterialData nativeMaterial)
	{
		var textureContent = new TextureFileLoader.TextureContent(nativeMaterial.TextureLocation, nativeMaterial.TextureContent);

		if (textureContent.Data is null || textureContent.Data.Length == 0)
		{
			return string.IsNullOrEmpty(nativeMaterial.TextureLocation)
				? null
				: new FilepathTextureSource
				{
					Filepath = nativeMaterial.TextureLocation,
				};
		}

		var encoding = textureContent.Description?.Encoding ?? null;
			
		return encoding != null
			? new FileContentTextureSource
			{
				Content = textureContent.Data,
				ImageType = textureContent.Description!.Encoding,
				FilenameHint = Path.GetFileName(nativeMaterial.TextureLocation),
			}
			: new FilepathTextureSource
			{
				Filepath = nativeMaterial.TextureLocation,
			};
	}
	
	/// <summary>
	/// A content source yields null but a null source yields an empty string, so callers can use ??
	/// to fall through to GetTextureFilenameHint only for content sources.
	/// </summary>
	public static PathString? GetTexturePath(this TextureSource? textureSource)
	{
		return textureSource switch
		{
			FilepathTextureSource source => source.Filepath,
			FileContentTextureSource => null,
			null => string.Empty,
			BitmapTextureSource => throw new NotSupportedException("BitmapTextureSource"),
			_ => throw new ArgumentOutOfRangeException(nameof(textureSource)),
		};
	}

	public static PathString? GetTextureFilenameHint(this TextureSource? textureSource)
	{
		return textureSource switch
		{
			FilepathTextureSource source => Path.GetFileName(source.Filepath),
			FileContentTextureSource source => source.FilenameHint,
			null => string.Empty,
			BitmapTextureSource => throw new NotSupportedException("BitmapTextureSource"),
			_ => throw new ArgumentOutOfRangeException(nameof(textureSource)),
		};
	}

	/// <summary>
	/// The content is rebuilt with the filename hint as its name, so the format description depends
	/// on that hint and the bytes.
	/// </summary>
	public static TextureFileLoader.TextureContent? GetTextureContent(this TextureSource? textureSource)
	{
		return textureSource switch
		{
			FileContentTextureSource source => new TextureFileLoader.TextureContent(source.FilenameHint, source.Content),
			FilepathTextureSource => null,
			null => null,
			BitmapTextureSource => throw new NotSupportedException("BitmapTextureSource"),
			_ => throw new ArgumentOutOfRangeException(nameof(textureSource)),
		};
	}
}
