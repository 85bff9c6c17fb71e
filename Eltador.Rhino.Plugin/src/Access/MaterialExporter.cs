/*
 * Converts Rhino document materials into renderer material bundles. ConvertAll walks the
 * document's materials and keys each ConvertMaterial result by the material's id. ConvertMaterial
 * maps colors, transparency, reflectivity and shine onto a MaterialParameter and fills texture
 * slots through TryGetTextureSlot. Keywords in the material name can then change the material
 * type. When the diffuse texture has an alpha channel and no transparency texture is set,
 * CreateMaskTexture extracts that alpha into a temporary file, which the exporter instance reuses
 * until the source file's change time differs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GlmSharp;
using Rhino.DocObjects;
using Rhino.FileIO;
using Eltador.Materials;
using Eltador.RendererApi;

namespace Access
{
	public class MaterialExporter
	{
		

		/// <summary>
		/// Keyed by the resolved full path of the source image. Each entry holds the extracted mask
		/// file, or null after a failed extraction, with the source change time it was made from.
		/// </summary>
		private readonly Dictionary<string, TextureCacheEntry> maskCache;

		
		private readonly ITextureFileService textureFileService;

		
		private readonly IFileInfoProvider fileInfoProvider;

		
		/// <summary>
		/// Candidate families passed to the keyword matcher; the switch has no default, so a name
		/// matching none of them keeps the parameters already set.
		/// </summary>
		private static readonly MaterialKeywordFamily[] KeywordFamilies = { MaterialKeywordFamily.Water, MaterialKeywordFamily.Cutout, MaterialKeywordFamily.Grass, MaterialKeywordFamily.Metal_I, MaterialKeywordFamily.Metal_II };

		public MaterialExporter(ITextureFileService textureFileService, IFileInfoProvider fileInfoProvider)
		{
			maskCache = new Dictionary<string, TextureCacheEntry>();

			this.textureFileService = textureFileService;
			this.fileInfoProvider = fileInfoProvider;
		}

		public Dictionary<ObjectId, MaterialBundle> ConvertAll(Rhino.RhinoDoc doc, IPathResolver pathResolver)
		{
			Dictionary<ObjectId, MaterialBundle> result = new Dictionary<ObjectId, MaterialBundle>();

			foreach (Material material in doc.Materials)
			{
				// The indexer is used, so a repeated id overwrites the earlier entry instead of
				// throwing.
				result[new ObjectId(material.Id)] = ConvertMaterial(material, pathResolver);
			}

			return result;
		}

		public MaterialBundle ConvertMaterial(Material mat, IPathResolver pathResolver)
		{
			MaterialParameter material_param = MaterialParameter.Default;
			TextureParams textures_param = TextureParams.Default;

			// Byte channels are scaled to 0..1, e.g. R 128 becomes about 0.502.
			material_param.diffuseColorR = mat.DiffuseColor.R / 255f;
			material_param.diffuseColorG = mat.DiffuseColor.G / 255f;
			material_param.diffuseColorB = mat.DiffuseColor.B / 255f;

			material_param.emissiveColorR = mat.EmissionColor.R / 255f;
			material_param.emissiveColorG = mat.EmissionColor.G / 255f;
			material_param.emissiveColorB = mat.EmissionColor.B / 255f;
			material_param.emissiveStrength = 5000f;

			material_param.refraction = (float)mat.IndexOfRefraction;
			material_param.opacity = (float)(1.0 - mat.Transparency);

			// Transparency 0.1 gives opacity 0.9, which is below the 0.95 threshold and takes the
			// tinted branch.
			if (material_param.opacity < 0.95f)
			{
				material_param.tintColorR = mat.TransparentColor.R / 255f;
				material_param.tintColorG = mat.TransparentColor.G / 255f;
				material_param.tintColorB = mat.TransparentColor.B / 255f;
				material_param.specular = (float)mat.Reflectivity;
			}
			else
			{
				// Opaque materials get a specular floor of 0.25, e.g. Reflectivity 0.4 yields 0.25
				// + 0.3 = 0.55; transparent ones use Reflectivity directly.
				material_param.specular = 0.25f + (float)(mat.Reflectivity * 0.75);
			}

			// Shine is read on a 0..255 scale and inverted, so Shine 255 gives roughness 0 and
			// Shine 0 gives 1.
			material_param.roughness = (float)(1.0 - mat.Shine / 255.0);

			
			var diffuseTexture = mat.GetBitmapTexture();
			var transparencyTexture = mat.GetTransparencyTexture();
			// The mask slot is filled first so the diffuse branch can tell whether a transparency
			// texture already defines one.
			TryGetTextureSlot(out textures_param.MaskTexture, out _, transparencyTexture, pathResolver);
			if (TryGetTextureSlot(out textures_param.DiffuseTexture, out double diffuse_fade, diffuseTexture, pathResolver))
			{
				material_param.imageFade = (float)diffuse_fade;

				// A mask built from the diffuse alpha is made only when no transparency texture
				// supplied one.
				if (textureFileService.HasAlphaChannel(diffuseTexture.FileName) && !textures_param.MaskTexture.IsDefined)
				{
					textures_param.MaskTexture = CreateMaskTexture(textures_param.DiffuseTexture, pathResolver);
				}
			}
			if (TryGetTextureSlot(out textures_param.BumpTexture, out double bump_amount, mat.GetBumpTexture(), pathResolver))
			{
				material_param.bumpAmount = (float)bump_amount;
			}

			// Only names containing the localized keyword route the environment texture into the
			// roughness slot; a null name skips this step.
			if (mat.Name?.ToLowerInvariant().Contains(LocalizedStrings.Get(3082)) ?? false)
			{
				var envTexture = mat.GetEnvironmentTexture();
				TryGetTextureSlot(out textures_param.RoughnessTexture, out _, envTexture, pathResolver);
			}

			// Change the material type depending on the material name
			if (!string.IsNullOrEmpty(mat.Name))
			{
				// Runs last, so keyword results such as the Metal_II diffuse substitution override
				// the colors set above.
				ApplyKeywordSettings(mat, ref material_param);
			}

			return new MaterialBundle { Material = material_param, Texture = textures_param };
		}

		private void ApplyKeywordSettings(Material mat, ref MaterialParameter matParam)
		{
			switch (KeywordMatcher.MatchFamily(mat.Name, KeywordFamilies))
			{
				case MaterialKeywordFamily.Water:
					matParam.materialType = 2;
					// Calm water is checked before ocean, so a name carrying both tokens gets the
					// creek settings; a name with neither gets WaterParams.Default.
					if (KeywordMatcher.ContainsAny(mat.Name, new[] { KeywordToken.CalmWater }))
					{
						matParam.waterParams = WaterParams.Creek;
					}
					else if (KeywordMatcher.ContainsAny(mat.Name, new[] { KeywordToken.Ocean }))
					{
						matParam.waterParams = WaterParams.Ocean;
					}
					else
					{
						matParam.waterParams = WaterParams.Default;
					}
					break;
				case MaterialKeywordFamily.Cutout:
					matParam.materialType = 3;
					break;
				case MaterialKeywordFamily.Grass:
					matParam.materialType = 1;
					// The default is set before the variant checks, so a grass name without a
					// variant token still gets GrassParams.Default.
					matParam.grassParams = GrassParams.Default;
					if (KeywordMatcher.ContainsAny(mat.Name, new[] { KeywordToken.GrassAverageRealistic }))
					{
						matParam.grassParams = GrassParams.AverageRealistic;
					}
					else if (KeywordMatcher.ContainsAny(mat.Name, new[] { KeywordToken.GrassAverageStylized }))
					{
						matParam.grassParams = GrassParams.AverageStylized;
					}
					else if (KeywordMatcher.ContainsAny(mat.Name, new[] { KeywordToken.GrassDryStylized }))
					{
						matParam.grassParams = GrassParams.DryStylized;
					}
					break;
				case MaterialKeywordFamily.Metal_I:
					matParam.metallic = 1f;
					break;
				case MaterialKeywordFamily.Metal_II:
					matParam.metallic = 1f;
					// Workaround for materials actually assigning black to diffuse color and white to reflection color
					if (Rhino.RhinoApp.Version.Major > 5 && mat.DiffuseColor == Color.Black)
					{
						matParam.diffuseColorR = mat.ReflectionColor.R / 255f;
						matParam.diffuseColorG = mat.ReflectionColor.G / 255f;
						matParam.diffuseColorB = mat.ReflectionColor.B / 255f;
					}
					break;
				case MaterialKeywordFamily.SolidGlass:
					matParam.isSolidGlass = true;
					break;
			}
		}

		
		/// <summary>
		/// Returns false with a default slot and zero fade for a missing, disabled or file-less
		/// texture. Otherwise it returns true, with fade taken from the texture's alpha blend
		/// values.
		/// </summary>
		private bool TryGetTextureSlot(out TextureSlotParams slot, out double fade, Texture texture, IPathResolver pathResolver)
		{
			// Set to default in all paths
			slot = TextureSlotParams.Default;

			if (texture == null ||
				!texture.Enabled)
			{
				fade = 0;
				return false;
			}

			var textureFile = texture.FileName;

			if (string.IsNullOrEmpty(textureFile))
			{
				fade = 0;
				return false;
			}

			// A file and transform are set only when the resolver can locate the path; TryResolve
			// may rewrite textureFile to the resolved path.
			if (pathResolver.TryResolve(ref textureFile))
			{
				var textureMatrix = GeometryConverter.ToMatrix(texture.UvwTransform);

				if (Rhino.RhinoApp.Version.Major >= 6)
				{
					// The 4x4 UVW transform is reduced to a 2D affine mat3. The linear part comes
					// from the upper 2x2 and the translation from m30 and m31. Before Rhino 6 the
					// 2x2 part is read transposed.
					slot.Transformation = new mat3(
						textureMatrix.m00, textureMatrix.m01, 0,
						textureMatrix.m10, textureMatrix.m11, 0,
						textureMatrix.m30, textureMatrix.m31, 1);
				}
				else
				{
					slot.Transformation = new mat3(
						textureMatrix.m00, textureMatrix.m10, 0,
						textureMatrix.m01, textureMatrix.m11, 0,
						textureMatrix.m30, textureMatrix.m31, 1);
				}

				slot.File = textureFile;
			}

			texture.GetAlphaBlendValues(out fade, out _, out _, out _, out _);

			return true;
		}

		/// <summary>
		/// Returns source with its file pointing at an alpha mask file, or a default slot if the
		/// path can't be resolved or extraction fails.
		/// </summary>
		private TextureSlotParams CreateMaskTexture(TextureSlotParams source, IPathResolver pathResolver)
		{
			string filePath = source.File;

			if (!pathResolver.TryResolve(ref filePath))
			{
				return TextureSlotParams.Default;
			}

			var fileInfo = fileInfoProvider.GetFileInfo(filePath);

			// Check if already created
			if (maskCache.TryGetValue(fileInfo.FullFileName, out TextureCacheEntry entry))
			{
				// If entry is outdated, create new entry
				if (fileInfo.OriginChangeDateTime == entry.OriginChangeDateTimeOfOrigin)
				{
					// If entry failed before, don't recompute
					if (entry.FileName == null)
					{
						// A cached failure whose source change time is unchanged returns a default
						// slot without trying extraction again.
						return TextureSlotParams.Default;
					}
					return WithFile(source, entry.FileName);
				}
			}

			// On a cache miss or a changed source time, the alpha is extracted into a fresh temp
			// file. The entry is overwritten either way, and it stores null on failure so later
			// calls skip the work.
			var tmp = System.IO.Path.GetTempFileName();
			if (textureFileService.TryExtractAlpha(fileInfo.FullFileName, tmp))
			{
				maskCache[fileInfo.FullFileName] = new TextureCacheEntry(tmp, fileInfo.OriginChangeDateTime);
				return WithFile(source, tmp);
			}
			maskCache[fileInfo.FullFileName] = new TextureCacheEntry(null, fileInfo.OriginChangeDateTime);

			return TextureSlotParams.Default;
		}

		/// <summary>
		/// Returns source with only its file replaced.
		/// </summary>
		private TextureSlotParams WithFile(TextureSlotParams source, string file)
		{
			TextureSlotParams textureSlotParams = source;
			textureSlotParams.File = file;
			return textureSlotParams;
		}

		/// <summary>
		/// Record of one mask extraction: the produced file, or null after failure, and the source
		/// change time it reflects.
		/// </summary>
		private class TextureCacheEntry
		{
			
			private readonly string fileName;

			
			private readonly DateTime originChangeDateTime;

			public TextureCacheEntry(string filename, DateTime origChangeDateTimeOfOrigin)
			{
				fileName = filename;
				originChangeDateTime = origChangeDateTimeOfOrigin;
			}

			public string FileName => fileName;

			public DateTime OriginChangeDateTimeOfOrigin => originChangeDateTime;
		}
	}
}
