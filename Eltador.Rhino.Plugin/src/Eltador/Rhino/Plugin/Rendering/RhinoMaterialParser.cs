using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.IO;
using Eltador.Rhino.Plugin.Materials;
using Eltador.UnitConversion;
using GlmSharp;
using Rhino;
using Rhino.Render;
using RhinoDocMaterial = Rhino.DocObjects.Material;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Turns Rhino render materials (and document materials without one) into the renderer's materials:
	/// diffuse colour, or the diffuse texture found through the file finder session, and transparency.
	/// </summary>
	public class RhinoMaterialParser
	{
		/// <summary>Child slot of a render material's diffuse texture.</summary>
		public const string DiffuseTextureSlot = "bitmap-texture";

		/// <summary>
		/// One entry per document material, keyed by its render material and material id as the
		/// geometry parser refers to it; progress is reported per material.
		/// </summary>
		public Dictionary<ExportId, WorldGraphMaterial> ParseAllMaterials(RhinoDoc doc, IFileFinderSession fileFinderSession, Action onMaterialFinished)
		{
			var result = new Dictionary<ExportId, WorldGraphMaterial>();
			foreach (RhinoDocMaterial material in doc.Materials.ToList())
			{
				var parsed = material.RenderMaterial != null
					? ParseMaterial(material.RenderMaterial, fileFinderSession)
					: ParseDocumentMaterial(material);
				result[new ExportId(RhinoMaterialId.From(material))] = parsed;
				onMaterialFinished();
			}

			// Render materials that no document material uses yet are exported under their own id.
			foreach (RenderMaterial renderMaterial in doc.RenderMaterials)
			{
				var id = new ExportId(RhinoMaterialId.From(renderMaterial));
				if (!result.ContainsKey(id))
				{
					result[id] = ParseMaterial(renderMaterial, fileFinderSession);
				}
			}

			return result;
		}

		public WorldGraphMaterial ParseMaterial(RenderMaterial material, IFileFinderSession fileFinderSession)
		{
			AlbedoSettings albedo = new ColorAlbedoSettings { Color = ToLinear(material.DiffuseColor) };
			string texturePath = material.GetTextureFromUsage(DiffuseTextureSlot)?.FileName;
			if (!string.IsNullOrEmpty(texturePath) && fileFinderSession.TryFindFile(ref texturePath))
			{
				albedo = new TextureAlbedoSettings { Texture = new ImageTexture { ImageSource = new FilepathTextureSource { Filepath = texturePath }, Transformation = new ImplicitTransformation() } };
			}

			return Create(material.Name, albedo, material.Transparency);
		}

		private static WorldGraphMaterial ParseDocumentMaterial(RhinoDocMaterial material)
			=> Create(material.Name, new ColorAlbedoSettings { Color = ToLinear(material.DiffuseColor) }, material.Transparency);

		private static WorldGraphMaterial Create(string name, AlbedoSettings albedo, double transparency)
		{
			var main = new DefaultMaterial
			{
				Name = name,
				Albedo = albedo,
				Reflection = new FullReflectionSettings { Roughness = new PlainRoughnessSettings { Roughness = 0.5 } },
				// Rhino's transparency is 0 (opaque) to 1 (clear).
				Transparency = transparency > 0 ? new AlphaTransparencySettings { Opacity = 1 - transparency } : null,
			};
			return new WorldGraphMaterial { MainMaterial = main };
		}

		private static dvec3 ToLinear(System.Drawing.Color color) => new(
			ColorUnitConverter.RgbSingleToLinearSingle(color.R),
			ColorUnitConverter.RgbSingleToLinearSingle(color.G),
			ColorUnitConverter.RgbSingleToLinearSingle(color.B));
	}
}
