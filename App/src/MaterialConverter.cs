/*
 * Converts Revit appearance assets into renderer material records built from a material parameter
 * block, texture slots, an element id and four UV corners. The constructor fills a fixed lookup
 * table from string keys to applier delegates; that table and the injected collaborators are set
 * once and never reassigned. BuildMaterialEntry reads one nested asset, hands it to
 * ApplyMaterialProperties to fill the material and texture structs by reference, and then moves
 * its ref asset argument forward so a caller can walk a chain of assets one entry per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;
using Document = Autodesk.Revit.DB.Document;

namespace App
{
	public partial class MaterialConverter
	{
		private readonly MaterialSource materialSource;
		private readonly ILogger2 errorLog;
		private readonly MaterialFinder assetConverter;
		/// <summary>
		/// Each key maps to a ParameterMapping that pairs a MaterialApplier delegate with a second
		/// looked-up string; keys and values both come from EmbeddedStrings.
		/// </summary>
		private readonly Dictionary<string, ParameterMapping> parameterMap;

		public MaterialConverter (MaterialSource materialSource, ILogger2 errorLog, MaterialFinder assetConverter)
		{
			this.materialSource = materialSource;
			this.errorLog = errorLog;
			this.assetConverter = assetConverter;
			// The collection initializer calls Add, so two keys that resolve to the same string
			// would throw ArgumentException while the converter is being constructed.
			parameterMap = new Dictionary<string, ParameterMapping>
			{
				{
					EmbeddedStrings.GetString(21218),
					new ParameterMapping(new MaterialApplier(ApplyPaintMaterial), EmbeddedStrings.GetString(15602))
				},
				{
					EmbeddedStrings.GetString(21245),
					new ParameterMapping(new MaterialApplier(ApplyStoneMaterial), EmbeddedStrings.GetString(15880))
				},
				{
					EmbeddedStrings.GetString(21274),
					new ParameterMapping(new MaterialApplier(ApplyStandardMaterial), EmbeddedStrings.GetString(17217))
				},
				{
					EmbeddedStrings.GetString(21301),
					new ParameterMapping(new MaterialApplier(ApplyGlassMaterial4), EmbeddedStrings.GetString(18023))
				},
				{
					EmbeddedStrings.GetString(21328),
					new ParameterMapping(new MaterialApplier(ApplySatinMaterial), EmbeddedStrings.GetString(18203))
				},
				{
					EmbeddedStrings.GetString(21357),
					new ParameterMapping(new MaterialApplier(ApplyGenericMaterial), EmbeddedStrings.GetString(18580))
				},
				{
					EmbeddedStrings.GetString(21390),
					new ParameterMapping(new MaterialApplier(ApplyPaintedMaterial), EmbeddedStrings.GetString(18791))
				},
				{
					EmbeddedStrings.GetString(21429),
					new ParameterMapping(new MaterialApplier(ApplyMetalMaterial3), EmbeddedStrings.GetString(19507))
				},
				{
					EmbeddedStrings.GetString(21452),
					new ParameterMapping(new MaterialApplier(ApplyMetalMaterial), EmbeddedStrings.GetString(19935))
				},
				{
					EmbeddedStrings.GetString(21477),
					new ParameterMapping(new MaterialApplier(ApplyStandardMaterial2), EmbeddedStrings.GetString(20003))
				},
				{
					EmbeddedStrings.GetString(21514),
					new ParameterMapping(new MaterialApplier(ApplyGlassMaterial), EmbeddedStrings.GetString(14781))
				},
				{
					EmbeddedStrings.GetString(21551),
					new ParameterMapping(new MaterialApplier(ApplyCoatedMetalMaterial), EmbeddedStrings.GetString(15009))
				},
				{
					EmbeddedStrings.GetString(21588),
					new ParameterMapping(new MaterialApplier(ApplyMetalMaterial2), EmbeddedStrings.GetString(15193))
				},
				{
					EmbeddedStrings.GetString(21621),
					new ParameterMapping(new MaterialApplier(ApplyEmissiveGlassMaterial), EmbeddedStrings.GetString(15210))
				},
				{
					EmbeddedStrings.GetString(21656),
					new ParameterMapping(new MaterialApplier(ApplyGlassMaterial2), EmbeddedStrings.GetString(15470))
				},
				{
					EmbeddedStrings.GetString(21701),
					new ParameterMapping(new MaterialApplier(ApplyGlassMaterial3), EmbeddedStrings.GetString(20361))
				},
				{
					EmbeddedStrings.GetString(21734),
					new ParameterMapping(new MaterialApplier(ApplyRoughMaterial), EmbeddedStrings.GetString(20741))
				},
				{
					EmbeddedStrings.GetString(21757),
					new ParameterMapping(new MaterialApplier(ApplyCoatedMaterial), EmbeddedStrings.GetString(20987))
				},
				{
					EmbeddedStrings.GetString(21788),
					new ParameterMapping(new MaterialApplier(ApplyWaterMaterial), EmbeddedStrings.GetString(21094))
				}
			};
		}

		private MaterialAssignment BuildMaterialEntry (ref AppearanceAsset asset, Document document)
		{
			// The `as` cast yields null both when the property is absent and when it has another
			// type, and either case ends the method with null.
			var properties = ((ElementAccessor) asset)[EmbeddedStrings.GetString(13996)] as ParameterValue;
			if (properties == null)
			{
				return null;
			}

			var innerAsset = ((AssetNode) properties).GetChild(EmbeddedStrings.GetString(14011)) as AppearanceAsset;
			if (innerAsset == null)
			{
				return null;
			}

			// Roughness and image fade start at 1 before the nested asset's properties are applied
			// on top of these defaults.
			var material = MaterialParameter.Default;
			material.roughness = 1f;
			material.imageFade = 1f;
			var textures = TextureParams.Default;
			ApplyMaterialProperties(document, innerAsset, ref material, ref textures);
			// A missing id becomes ElementId.InvalidElementId rather than null, so every returned
			// entry carries an id.
			var elementIdValue = ReadOptionalInt(((ElementAccessor) asset)[EmbeddedStrings.GetString(14042)]);
			var elementId = elementIdValue.HasValue ? new ElementId(elementIdValue.Value) : ElementId.InvalidElementId;
			var materialInfo = new EltadorMaterial
			{
				Material = material,
				Texture = textures
			};
			var uvMapping = new UvMapping();
			// Each UV corner falls back to vec2.Zero on its own, so a partly specified mapping
			// still yields all four corners.
			uvMapping.TopLeftUv = AssetValueReader.ReadVec2(((ElementAccessor) asset)[EmbeddedStrings.GetString(14063)]) ?? vec2.Zero;
			uvMapping.TopRightUv = AssetValueReader.ReadVec2(((ElementAccessor) asset)[EmbeddedStrings.GetString(14084)]) ?? vec2.Zero;
			uvMapping.BottomLeftUv = AssetValueReader.ReadVec2(((ElementAccessor) asset)[EmbeddedStrings.GetString(14107)]) ?? vec2.Zero;
			uvMapping.BottomRightUv = AssetValueReader.ReadVec2(((ElementAccessor) asset)[EmbeddedStrings.GetString(14134)]) ?? vec2.Zero;
			var nextValue = ((ElementAccessor) asset)[EmbeddedStrings.GetString(14163)] as ParameterValue;
			// When this property is missing the method returns null after all the work above, and
			// asset keeps its old value because it is reassigned only below.
			if (nextValue == null)
			{
				return null;
			}

			// The ref argument advances to the first child; if that child is not an
			// AppearanceAsset, the caller receives null in asset.
			asset = ((AssetNode) nextValue).GetChild(0) as AppearanceAsset;
			return new MaterialAssignment
			{
				Id = elementId,
				Material = materialInfo,
				Position = uvMapping
			};
		}

		private void ApplyMaterialProperties (Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textures)
		{
			// Only a slot that was actually applied resets the diffuse transform to identity and
			// sets image fade to 1.
			if (TryApplyTextureSlot(document, ((ElementAccessor) asset)[EmbeddedStrings.GetString(14196)], ref textures.DiffuseTexture))
			{
				textures.DiffuseTexture.Transformation = mat3.Identity;
				material.imageFade = 1f;
			}

			var list = new List<float>(2);
			var value = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14225)]);
			if (value.HasValue)
			{
				list.Add(value.Value);
			}

			var secondValue = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14280)]);
			if (secondValue.HasValue)
			{
				list.Add(secondValue.Value);
			}

			// Specular is set only if at least one of the two floats was read; the average is
			// raised to 0.4. For 0.5 and 0.3 the average is 0.4 and 0.4^0.4 ≈ 0.69, while a single
			// value of 1 stays 1.
			if (list.Count > 0)
			{
				material.specular = (float) Math.Pow(list.Average(), 0.4);
			}

			value = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14337)]);
			// Missing transparency counts as 0, giving opacity 1; a transparency of 0.25 gives
			// opacity 0.75.
			var transparency = value ?? 0f;
			material.opacity = 1f - transparency;
			material.refraction = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14376)]) ?? 1f;
			value = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14423)]);
			// Missing glossiness counts as 0, so roughness becomes 1; glossiness 0.8 gives
			// roughness 0.2.
			var glossiness = value ?? 0f;
			material.roughness = 1f - glossiness;
			material.emissiveStrength = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14458)]) ?? 0f;
			// Emissive color is touched only for positive strength; it starts white, so when no
			// color can be read only the temperature tint below applies.
			if (material.emissiveStrength > 0f)
			{
				material.emissiveColorR = 1f;
				material.emissiveColorG = 1f;
				material.emissiveColorB = 1f;
				TryReadColor(((ElementAccessor) asset)[EmbeddedStrings.GetString(14513)], ref material.emissiveColorR, ref material.emissiveColorG, ref material.emissiveColorB);
				value = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14570)]);
				if (value.HasValue)
				{
					// The color from the Kelvin conversion multiplies the emissive color channel
					// by channel instead of replacing it.
					var vec = ColorTemperature.KelvinToRgb(value.Value);
					material.emissiveColorR *= vec.r;
					material.emissiveColorG *= vec.g;
					material.emissiveColorB *= vec.b;
				}
			}

			// Bump amount is read only when a bump texture was applied, and defaults to 0 when the
			// amount itself is missing.
			if (TryApplyTextureSlot(document, ((ElementAccessor) asset)[EmbeddedStrings.GetString(14641)], ref textures.BumpTexture))
			{
				material.bumpAmount = ReadFloat(((ElementAccessor) asset)[EmbeddedStrings.GetString(14672)]) ?? 0f;
			}

			TryApplyTextureSlot(document, ((ElementAccessor) asset)[EmbeddedStrings.GetString(14709)], ref textures.MaskTexture);
			// The tint step runs after every other field of the material has been set above.
			ApplyTintColor(asset, ref material);
		}
	}
}
