/*
 * Wraps a material from the SketchUp library for display only: the name and preview are computed
 * once in the constructor, and reading or writing the material data always throws
 * NotSupportedException.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
	public class SketchupLibraryMaterial: ICadMaterial
	{
		public SketchupLibraryMaterial(IMaterial nativeMaterial, ISketchupMaterialParser materialParser)
		{
			Name = nativeMaterial.GetProperDisplayName();
			// Parsed once, with shouldExtractTexture false, only to build the preview.
			var scriptMaterial = materialParser.ParseMaterial(nativeMaterial, shouldExtractTexture: false);
			Preview = scriptMaterial.CreatePreview();
		}

		/// <summary>
		/// The library material belongs to no model document, so there is none to report.
		/// </summary>
		public ICadDocument Document => null;

		public string Name { get; }

		public MaterialPreview Preview { get; }

		public Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default)
		{
			throw new System.NotSupportedException("Not supported for material in SketchUp library");
		}

		public Task WriteAsync(Material data)
		{
			throw new System.NotSupportedException("Not supported for material in SketchUp library");
		}
	}
}
