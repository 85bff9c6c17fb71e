/*
 * Converts generic ImageTexture and VideoTexture objects back into ArchicadTexture and measures
 * image files to derive a texture size. Explicit transformations are decomposed into width, height
 * and rotation. Any other transformation gives width and height 1, rotation 0 and
 * UseExplicitTransformation false. Size measurement reads bitmap metadata through the file system
 * provider and scales the result so the longer edge is 1.
 */
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Archicad.Plugin.FileSystem; 
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Materials.Textures;
using GlmSharp;
using SkiaSharp;
using Path = System.IO.Path;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class CadTextureParser
{
	private static readonly dvec2 FallbackTextureSize = new dvec2(1, 1);

	private readonly IFileSystemProvider _fileSystemProvider;
	private readonly ILogger _logger;

	public CadTextureParser(IFileSystemProvider fileSystemProvider, ILogger logger)
	{
		_fileSystemProvider = fileSystemProvider;
		_logger = logger;
	}
	
	/// <summary>
	/// Returns null unless the texture resolves to a video file path; the result carries no
	/// Content.
	/// </summary>
	public static ArchicadTexture? ToArchicadTexture(VideoTexture sourceTexture)
	{
		if (!TryResolveTexturePath(sourceTexture, out var path))
		{
			return null;
		}

		var decomposedTransformation = new DecomposedTransformation(1.0, 1.0, 0.0);
		if (sourceTexture.Transformation is ExplicitTransformation explicitTransformation)
		{
			decomposedTransformation = TextureTransformationHelper.DecomposeTransformation(explicitTransformation);
		}

		return new ArchicadTexture
		{
			Brightness = sourceTexture.Brightness,
			Width = decomposedTransformation.Width,
			Height = decomposedTransformation.Height,
			Rotation = decomposedTransformation.RotationAngle,
			IsInverted = sourceTexture.IsInverted,
			UseExplicitTransformation = sourceTexture.Transformation is ExplicitTransformation,
			Filepath = path
		};
	}

	public static ArchicadTexture? ToArchicadTexture(ImageTexture? sourceTexture)
	{
		if (sourceTexture is null)
		{
			return null;
		}

		var decomposedTransformation = new DecomposedTransformation(1.0, 1.0, 0.0);
		if (sourceTexture.Transformation is ExplicitTransformation explicitTransformation)
		{
			decomposedTransformation = TextureTransformationHelper.DecomposeTransformation(explicitTransformation);
		}

		// A content source has no path, so its filename hint is used; a null source gives an empty
		// string and skips the hint.
		PathString? path = sourceTexture.ImageSource.GetTexturePath() ?? sourceTexture.ImageSource.GetTextureFilenameHint();

		return new ArchicadTexture
		{
			Brightness = sourceTexture.Brightness,
			Width = decomposedTransformation.Width,
			Height = decomposedTransformation.Height,
			Rotation = decomposedTransformation.RotationAngle,
			IsInverted = sourceTexture.IsInverted,
			UseExplicitTransformation = sourceTexture.Transformation is ExplicitTransformation,
			Filepath = path,
			Content = sourceTexture.ImageSource.GetTextureContent()?.Data
		};
	}

	public bool TryGetScaledTextureSize(Texture texture, out dvec2 size)
	{
		// Only image textures with non-video paths can be measured; others return false with unit size.
		(PathString? path, bool isVideoTexture) details = texture is ImageTexture imageTexture
			? GetTexturePathAndMediaType(imageTexture.ImageSource)
			: (null, true);
		if (details.path is null || details.isVideoTexture)
		{
			size = dvec2.Ones;
			return false;
		}

		return TryGetScaledTextureSize(details.path, out size);
	}

	/// <summary>
	/// A missing file or any exception while reading ends with false and dvec2.Ones; exceptions are
	/// logged.
	/// </summary>
	public bool TryGetScaledTextureSize(PathString texturePath, out dvec2 size)
	{
		try
		{
			// Load bitmap only to get meta information, don't decode bitmap via native app with GDI
			if (_fileSystemProvider.Exists(texturePath))
			{
				using var fileStream = _fileSystemProvider.OpenRead(texturePath, null);
				using var bitmap = Eltador.Materials.Textures.BitmapTools.Load(fileStream);
				var (width, height) = Eltador.Materials.Textures.BitmapTools.GetPhysicalSizeInMeters(bitmap);
				// Example: a bitmap of 2 m by 1 m has a longer edge of 2, giving a factor of 0.5
				// and a size of (1, 0.5).
				size = ScaleToOneMeterLongestEdge(new dvec2(width, height));
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogException(e, $"Could not load bitmap image file {texturePath}", LogLevel.Error);
		}

		size = dvec2.Ones;
		return false;
	}

	/// <summary>
	/// Succeeds only for video paths; image textures with non-video paths return false with a null
	/// path.
	/// </summary>
	private static bool TryResolveTexturePath(Texture texture, out PathString? path)
	{
		path = null;
		
		(PathString? path, bool isVideoTexture) details = GetTexturePathAndMediaTypeOfTexture(texture);

		if (details.path is null)
		{
			return false;
		}

		if (details.isVideoTexture)
		{
			path = details.path;
			return true;
		}

		return false;

		static (PathString? path, bool isVideoTexture) GetTexturePathAndMediaTypeOfTexture(Texture? sourceTexture)
		{
			return sourceTexture switch
			{
				ImageTexture t => GetTexturePathAndMediaType(t.ImageSource),
				VideoTexture t => (t.VideoSource.GetTexturePath(), true),
				null => (null, false),
				_ => throw new ArgumentOutOfRangeException(nameof(sourceTexture))
			};
		}
	}

	private static (PathString? path, bool isVideoTexture) GetTexturePathAndMediaType(TextureSource? imageSource)
	{
		var path = imageSource?.GetTexturePath();
		// Whether a path is a video is decided from the path string by IsVideoTextureFile; a null
		// path is passed through as a null string.
		return (path, ((string?)path).IsVideoTextureFile());
	}

	private static dvec2 ScaleToOneMeterLongestEdge(dvec2 size)
	{
		// Equal sides, including 0 by 0, return (1, 1), which avoids dividing by a zero longer
		// edge.
		if (Math.Abs(size.x - size.y) < Double.Epsilon)
		{
			return FallbackTextureSize;
		}

		var longerEdge = Math.Max(size.x, size.y);
		var scaleFactor = 1.0 / longerEdge;
		return new dvec2(size.x * scaleFactor, size.y * scaleFactor);
	}
}
