/*
 * Turns Rhino document materials into renderer material entries. ConvertAllMaterials maps each
 * material by id through ConvertMaterial. ConvertMaterial copies colors and scalar properties into
 * a MaterialParameter, fills texture slots through TryGetTextureSlot, and then lets keywords in
 * the material name override type-specific settings. Texture file names pass through the caller's
 * normalizer before use. When a diffuse bitmap has an alpha channel and no transparency texture
 * exists, a mask is extracted to a temporary file and kept in textureCache, keyed by source path
 * and write time, for as long as the exporter lives.
 */
using Eltador.Materials;
using Eltador.RendererApi;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ClippingPlanes
{
	public class MaterialExporter
	{
		/// <summary>
		/// Maps a normalized source texture path to its extracted alpha mask. An entry with a null
		/// file name records a failed extraction.
		/// </summary>
		private readonly Dictionary<string, MaterialExporter.CachedTextureFile> textureCache;

		private readonly FileService fileService;

		private readonly FileInfoProvider fileInfoProvider;

		private static readonly MaterialKeywordFamily[] keywordFamilies = new MaterialKeywordFamily[]
		{
			MaterialKeywordFamily.Water,
			MaterialKeywordFamily.Foliage,
			MaterialKeywordFamily.Grass,
			MaterialKeywordFamily.Metal,
			MaterialKeywordFamily.Chrome,
			MaterialKeywordFamily.Glass
		};

		public MaterialExporter(FileService fileService, FileInfoProvider fileInfoProvider)
		{
			this.textureCache = new Dictionary<string, MaterialExporter.CachedTextureFile>();
			this.fileService = fileService;
			this.fileInfoProvider = fileInfoProvider;
		}

		/// <summary>
		/// Materials sharing an id overwrite one another, so the last one enumerated wins. An empty
		/// material table yields an empty dictionary.
		/// </summary>
		public Dictionary<MaterialKey, MaterialEntry> ConvertAllMaterials(RhinoDoc document, ITextNormalizer normalizer)
		{
			Dictionary<MaterialKey, MaterialEntry> dictionary = new Dictionary<MaterialKey, MaterialEntry>();
			foreach (Rhino.DocObjects.Material material in document.Materials)
			{
				dictionary[new MaterialKey(material.Id)] = this.ConvertMaterial(material, normalizer);
			}
			return dictionary;
		}

		public MaterialEntry ConvertMaterial(Rhino.DocObjects.Material material, ITextNormalizer normalizer)
		{
			// Starting from the defaults means fields not set below keep their default values.
			// Color channels are scaled from 0–255 to 0–1, so a red of 128 becomes about 0.502.
			MaterialParameter parameter = MaterialParameter.Default;
			parameter.diffuseColorR = material.DiffuseColor.R / 255f;
			parameter.diffuseColorG = material.DiffuseColor.G / 255f;
			parameter.diffuseColorB = material.DiffuseColor.B / 255f;
			parameter.emissiveColorR = material.EmissionColor.R / 255f;
			parameter.emissiveColorG = material.EmissionColor.G / 255f;
			parameter.emissiveColorB = material.EmissionColor.B / 255f;
			parameter.emissiveStrength = 5000f;
			parameter.refraction = (float)material.IndexOfRefraction;
			// Opacity is the complement of transparency. For example, a Transparency of 0.2 gives
			// 0.8, which is under the 0.95 threshold and takes the see-through branch.
			parameter.opacity = (float)(1.0 - material.Transparency);
			// Below 0.95, the transparent color becomes the tint and reflectivity is used directly
			// as specular.
			if (parameter.opacity < 0.95f)
			{
				parameter.tintColorR = material.TransparentColor.R / 255f;
				parameter.tintColorG = material.TransparentColor.G / 255f;
				parameter.tintColorB = material.TransparentColor.B / 255f;
				parameter.specular = (float)material.Reflectivity;
			}
			else
			{
				// Opaque materials remap reflectivity from 0–1 into 0.25–1, so 0.4 gives 0.25 +
				// 0.3 = 0.55.
				parameter.specular = 0.25f + (float)(material.Reflectivity * 0.75);
			}
			// A shine of 255 gives roughness 0, and a shine of 0 gives roughness 1.
			parameter.roughness = (float)(1.0 - material.Shine / 255.0);
			TextureParams textures = TextureParams.Default;
			Rhino.DocObjects.Texture bitmapTexture = material.GetBitmapTexture();
			Rhino.DocObjects.Texture transparencyTexture = material.GetTransparencyTexture();
			double ignoredBlend;
			// The transparency texture fills the mask slot first, so the alpha-mask fallback below
			// runs only when no mask was found. Its blend value is discarded.
			this.TryGetTextureSlot(out textures.MaskTexture, out ignoredBlend, transparencyTexture, normalizer);
			double diffuseBlend;
			if (this.TryGetTextureSlot(out textures.DiffuseTexture, out diffuseBlend, bitmapTexture, normalizer))
			{
				parameter.imageFade = (float)diffuseBlend;
				if (this.fileService.HasAlphaChannel(bitmapTexture.FileName) && !textures.MaskTexture.IsDefined)
				{
					textures.MaskTexture = this.CreateAlphaMask(textures.DiffuseTexture, normalizer);
				}
			}
			double bumpBlend;
			if (this.TryGetTextureSlot(out textures.BumpTexture, out bumpBlend, material.GetBumpTexture(), normalizer))
			{
				parameter.bumpAmount = (float)bumpBlend;
			}
			// A null name short-circuits to false. Only names containing the looked-up keyword use
			// the environment texture as the roughness map.
			if (material.Name?.ToLowerInvariant().Contains(Strings.Get(3082)) ?? false)
			{
				this.TryGetTextureSlot(out textures.RoughnessTexture, out ignoredBlend, material.GetEnvironmentTexture(), normalizer);
			}
			if (!string.IsNullOrEmpty(material.Name))
			{
				this.ApplyKeywordSettings(material, ref parameter);
			}
			return new MaterialEntry
			{
				Material = parameter,
				Texture = textures
			};
		}

		/// <summary>
		/// Overrides parameters by the keyword family found in the material name. A name with no
		/// matching family leaves the parameter unchanged.
		/// </summary>
		private void ApplyKeywordSettings(Rhino.DocObjects.Material material, ref MaterialParameter parameter)
		{
			switch (MaterialKeywordMatcher.FindFamily(material.Name, MaterialExporter.keywordFamilies))
			{
			case MaterialKeywordFamily.Water:
				parameter.materialType = 2u;
				// Pool is tested before Ocean, so a name containing both gets pool water. A name
				// with neither gets the default water settings.
				if (MaterialKeywordMatcher.ContainsAny(material.Name, new MaterialKeyword[]
				{
					MaterialKeyword.Pool
				}))
				{
					parameter.waterParams = WaterParams.Pool;
					return;
				}
				if (MaterialKeywordMatcher.ContainsAny(material.Name, new MaterialKeyword[]
				{
					MaterialKeyword.Ocean
				}))
				{
					parameter.waterParams = WaterParams.Ocean;
					return;
				}
				parameter.waterParams = WaterParams.Default;
				return;
			case MaterialKeywordFamily.Foliage:
				parameter.materialType = 3u;
				return;
			case MaterialKeywordFamily.Grass:
				parameter.materialType = 1u;
				parameter.grassParams = GrassParams.Default;
				// Carpet is checked first, then Lawn, then Wild. If none is present, the default
				// grass set above stays.
				if (MaterialKeywordMatcher.ContainsAny(material.Name, new MaterialKeyword[]
				{
					MaterialKeyword.Carpet
				}))
				{
					parameter.grassParams = GrassParams.Carpet;
					return;
				}
				if (MaterialKeywordMatcher.ContainsAny(material.Name, new MaterialKeyword[]
				{
					MaterialKeyword.Lawn
				}))
				{
					parameter.grassParams = GrassParams.Lawn;
					return;
				}
				if (!MaterialKeywordMatcher.ContainsAny(material.Name, new MaterialKeyword[]
				{
					MaterialKeyword.Wild
				}))
				{
					return;
				}
				parameter.grassParams = GrassParams.Wild;
				return;
			case MaterialKeywordFamily.Metal:
				parameter.metallic = 1f;
				return;
			case MaterialKeywordFamily.Chrome:
				parameter.metallic = 1f;
				// The diffuse is replaced by the reflection color only on Rhino major versions
				// above 5 and only when the diffuse is pure black.
				if (RhinoApp.Version.Major <= 5 || !(material.DiffuseColor == Color.Black))
				{
					return;
				}
				parameter.diffuseColorR = material.ReflectionColor.R / 255f;
				parameter.diffuseColorG = material.ReflectionColor.G / 255f;
				parameter.diffuseColorB = material.ReflectionColor.B / 255f;
				return;
			case MaterialKeywordFamily.Glass:
				// Glass falls out of the switch to set the solid-glass flag; every other case has
				// already returned.
				break;
			default:
				return;
			}
			parameter.isSolidGlass = true;
		}

		/// <summary>
		/// Returns false with a default slot and zero blend when the texture is missing, disabled
		/// or has no file name. Otherwise it returns true and reads the blend constant even if the
		/// normalizer rejects the path; in that case the slot keeps its default file and
		/// transformation.
		/// </summary>
		private bool TryGetTextureSlot(out TextureSlotParams slot, out double blendConstant, Rhino.DocObjects.Texture texture, ITextNormalizer normalizer)
		{
			slot = TextureSlotParams.Default;
			if (texture == null || !texture.Enabled)
			{
				blendConstant = 0.0;
				return false;
			}
			string text = texture.FileName;
			if (string.IsNullOrEmpty(text))
			{
				blendConstant = 0.0;
				return false;
			}
			if (normalizer.TryNormalize(ref text))
			{
				// The 2D transform uses the upper-left 2x2 and the m30/m31 translation. Rhino 6
				// and later take m01 and m10 in the order given, and earlier versions swap them.
				mat4 mat = CoordinateConverter.ToMat4(texture.UvwTransform);
				if (RhinoApp.Version.Major >= 6)
				{
					slot.Transformation = new mat3(mat.m00, mat.m01, 0f, mat.m10, mat.m11, 0f, mat.m30, mat.m31, 1f);
				}
				else
				{
					slot.Transformation = new mat3(mat.m00, mat.m10, 0f, mat.m01, mat.m11, 0f, mat.m30, mat.m31, 1f);
				}
				slot.File = text;
			}
			double num;
			double num2;
			double num3;
			double num4;
			// Only the first of the five alpha blend values is used.
			texture.GetAlphaBlendValues(out blendConstant, out num, out num2, out num3, out num4);
			return true;
		}

		private TextureSlotParams CreateAlphaMask(TextureSlotParams diffuseSlot, ITextNormalizer normalizer)
		{
			string text = diffuseSlot.File;
			if (!normalizer.TryNormalize(ref text))
			{
				return TextureSlotParams.Default;
			}
			FileStamp fileInfo = this.fileInfoProvider.GetFileInfo(text);
			MaterialExporter.CachedTextureFile value;
			// A cache hit needs both the same path and an unchanged last write time. If the source
			// file has changed, the mask is extracted again.
			if (this.textureCache.TryGetValue(fileInfo.Path, out value) && fileInfo.LastWriteTime == value.OriginChangeDateTimeOfOrigin)
			{
				// A cached null records an earlier failed extraction, so extraction is not retried
				// until the source file changes.
				if (value.FileName == null)
				{
					return TextureSlotParams.Default;
				}
				return this.WithFile(diffuseSlot, value.FileName);
			}
			else
			{
				// Each cache miss extracts into a new temporary file, and that file's path is what
				// gets cached.
				string text2 = Path.GetTempFileName();
				if (this.fileService.TryExtractAlphaMask(fileInfo.Path, text2))
				{
					this.textureCache[fileInfo.Path] = new CachedTextureFile(text2, fileInfo.LastWriteTime);
					return this.WithFile(diffuseSlot, text2);
				}
				this.textureCache[fileInfo.Path] = new CachedTextureFile(null, fileInfo.LastWriteTime);
				return TextureSlotParams.Default;
			}
		}

		private TextureSlotParams WithFile(TextureSlotParams slot, string fileName)
		{
			TextureSlotParams result = slot;
			result.File = fileName;
			return result;
		}

		/// <summary>
		/// Pairs an extracted mask file, or null after a failed extraction, with the source file's
		/// write time at extraction.
		/// </summary>
		private class CachedTextureFile
		{
			private readonly string fileName;

			private readonly DateTime originChangeDateTime;

			public CachedTextureFile(string fileName, DateTime originChangeDateTime)
			{
				this.fileName = fileName;
				this.originChangeDateTime = originChangeDateTime;
			}

			public string FileName
			{
				get
				{
					return this.fileName;
				}
			}

			public DateTime OriginChangeDateTimeOfOrigin
			{
				get
				{
					return this.originChangeDateTime;
				}
			}
		}
	}
}
