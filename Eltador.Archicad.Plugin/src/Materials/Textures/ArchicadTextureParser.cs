/*
 * Turns Archicad material and texture data into ImageTexture and VideoTexture objects. A source is
 * resolved in this order: bytes already supplied by Archicad, then a load through
 * TextureFileLoader from the recorded path, then an optional fallback texture. When all of these
 * fail, AllowInvalidTexturePaths decides whether the unresolved path source is kept or the texture
 * is dropped. ParseTransparencyTexture combines the mask texture, the native transparent pattern
 * and alpha detection to choose the slot.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Materials.Textures;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class ArchicadTextureParser
{
	private readonly TextureParsingSettings _parsingSettings;
	private readonly IAlphaMaskDetector _alphaMaskDetector;
	private readonly TextureFileLoader _textureFileLoader;
	private readonly ILogger _logger;

	public ArchicadTextureParser(TextureParsingSettings? parsingSettings, IAlphaMaskDetector alphaMaskDetector, TextureFileLoader textureFileLoader, ILogger logger)
	{
		// A null settings argument uses Default, which keeps unresolved paths.
		_parsingSettings = parsingSettings ?? TextureParsingSettings.Default;
		_alphaMaskDetector = alphaMaskDetector;
		_textureFileLoader = textureFileLoader;
		_logger = logger;
	}

	// Image textures that only reference a path require loading from the file system
	public ImageTexture? NativeToImageTexture(ArchicadMaterialData nativeMaterial, ArchicadTexture? fallback = null)
	{
		var textureSource = nativeMaterial.GetTextureSource();

		// Load from the file system when not fetched from Archicad
		TextureSource TryLoadFromFilesystem(FilepathTextureSource source)
		{
			// The out argument writes straight into the enclosing textureSource variable, and the
			// caller then assigns the returned value to it again.
			if (TryLoadFromFileSystem(source.Filepath, fallback, out textureSource))
			{
				return textureSource;
			}
			_logger.LogError($"Did not find texture {source.Filepath}.");
			return _parsingSettings.AllowInvalidTexturePaths ? source : null;
		}

		if (textureSource is FilepathTextureSource tempSource)
		{
			textureSource = TryLoadFromFilesystem(tempSource);
		}

		if (textureSource is null)
		{
			return null;
		}

		// The native material carries only size and rotation, so inversion and brightness are
		// fixed to false and 1.0 below.
		var transformation = TextureTransformationHelper.GetTransformationDouble(
			nativeMaterial.XSize,
			nativeMaterial.YSize,
			nativeMaterial.RotAng
		);

		return new ImageTexture
		{
			Transformation = transformation,
			IsInverted = false,
			Brightness = 1.0,
			Slot = SlotSource.Default,
			ImageSource = textureSource
		};
	}

	private bool TryLoadFromFileSystem(PathString textureLocation, out TextureSource? textureSource)
	{
		return TryLoadFromFileSystem(textureLocation, null, out textureSource);
	}
	
	/// <summary>
	/// A file that loads but has no recognised description returns false at once, without trying
	/// the fallback. The fallback is used only when the location is empty or the load fails.
	/// </summary>
	private bool TryLoadFromFileSystem(PathString textureLocation, ArchicadTexture? fallback, out TextureSource? textureSource)
	{
		if (!string.IsNullOrEmpty(textureLocation) && _textureFileLoader.TryLoadTextureFile(textureLocation, out var textureContent))
		{
			if (textureContent.Description == null)
			{
				textureSource = null;
				return false;
			}
			
			textureSource = new FileContentTextureSource
			{
				Content = textureContent.Data,
				ImageType = textureContent.Description.Encoding,
				FilenameHint = Path.GetFileName(textureLocation)
			};
			return true;
		}

		if (fallback != null)
		{
			// This returns true even if ToTextureSource gives null, so NativeToImageTexture relies
			// on its own null check to drop the texture. ToTextureSource calls the overload
			// without a fallback, so the two methods cannot recurse into each other.
			textureSource = ToTextureSource(fallback);
			return true;
		}
		
		textureSource = null;
		
		return false;
	}
	
	public ImageTexture? ToImageTexture(ArchicadTexture? texture)
	{
		if (texture is null)
		{
			return null;
		}

		var transformation = TextureTransformationHelper.GetTransformationDouble(
			texture.Width,
			texture.Height,
			texture.Rotation
		);

		var textureSource = ToTextureSource(texture);
		if (textureSource is null)
		{
			return null;
		}
		
		return new ImageTexture
		{
			Transformation = texture.UseExplicitTransformation ? transformation : new ImplicitTransformation(),
			IsInverted = texture.IsInverted,
			Brightness = texture.Brightness,
			Slot = SlotSource.Default,
			ImageSource = textureSource
		};
	}

	private TextureSource? ToTextureSource(ArchicadTexture texture)
	{
		if (texture.Content is not null && texture.Content.Length > 0)
		{
			return texture.ToFileContentTextureSource();
		} 
				
		// Reaching this point means Archicad supplied no bytes, so the recorded path is tried on
		// disk.
		_logger.LogWarning($"Texture {Path.GetFileName(texture.Filepath)} was loaded without content. Trying file system…");

		if (TryLoadFromFileSystem(texture.Filepath, out var fromFileSystem))
		{
			return fromFileSystem;
		}
					
		_logger.LogError($"Could not read texture {texture.Filepath}.");				
		return !_parsingSettings.AllowInvalidTexturePaths ? null : new FilepathTextureSource { Filepath = texture.Filepath };
	}

	/// <summary>
	/// Only textures whose path is a video file qualify. The result reuses the image texture's
	/// transformation and keeps its image source as the thumbnail.
	/// </summary>
	public VideoTexture? ToVideoTexture(ArchicadTexture? texture, ImageTexture nativeTexture)
	{
		if (texture is null || !texture.Filepath.IsVideoTextureFile())
		{
			return null;
		}

		// Keep transformation and complementing settings
		var transformation = nativeTexture.Transformation;
		
		return new VideoTexture
		{
			Transformation = transformation,
			IsInverted = texture.IsInverted,
			Brightness = texture.Brightness,
			Slot = SlotSource.Default,
			VideoSource = new FilepathTextureSource { Filepath = texture.Filepath },
			ThumbnailSource = nativeTexture.ImageSource
		};
	}
	
	public ImageTexture? ParseTransparencyTexture(ArchicadMaterialData material)
	{
		// The explicit mask texture takes priority, and the native transparent pattern is only a
		// fallback.
		var transparencyTexture = ToImageTexture(material.EltadorMaterialData.MaskTexture);
		
		// Fallback: Extract from native material properties
		if (transparencyTexture is null && material.IsTransparentPattern)
		{
			transparencyTexture = NativeToImageTexture(material);
		}

		if (transparencyTexture is not null)
		{
			// With an alpha channel the texture uses the Alpha slot. Without one, an explicit mask
			// stays in the Default slot, but a texture that came only from the native pattern is
			// discarded.
			if (_alphaMaskDetector.HasAlphaChannel(transparencyTexture.ImageSource))
			{
				transparencyTexture.Slot = SlotSource.Alpha;
			}
			else if (material.EltadorMaterialData.MaskTexture != null)
			{
				transparencyTexture.Slot = SlotSource.Default;
			}
			else
			{
				transparencyTexture = null;
			}
		}
		
		return transparencyTexture;
	}
}
