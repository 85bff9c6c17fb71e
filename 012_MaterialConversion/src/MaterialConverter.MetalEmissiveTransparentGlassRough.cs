/*
 * Fills a renderer material description from a Revit material for five material kinds: metal,
 * emissive, transparent, glass and rough. Each method casts the source element to an
 * ElementAccessor and sets fixed preset values. It then reads properties keyed by strings from
 * StringResources and writes them into the caller's MaterialParameter and TextureParams through
 * ref. A common pattern tries a property as a texture slot first and, if none is applied, falls
 * back to a scalar or color from the same property. Missing scalars fall back to defaults through
 * the null-coalescing operator.
 */
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace MaterialConversion
{
	public partial class MaterialConverter
	{
		/// <summary>
		/// Presets a fully metallic surface with refraction 1.4, then reads diffuse, roughness,
		/// bump and mask; the bump call also writes bumpAmount and bumpMapKind.
		/// </summary>
		private void ApplyMetal(Document rvtDocument, ElementSource rvtMaterial, 
			ref MaterialParameter materialParameter, ref TextureParams textureParams)
		{
			var accessor = (ElementAccessor)rvtMaterial;
			materialParameter.metallic = 1.0f;
			materialParameter.refraction = 1.400f;

			// When the property is applied as a texture, imageFade is set to 1.0; otherwise the
			// same property is read as a color into the diffuse components.
			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12640)], ref textureParams.DiffuseTexture))
			{
				materialParameter.imageFade = 1.0f;
			}
			else
			{
				TryGetColor(accessor[StringResources.ReadString(12640)], ref materialParameter.diffuseColorR,
					ref materialParameter.diffuseColorG, ref materialParameter.diffuseColorB);
			}
			// When a roughness texture is applied, the scalar is set to 1.0; without one, the
			// scalar value is used, defaulting to 1.0 when the parameter yields null.
			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12342)], ref textureParams.RoughnessTexture))
			{
				materialParameter.roughness = 1.0f;
			}
			else
			{
				materialParameter.roughness = GetFloatParameter(accessor[StringResources.ReadString(12342)]) ?? 1.0f;
			}

			TryApplyMappedTexture(rvtDocument, accessor[StringResources.ReadString(12398)], ref textureParams.BumpTexture, 
				ref materialParameter.bumpAmount, ref materialParameter.bumpMapKind);

			var hasMask = TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12427)], ref textureParams.MaskTexture);
		}
		
		/// <summary>
		/// Follows the same diffuse, roughness and bump pattern as ApplyMetal but sets no metallic
		/// value, adds a specular read, and has an emissive block entered only when a boolean
		/// property is true; a missing boolean counts as false through GetValueOrDefault.
		/// </summary>
		private void ApplyEmissiveMaterial(Document rvtDocument, ElementSource rvtMaterial, 
			ref MaterialParameter materialParameter, ref TextureParams textureParams)
		{
			var accessor = (ElementAccessor)rvtMaterial;
			materialParameter.refraction = 1.400f;

			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12657)], ref textureParams.DiffuseTexture))
			{
				materialParameter.imageFade = 1.0f;
			}
			else
			{
				TryGetColor(accessor[StringResources.ReadString(12657)], ref materialParameter.diffuseColorR,
					ref materialParameter.diffuseColorG, ref materialParameter.diffuseColorB);
			}

			// The local slot lets the specular property be tested for a texture without storing it
			// in textureParams; the scalar is read only when no texture applies.
			var specularSlot = default(TextureSlotParams);
			if (!TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12684)], ref specularSlot))
			{
				const float reflectanceScaling = 0.08f;
				// Lifted division keeps null when the parameter is missing, so the 0.5 default
				// applies; otherwise 0.04 / 0.08 gives specular 0.5, and 0.08 gives 1.0.
				materialParameter.specular = (GetFloatParameter(accessor[StringResources.ReadString(12684)]) / reflectanceScaling) ?? 0.5f;
			}

			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12342)], ref textureParams.RoughnessTexture))
			{
				materialParameter.roughness = 1.0f;
			}
			else
			{
				materialParameter.roughness = GetFloatParameter(accessor[StringResources.ReadString(12342)]) ?? 1.0f;
			}
			if (GetBoolParameter(accessor[StringResources.ReadString(12802)]).GetValueOrDefault())
			{
				// Strength defaults to 5000 when the parameter yields null.
				materialParameter.emissiveStrength = GetFloatParameter(accessor[StringResources.ReadString(12833)]) ?? 5000.0f;

				// A texture here goes into the same DiffuseTexture slot filled above, replacing
				// it, and the emissive color is set to white; otherwise a color is read into the
				// emissive components.
				if (TryApplyTextureSlot(rvtDocument,
					accessor[StringResources.ReadString(12866)], ref textureParams.DiffuseTexture))
				{
					materialParameter.emissiveColorR = 1.0f;
					materialParameter.emissiveColorG = 1.0f;
					materialParameter.emissiveColorB = 1.0f;
				}
				else
				{
					TryGetColor(accessor[StringResources.ReadString(12866)], ref materialParameter.emissiveColorR,
						ref materialParameter.emissiveColorG, ref materialParameter.emissiveColorB);
				}
			}
			TryApplyMappedTexture(rvtDocument, accessor[StringResources.ReadString(12398)], ref textureParams.BumpTexture, 
				ref materialParameter.bumpAmount, ref materialParameter.bumpMapKind);

			var hasMask = TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12427)], ref textureParams.MaskTexture);
		}

		/// <summary>
		/// Presets opacity 0.2, then copies one gamma-adjusted color into both diffuse and tint,
		/// reads refraction defaulting to 1.0, then roughness and bump.
		/// </summary>
		private void ApplyTransparentMaterial(Document rvtDocument, ElementSource rvtMaterial, 
			ref MaterialParameter materialParameter, ref TextureParams textureParams)
		{
			var accessor = (ElementAccessor)rvtMaterial;
			materialParameter.opacity = 0.2f;

			var diffuseColor = vec3.Zero;
			// When no color is read, the diffuse and tint fields are left as the caller passed
			// them.
			if (TryGetColor(accessor[StringResources.ReadString(12917)], ref diffuseColor))
			{
				// The exponent comes from a separate property and is 1.0 when absent; every
				// channel passes through ApplyGamma with the same scaler.
				var scaler = new ColorScaler();
				scaler.Exponent = GetFloatValue(accessor[StringResources.ReadString(12952)]) ?? 1.0f;
				materialParameter.diffuseColorR = materialParameter.tintColorR = ApplyGamma(diffuseColor.r, ref scaler);
				materialParameter.diffuseColorG = materialParameter.tintColorG = ApplyGamma(diffuseColor.g, ref scaler);
				materialParameter.diffuseColorB = materialParameter.tintColorB = ApplyGamma(diffuseColor.b, ref scaler);
			}
						
			materialParameter.refraction = GetFloatParameter(accessor[StringResources.ReadString(12993)]) ?? 1.0f;

			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12342)], ref textureParams.RoughnessTexture))
			{
				materialParameter.roughness = 1.0f;
			}
			else
			{
				materialParameter.roughness = GetFloatParameter(accessor[StringResources.ReadString(12342)]) ?? 1.0f;
			}
			
			var hasBump = TryApplyMappedTexture(rvtDocument, accessor[StringResources.ReadString(12398)], ref textureParams.BumpTexture, 
				ref materialParameter.bumpAmount, ref materialParameter.bumpMapKind);
			
			var hasMask = TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(12427)], ref textureParams.MaskTexture);
		}

		/// <summary>
		/// Sets solid-glass presets, picks a tint from a GlassKind, reads specular, refraction and
		/// roughness, handles bump settings, and finally calls ApplyColorTint.
		/// </summary>
		private void ApplyGlassMaterial2(Document rvtDocument, ElementSource rvtMaterial, 
			ref MaterialParameter materialParameter, ref TextureParams textureParams)
		{
			var accessor = (ElementAccessor)rvtMaterial;
			materialParameter.isSolidGlass = true;
			materialParameter.metallic = 1.0f;
			materialParameter.roughness = 0.0f;
			materialParameter.opacity = 0.0f;
			
			// A missing kind becomes default(GlassKind); only Custom reads the tint from a
			// property, and other kinds use GetGlassTintColor, falling back to white (vec3.Ones)
			// when it returns null.
			var glassType = GetEnumParameter<GlassKind>(accessor[StringResources.ReadString(13024)]).GetValueOrDefault();
			if (glassType == GlassKind.Custom)
			{
				TryGetColor(accessor[StringResources.ReadString(13073)], ref materialParameter.tintColorR,
					ref materialParameter.tintColorG, ref materialParameter.tintColorB);
			}
			else
			{
				var tintColor = GetGlassTintColor(glassType) ?? vec3.Ones;
				materialParameter.tintColorR = tintColor.r;
				materialParameter.tintColorG = tintColor.g;
				materialParameter.tintColorB = tintColor.b;
			}
			
			materialParameter.specular = GetFloatParameter(accessor[StringResources.ReadString(13148)]) ?? 0.5f;
			
			materialParameter.refraction = GetFloatParameter(accessor[StringResources.ReadString(13193)]) ?? 1.0f;
			materialParameter.roughness = GetFloatParameter(accessor[StringResources.ReadString(13232)]) ?? 1.0f;
			
			// Only Custom loads a bump texture, but any kind other than the default reads
			// bumpAmount, which becomes 0 when missing; the default kind leaves bumpAmount
			// unchanged.
			var bumpType = GetEnumParameter<BumpKind>(accessor[StringResources.ReadString(13275)]).GetValueOrDefault();
			if (bumpType == BumpKind.Custom)
			{
				TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(13320)], ref textureParams.BumpTexture);
			}
			if (bumpType != default(BumpKind))
			{
				materialParameter.bumpAmount = GetFloatParameter(accessor[StringResources.ReadString(13359)]).GetValueOrDefault();
			}
			
			// Runs after every field this method sets and receives the source element rather than
			// the accessor.
			ApplyColorTint(rvtMaterial, ref materialParameter);
		}
		
		/// <summary>
		/// Sets rough-surface presets, applies an optional diffuse texture with no color fallback,
		/// maps a RoughnessPreset through LevelToValue, and handles two bump sources.
		/// </summary>
		private void ApplyRoughMaterial(Document rvtDocument, ElementSource rvtMaterial, 
			ref MaterialParameter materialParameter, ref TextureParams textureParams)
		{
			var accessor = (ElementAccessor)rvtMaterial;
			materialParameter.roughness = 0.9f;
			materialParameter.specular = 0.4f;
						
			if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(13404)], ref textureParams.DiffuseTexture))
			{
				materialParameter.imageFade = 1.0f;
			}
			
			// The preset stays nullable; when LevelToValue yields null, roughness becomes 1.0.
			var roughnessPreset = GetEnumParameter<RoughnessPreset>(accessor[StringResources.ReadString(13427)]);
			materialParameter.roughness = LevelToValue(roughnessPreset) ?? 1.0f;
			var bumpMode = GetEnumParameter<BumpMode>(accessor[StringResources.ReadString(13462)]).GetValueOrDefault();
			// Same scheme as the glass bump: Custom loads a texture, and any non-default mode
			// reads bumpAmount, defaulting to 0.
			if (bumpMode == BumpMode.Custom)
			{
				TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(13483)], ref textureParams.BumpTexture);
			}
			if (bumpMode != default(BumpMode))
			{
				materialParameter.bumpAmount = GetFloatParameter(accessor[StringResources.ReadString(13512)]).GetValueOrDefault();
			}
									
			// When this boolean is true and its texture applies, the texture goes into the same
			// BumpTexture slot and its own amount replaces bumpAmount; otherwise the earlier bump
			// settings stay.
			if (GetBoolParameter(accessor[StringResources.ReadString(13547)]).GetValueOrDefault())
			{
				if (TryApplyTextureSlot(rvtDocument, accessor[StringResources.ReadString(13574)], ref textureParams.BumpTexture))
				{
					materialParameter.bumpAmount = GetFloatParameter(accessor[StringResources.ReadString(13609)]).GetValueOrDefault();
				}
			}

			// Runs after all fields above are set, so nothing in this method overwrites what it
			// writes.
			ApplyColorTint(rvtMaterial, ref materialParameter);
		}
	}
}
