/*
 * Builds a renderer material by changing one MaterialParameter and one TextureParams, both
 * starting from built-in defaults, then packaging them with a name and an optional upgraded
 * displacement height. Callers apply settings objects one at a time. Each Apply method matches the
 * settings subtype and writes only the fields that subtype carries, so every other field keeps its
 * previous value. Texture slots become TextureSlotParams through the shared TextureConverter. A
 * bump, mask or roughness slot without its own transformation takes the diffuse slot's
 * transformation, so albedo settings must be applied before height, roughness and transparency
 * settings.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Materials.Textures;
using Eltador.RendererApi;
using Eltador.UnitConversion;
using GlmSharp;
using System;
using MaterialTexture = Eltador.Cad.Materials.Texture;

namespace Eltador.Materials
{
	/// <summary>
	/// State builds up across calls and no method resets it, so reusing an instance carries earlier
	/// settings into the next material that CreateExportMaterial returns.
	/// </summary>
	public class ExportMaterialCreator : IExportMaterialCreator
	{
		/// <summary>
		/// Resolves texture descriptions into slot parameters, writing embedded image data to disk
		/// through the texture cache.
		/// </summary>
		private readonly TextureConverter _textureConverter;
		/// <summary>
		/// Starts at TextureParams.Default. Its DiffuseTexture.Transformation is the fallback
		/// transform for the bump, mask and roughness slots, whether or not albedo settings have
		/// replaced the diffuse slot yet.
		/// </summary>
		private TextureParams _textureParams = TextureParams.Default;

		private MaterialParameter _materialParameter;
		/// <summary>
		/// Stays null unless unspecified height settings supply a value, and is handed to the
		/// exported material unchanged.
		/// </summary>
		private double? _upgradedBumpToDisplacementHeight;
		private string _name;

		/// <summary>
		/// Built once by the static constructor at the end of the class and used as the starting
		/// parameters of every instance.
		/// </summary>
		internal static readonly MaterialParameter DefaultExportedMaterial;

		public ExportMaterialCreator(TextureConverter textureConverter)
		{
			_textureConverter = textureConverter;

			// A material that receives no settings still exports with the default opacity,
			// roughness and colours, a refraction of 1.5 and an imageFade of 1.
			_materialParameter = DefaultExportedMaterial;
		}

		/// <summary>
		/// The three type checks are separate ifs, not else-ifs, so an object matching more than
		/// one pattern gets each matching branch in turn. Colours that are not ExplicitColor leave
		/// the diffuse and tint colours as they were.
		/// </summary>
		public void ApplyAlbedoSettings(AlbedoSettings defaultMaterialAlbedo)
		{
			if (defaultMaterialAlbedo is ColorAlbedoSettings colorAlbedoSettings
				&& colorAlbedoSettings.Color is ExplicitColor explicitAlbedoColor)
			{
				SetDiffuseColor(explicitAlbedoColor.Color);
			}

			if (defaultMaterialAlbedo is TextureAlbedoSettings textureAlbedoSettings)
			{
				// The albedo texture gets the identity transform when it has none of its own.
				// Plain textures force imageFade to 1, while coloured textures take their fade
				// from the settings below.
				_textureParams.DiffuseTexture = _textureConverter.Convert(textureAlbedoSettings.Texture, mat3.Identity);
				_materialParameter.imageFade = 1f;

				if (textureAlbedoSettings.TintColor is ExplicitColor explicitTintColor)
				{
					SetTintColor(explicitTintColor.Color);
				}
			}

			if (defaultMaterialAlbedo is ColoredTextureAlbedoSettings coloredTextureAlbedoSettings)
			{
				if (coloredTextureAlbedoSettings.Color is ExplicitColor explicitColoredTextureColor)
				{
					SetDiffuseColor(explicitColoredTextureColor.Color);
				}

				_materialParameter.imageFade = (float)coloredTextureAlbedoSettings.ImageFade;
			}
		}

		/// <summary>
		/// Every branch writes the same bumpAmount, bumpMapKind and BumpTexture, so only one kind
		/// of height mapping is kept. A null or unrecognised settings object changes nothing.
		/// </summary>
		public void ApplyHeightSettings(HeightSettings heightSettings)
		{
			if (heightSettings is BumpHeightSettings bumpHeightSettings)
			{
				_materialParameter.bumpAmount = (float)bumpHeightSettings.Amount;
				_materialParameter.bumpMapKind = BumpMapKind.BUMP;
				// Falls back to the diffuse slot's transformation. If ApplyAlbedoSettings has not
				// run yet, this is the transform from TextureParams.Default.
				_textureParams.BumpTexture = _textureConverter.Convert(bumpHeightSettings.BumpTexture, _textureParams.DiffuseTexture.Transformation);
			}

			if (heightSettings is NormalHeightSettings normalHeightSettings)
			{
				_materialParameter.bumpAmount = (float)normalHeightSettings.Intensity;
				_materialParameter.bumpMapKind = BumpMapKind.NORMAL;
				_textureParams.BumpTexture = _textureConverter.Convert(normalHeightSettings.NormalTexture, _textureParams.DiffuseTexture.Transformation);
			}

			if (heightSettings is DisplacementHeightSettings displacementHeightSettings)
			{
				_materialParameter.bumpAmount = (float)displacementHeightSettings.Amount;
				_materialParameter.bumpMapKind = BumpMapKind.DISPLACEMENT;
				_textureParams.BumpTexture = _textureConverter.Convert(displacementHeightSettings.DisplacementTexture, _textureParams.DiffuseTexture.Transformation);
			}

			if (heightSettings is UnspecifiedHeightSettings unspecifiedHeightSettings)
			{
				// Unspecified settings leave the kind UNDEFINED and store Height as the amount.
				// Only this branch sets _upgradedBumpToDisplacementHeight.
				_materialParameter.bumpAmount = (float)unspecifiedHeightSettings.Height;
				_materialParameter.bumpMapKind = BumpMapKind.UNDEFINED;
				_textureParams.BumpTexture = _textureConverter.Convert(unspecifiedHeightSettings.Texture, _textureParams.DiffuseTexture.Transformation);
				_upgradedBumpToDisplacementHeight = unspecifiedHeightSettings.UpgradedBumpToDisplacementHeight;
			}
		}

		/// <summary>
		/// Null leaves metallic, specular and roughness at their current values. Roughness may add
		/// a roughness texture as well as a scalar.
		/// </summary>
		public void ApplyFullReflectionSettings(FullReflectionSettings fullReflectionSettings)
		{
			if (fullReflectionSettings == null)
			{
				return;
			}

			_materialParameter.metallic = (float)fullReflectionSettings.Metallic;
			_materialParameter.specular = (float)fullReflectionSettings.Specular;
			ApplyRoughnessSettings(fullReflectionSettings.Roughness);
		}

		/// <summary>
		/// Works like the full variant, except that metallic is left untouched.
		/// </summary>
		public void ApplyBasicReflectionSettings(BasicReflectionSettings basicReflectionSettings)
		{
			if (basicReflectionSettings == null)
			{
				return;
			}

			_materialParameter.specular = (float)basicReflectionSettings.Specular;
			ApplyRoughnessSettings(basicReflectionSettings.Roughness);
		}

		/// <summary>
		/// Null matches no branch and changes nothing. Frosted glass only sets the solid-glass
		/// flag. Both texture variants write the same MaskTexture slot, so the later branch wins
		/// when both match.
		/// </summary>
		public void ApplyTransparencySettings(TransparencySettings transparencySettings)
		{
			if (transparencySettings is AlphaTransparencySettings alphaTransparencySettings)
			{
				if (alphaTransparencySettings.TintColor is ExplicitColor explicitColor)
				{
					SetTintColor(explicitColor.Color);
				}
				_materialParameter.opacity = (float)alphaTransparencySettings.Opacity;
				_materialParameter.refraction = (float)alphaTransparencySettings.RefractiveIndex;
			}

			if (transparencySettings is FrostedGlassTransparencySettings)
			{
				_materialParameter.isSolidGlass = true;
			}

			if (transparencySettings is TransparencyTextureTransparencySettings transparencyTextureTransparencySettings)
			{
				_textureParams.MaskTexture = _textureConverter.Convert(transparencyTextureTransparencySettings.TransparencyTexture, _textureParams.DiffuseTexture.Transformation);
			}

			if (transparencySettings is MaskTextureTransparencySettings maskTextureTransparencySettings)
			{
				_textureParams.MaskTexture = _textureConverter.Convert(maskTextureTransparencySettings.MaskTexture, _textureParams.DiffuseTexture.Transformation);
			}
		}
		/// <summary>
		/// Writes the same mask slot as the mask branch of ApplyTransparencySettings, and null
		/// changes nothing.
		/// </summary>
		public void ApplyMaskTextureTransparencySettings(MaskTextureTransparencySettings maskTextureTransparencySettings)
		{
			if (maskTextureTransparencySettings == null)
			{
				return;
			}
			_textureParams.MaskTexture = _textureConverter.Convert(maskTextureTransparencySettings.MaskTexture, _textureParams.DiffuseTexture.Transformation);
		}

		/// <summary>
		/// Writes into grassParams, which SetTypeToGrass and SetTypeToCarpet reset to
		/// GrassParams.INVALID. Call the type setter first, or these straw values are overwritten.
		/// </summary>
		public void ApplyStrawSettings(StrawSettings strawSettings)
		{
			if (strawSettings == null)
			{
				return;
			}

			_materialParameter.grassParams.Height = (float)strawSettings.Height;
			_materialParameter.grassParams.HeightVariation = (float)strawSettings.HeightVariation;
		}

		public void ApplyWaterSettings(WaterMaterial waterMaterial)
		{
			// Resetting to WaterParams.INVALID first drops water values left by earlier calls
			// before the new ones are written.
			_materialParameter.waterParams = WaterParams.INVALID;
			_materialParameter.waterParams.CausticsIntensity = (float)waterMaterial.CausticsIntensity;
			_materialParameter.waterParams.WaveHeight = (float)waterMaterial.WaveHeight;
			_materialParameter.waterParams.WaveScale = (float)waterMaterial.WaveScale;

			if (waterMaterial.WaterColor is ExplicitColor explicitColor)
			{
				SetWaterColor(explicitColor.Color);
			}

			// The helper combines the override's intensity and angle into an x/y wind direction.
			// Without overrides, the wind fields keep what WaterParams.INVALID holds.
			if (waterMaterial.WindSettingsOverrides != null)
			{
				_materialParameter.waterParams.OverrideWindDirection = true;
				var windDirection = WaterParamsHelper.ConvertWindIntensityAndAngleToDirection(waterMaterial.WindSettingsOverrides.Intensity,
					waterMaterial.WindSettingsOverrides.DirectionAngle);
				_materialParameter.waterParams.WindDirectionX = (float)windDirection.x;
				_materialParameter.waterParams.WindDirectionY = (float)windDirection.y;
			}
		}

		/// <summary>
		/// The settings' colour channels are narrowed from double to float and written together
		/// with the strength.
		/// </summary>
		public void ApplyIlluminationSettings(IlluminationSettings illuminationSettings)
		{
			var color = illuminationSettings.Color.Color;
			_materialParameter.emissiveStrength = (float)illuminationSettings.Strength;
			_materialParameter.emissiveColorR = (float)color.r;
			_materialParameter.emissiveColorG = (float)color.g;
			_materialParameter.emissiveColorB = (float)color.b;
		}

		public void SetTypeToGrass()
		{
			// Grass and carpet share the GRASS material type and differ only in grassParams, which
			// carpet passes through ConvertToCarpetMaterial.
			_materialParameter.grassParams = GrassParams.INVALID;
			_materialParameter.materialType = (uint)RendererApi.MaterialType.GRASS;
		}

		public void SetTypeToCarpet()
		{
			_materialParameter.grassParams = GrassParams.INVALID.ConvertToCarpetMaterial();
			_materialParameter.materialType = (uint)RendererApi.MaterialType.GRASS;
		}

		/// <summary>
		/// Changes only the type. Water parameters come from ApplyWaterSettings.
		/// </summary>
		public void SetTypeToWater()
		{
			_materialParameter.materialType = (uint)RendererApi.MaterialType.WATER;
		}

		public void SetTypeToFoliage()
		{
			_materialParameter.materialType = (uint)RendererApi.MaterialType.FOLIAGE;
		}

		public void SetTypeToClearcoat()
		{
			_materialParameter.materialType = (uint)RendererApi.MaterialType.CLEARCOAT;
		}

		public void SetName(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Packages the current state, with a null name if SetName was never called. Calling this
		/// again after more settings gives a material that reflects those changes.
		/// </summary>
		public ExportedMaterial CreateExportMaterial()
		{
			return new ExportedMaterial(_name, _materialParameter, _textureParams, _upgradedBumpToDisplacementHeight);
		}

		/// <summary>
		/// A plain value sets the scalar roughness. A texture adds a roughness slot that falls back
		/// to the diffuse transform. Null or other subtypes change nothing.
		/// </summary>
		private void ApplyRoughnessSettings(RoughnessSettings roughnessSettings)
		{
			if (roughnessSettings is PlainRoughnessSettings plainRoughnessSettings)
			{
				_materialParameter.roughness = (float)plainRoughnessSettings.Roughness;
			}

			if (roughnessSettings is TextureRoughnessSettings textureRoughnessSettings)
			{
				_textureParams.RoughnessTexture = _textureConverter.Convert(textureRoughnessSettings.RoughnessTexture, _textureParams.DiffuseTexture.Transformation);
			}
		}

		/// <summary>
		/// Each dvec3 channel is narrowed to float without clamping. SetDiffuseColor and
		/// SetWaterColor below do the same for their fields.
		/// </summary>
		private void SetTintColor(dvec3 tintColor)
		{
			_materialParameter.tintColorR = (float)tintColor.r;
			_materialParameter.tintColorG = (float)tintColor.g;
			_materialParameter.tintColorB = (float)tintColor.b;
		}

		private void SetDiffuseColor(dvec3 diffuseColor)
		{
			_materialParameter.diffuseColorR = (float)diffuseColor.r;
			_materialParameter.diffuseColorG = (float)diffuseColor.g;
			_materialParameter.diffuseColorB = (float)diffuseColor.b;
		}

		private void SetWaterColor(dvec3 waterColor)
		{
			_materialParameter.waterParams.WaterColorR = (float)waterColor.r;
			_materialParameter.waterParams.WaterColorG = (float)waterColor.g;
			_materialParameter.waterParams.WaterColorB = (float)waterColor.b;
		}

		/// <summary>
		/// Default colours pass each channel through RgbSingleToLinearSingle. Scalars come from
		/// MaterialDefaults, refraction is fixed at 1.5 and imageFade at 1, and the rest copy
		/// MaterialParameter.Default.
		/// </summary>
		static ExportMaterialCreator()
		{
			DefaultExportedMaterial = new MaterialParameter()
			{
				metallic = MaterialDefaults.Metallic,
				opacity = MaterialDefaults.Opacity,
				refraction = 1.5f,
				roughness = MaterialDefaults.Roughness,
				specular = MaterialDefaults.Specular,
				tintColorB = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.TintColor.B),
				tintColorG = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.TintColor.G),
				tintColorR = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.TintColor.R),
				waterParams = MaterialParameter.Default.waterParams,
				bumpAmount = MaterialParameter.Default.bumpAmount,
				bumpMapKind = MaterialParameter.Default.bumpMapKind,
				diffuseColorB = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.DiffuseColor.B),
				diffuseColorG = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.DiffuseColor.G),
				diffuseColorR = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.DiffuseColor.R),
				doubleSided = MaterialParameter.Default.doubleSided,
				emissiveColorB = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.EmissiveColor.B),
				emissiveColorG = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.EmissiveColor.G),
				emissiveColorR = ColorUnitConverter.RgbSingleToLinearSingle(MaterialDefaults.EmissiveColor.R),
				emissiveStrength = MaterialParameter.Default.emissiveStrength,
				grassParams = MaterialParameter.Default.grassParams,
				imageFade = 1,
				isSolidGlass = MaterialParameter.Default.isSolidGlass,
				materialType = MaterialParameter.Default.materialType,
			};
		}
	}
}
