/*
 * Turns a SketchUp texture into a BitmapTextureSource. The texture writes itself to a uniquely
 * named file in a SketchupTextures folder under the company temp directory. That file is then read
 * back through the file-system provider and deleted afterwards.
 */
using System;
using System.IO;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
	/// <summary>
	///   extracts the texture to a temp file and loads the temp file as texturesource
	/// </summary>
	public class TempFileTextureExtractor : ISketchupTextureExtractor
	{
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly string              _pathToExportedTextures;

		public TempFileTextureExtractor(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider)
		{
			_fileSystemProvider     = fileSystemProvider;
			// Only the path is fixed here; the folder itself is created on every extraction, so it
			// exists again even if removed in between.
			_pathToExportedTextures = Path.Combine(companyDirectoryProvider.GetCompanyDirectory(TempPath.GetTempPath()), "SketchupTextures");
		}

		public BitmapTextureSource ExtractTexture(ITexture texture)
		{
			_fileSystemProvider.CreateDirectory(_pathToExportedTextures);
			string fileName = texture.FileName;

			string textureFileName;
			//If the filename ends with .jpg or .jpeg, we will export it as a jpg
			if (fileName.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) || fileName.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase))
			{
				// A new GUID per call keeps repeated or parallel extractions from sharing a file.
				// The suffix check ignores case, so "brick.JPEG" is written as .jpg, while any
				// other extension, such as .tif, becomes .png.
				textureFileName = Path.Combine(_pathToExportedTextures, $"{Guid.NewGuid()}.jpg");
			}
			else
			{		
				textureFileName = Path.Combine(_pathToExportedTextures, $"{Guid.NewGuid()}.png");
			}
			try
			{
				texture.Write(textureFileName, true);

				using (System.IO.Stream textureFileStream = _fileSystemProvider.OpenRead(textureFileName))
					return BitmapTools.ToTextureSource(BitmapTools.Load(textureFileStream), fileName);
			}

			finally
			{
				// Runs whether writing or loading succeeds or throws, and only after the using
				// block has closed the read stream, so the temporary file is not left behind.
				_fileSystemProvider.Delete(textureFileName);
			}
		}
	}
}
