/*
 * Loads a texture stored inside a GSM library part. The key's GSM identifier and the .gsm path go
 * to the host API, which reads the image through a callback into the base class's Content. A
 * leading text tag, when present, is then stripped from the bytes and turned into a file type
 * description. A non-GSM key returns false, while a GSM key paired with a non-.gsm path throws.
 */
using System;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials.Textures;
using Newtonsoft.Json.Linq;

namespace Eltador.Archicad.Plugin.FileSystem;

public class GsmTextureFileLoader : TextureFileLoaderBase
{
	private static readonly FileExtension GsmExtension = (FileExtension)".gsm";

	public static bool IsGsmExtension (FileExtension extension)
	{
		// The comparison ignores case under the invariant culture, so ".GSM" and ".Gsm" also
		// match.
		return StringComparer.InvariantCultureIgnoreCase.Equals ((string)extension, (string)GsmExtension);
	}

	public GsmTextureFileLoader (IHostApi hostApi, ILogger logger) : base(hostApi, logger)
	{
	}

	public override bool TryLoadTextureFile (TextureKey textureKey, LibraryPath libraryPath, out TextureContent content)
	{
		var gsmKey = textureKey as GsmTextureKey;
		uint? gsmIdentifier = gsmKey?.GsmIdentifier;
		// A key that is not a GsmTextureKey, or one without an identifier, is declined before the
		// host is called.
		if (gsmIdentifier == null)
		{
			content = null;
			return false;
		}

		if (!IsGsmExtension (libraryPath.Extension))
		{
			throw new NotSupportedException ("Not a GSM file.");
		}

		HostApi.ACWAPI_ReadImageFromGSMFile (libraryPath.FileNameWithExtension, gsmIdentifier.Value, OnFileRead);
		// Content is read right after the host call, so only a value set before that call returns
		// counts as a loaded texture.
		if (Content != null)
		{
			SetFileTypeDescription ();
			content = Content;
			return true;
		}

		content = null;
		return false;
	}

	void SetFileTypeDescription ()
	{
		if (Content.Data == null)
			return;
		
		Mimetype mimetype;
		byte[] truncatedContent;
		if (!TryGetMimetype (Content.Data, out mimetype, out truncatedContent))
			return;
		
		// Content is replaced with the bytes after the tag; when any check above fails, the loaded
		// data stays as it was.
		Content = new TextureContent (truncatedContent)
		{
			Description = Filetypes.Configuration[mimetype]
		};
	}

	private static bool TryGetMimetype (byte[] fileContent, out Mimetype mimetype, out byte[] truncatedContent)
	{
		mimetype = null;
		truncatedContent = null;
		var nullTerminatorIndex = Array.IndexOf (fileContent, (byte)0);
		// -1 means there is no zero byte and 0 means an empty tag; neither counts as a tag.
		if (nullTerminatorIndex <= 0)
			return false;

		// A tag is printable ASCII text; any other byte before the zero means raw image data.
		for (var i = 0; i < nullTerminatorIndex; i++)
			if (fileContent[i] < 0x20 || fileContent[i] > 0x7E)
				return false;

		mimetype = (Mimetype)System.Text.Encoding.UTF8.GetString (fileContent, 0, nullTerminatorIndex);
		// For 10 bytes with the zero at index 3, bytes 0–2 form the tag and the 6 bytes at 4–9 are
		// kept.
		var truncatedIndex = nullTerminatorIndex + 1;
		var contentWithoutFormatLength = fileContent.Length - truncatedIndex;
		truncatedContent = new byte[contentWithoutFormatLength];
		Array.Copy (fileContent, truncatedIndex, truncatedContent, 0, contentWithoutFormatLength);
		return true;
	}
}
