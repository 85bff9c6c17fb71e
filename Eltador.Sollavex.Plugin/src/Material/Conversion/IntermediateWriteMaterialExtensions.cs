/*
 * Builds an IntermediateWriteMaterial from a cad material. Data is first filled with defaults for
 * the material's name. The material's concrete type then picks an Update method, which sets the
 * type tag and hands each settings section (albedo, height, reflection, transparency,
 * illumination, straw) to its own helper. Helpers that take the whole write material also fill the
 * texture slots stored beside Data (diffuse, bump, roughness, mask). Helpers that take only an
 * IntermediateMaterial write scalars and colors. A section that is null, or of a subtype no case
 * matches, keeps its default values.
 */
using System;
using System.Linq;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.RendererApi;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    /// <summary>
    /// Provides methods to convert between <see cref="IntermediateWriteMaterial"/> and other types.
    /// </summary>
    public static class IntermediateWriteMaterialExtensions
    {
        /// <summary>
        /// Creates a new <see cref="IntermediateWriteMaterial"/> from an existing <see cref="Cad.Materials.Material"/>.
        /// </summary>
        /// <param name="material">The cad material to convert.</param>
        /// <returns>The new intermediate write material.</returns>
        public static IntermediateWriteMaterial ConvertToIntermediateWriteMaterial(this Cad.Materials.Material material)
        {
            // Every field that the chosen Update method does not write keeps this default. For
            // example, a grass material only has basic reflection, so Metallic is never set and
            // stays at its default.
            var writeMaterial = new IntermediateWriteMaterial {Data = IntermediateMaterialExtensions.CreateWithDefaultValues(material.Name)};

            // Type patterns are tested from top to bottom, and the first match decides which
            // Update method runs.
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    UpdateFromCarpetMaterial(writeMaterial, carpetMaterial);
                    break;
                case ClearcoatMaterial clearcoatMaterial:
                    UpdateFromClearcoatMaterial(writeMaterial, clearcoatMaterial);
                    break;
                case DefaultMaterial defaultMaterial:
                    UpdateFromDefaultMaterial(writeMaterial, defaultMaterial);
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    UpdateFromSelfIlluminatedMaterial(writeMaterial, selfIlluminatedMaterial);
                    break;
                case FoliageMaterial foliageMaterial:
                    UpdateFromFoliageMaterial(writeMaterial, foliageMaterial);
                    break;
                case GrassMaterial grassMaterial:
                    UpdateFromGrassMaterial(writeMaterial, grassMaterial);
                    break;
                case WaterMaterial waterMaterial:
                    // Water only writes scalar and color values into Data. No texture slot of the
                    // write material is touched.
                    UpdateFromWaterMaterial(writeMaterial.Data, waterMaterial);
                    break;
                default:
                    // Any cad material type without a case here is rejected, so a new material
                    // type needs its own case and Update method.
                    throw new ArgumentOutOfRangeException(nameof(material));
            }

            return writeMaterial;
        }

        private static void UpdateFromWaterMaterial(IntermediateMaterial target, WaterMaterial waterMaterial)
        {
            target.Type = EltadorMaterialType.WATER;

            target.WaterColor = waterMaterial.WaterColor;
            // The explicit casts turn each source value into a float before it is stored.
            target.CausticsIntensity = (float) waterMaterial.CausticsIntensity;

            target.WaveHeight = (float) waterMaterial.WaveHeight;
            target.WaveScale = (float) waterMaterial.WaveScale;

            // The flag is true only when overrides exist. When they are null, WindIntensity and
            // WindDirectionAngle keep the defaults from CreateWithDefaultValues; they are not set
            // to the fallback wind values that UpdateFromWaterParams uses.
            target.OverrideWindSettings = waterMaterial.WindSettingsOverrides != null;

            if (waterMaterial.WindSettingsOverrides is not null)
            {
                target.WindIntensity = (float) waterMaterial.WindSettingsOverrides.Intensity;
                target.WindDirectionAngle = (float) waterMaterial.WindSettingsOverrides.DirectionAngle;
            }
        }

        /// <summary>
        /// Uses the same sections as the default material, except that reflection is the basic
        /// variant, so Metallic keeps its default.
        /// </summary>
        private static void UpdateFromFoliageMaterial(IntermediateWriteMaterial target, FoliageMaterial foliageMaterial)
        {
            target.Data.Type = EltadorMaterialType.FOLIAGE;

            UpdateFromAlbedoSettings(target, foliageMaterial.Albedo);
            UpdateFromHeightSettings(target, foliageMaterial.Height);
            UpdateFromBasicReflectionSettings(target, foliageMaterial.Reflection);
            UpdateFromTransparencySettings(target, foliageMaterial.Transparency);
        }

        /// <summary>
        /// Uses the foliage set of sections plus illumination, which writes the emissive color and
        /// strength.
        /// </summary>
        private static void UpdateFromSelfIlluminatedMaterial(IntermediateWriteMaterial target, SelfIlluminatedMaterial selfIlluminatedMaterial)
        {
            target.Data.Type = EltadorMaterialType.SELF_ILLUMINATED;

            UpdateFromAlbedoSettings(target, selfIlluminatedMaterial.Albedo);
            UpdateFromHeightSettings(target, selfIlluminatedMaterial.Height);
            UpdateFromBasicReflectionSettings(target, selfIlluminatedMaterial.Reflection);
            UpdateFromTransparencySettings(target, selfIlluminatedMaterial.Transparency);
            UpdateFromIlluminationSettings(target.Data, selfIlluminatedMaterial.Illumination);
        }

        /// <summary>
        /// Uses full reflection, the only variant that writes Metallic in addition to Specular and
        /// roughness.
        /// </summary>
        private static void UpdateFromDefaultMaterial(IntermediateWriteMaterial target, DefaultMaterial defaultMaterial)
        {
            target.Data.Type = EltadorMaterialType.DEFAULT;

            UpdateFromAlbedoSettings(target, defaultMaterial.Albedo);
            UpdateFromHeightSettings(target, defaultMaterial.Height);
            UpdateFromFullReflectionSettings(target, defaultMaterial.Reflection);
            UpdateFromTransparencySettings(target, defaultMaterial.Transparency);
        }

        /// <summary>
        /// Has no transparency section, so opacity, refraction and mask keep their defaults. The
        /// straw settings supply grass height and its variation.
        /// </summary>
        private static void UpdateFromCarpetMaterial(IntermediateWriteMaterial target, CarpetMaterial carpetMaterial)
        {
            target.Data.Type = EltadorMaterialType.CARPET;

            UpdateFromAlbedoSettings(target, carpetMaterial.Albedo);
            UpdateFromHeightSettings(target, carpetMaterial.Height);
            UpdateFromBasicReflectionSettings(target, carpetMaterial.Reflection);
            UpdateFromStrawSettings(target.Data, carpetMaterial.Straw);
        }

        /// <summary>
        /// Uses exactly the same sections as carpet; only the type tag differs.
        /// </summary>
        private static void UpdateFromGrassMaterial(IntermediateWriteMaterial target, GrassMaterial grassMaterial)
        {
            target.Data.Type = EltadorMaterialType.GRASS;

            UpdateFromAlbedoSettings(target, grassMaterial.Albedo);
            UpdateFromHeightSettings(target, grassMaterial.Height);
            UpdateFromBasicReflectionSettings(target, grassMaterial.Reflection);
            UpdateFromStrawSettings(target.Data, grassMaterial.Straw);
        }

        /// <summary>
        /// Has full reflection but no transparency section, so all transparency fields keep their
        /// defaults.
        /// </summary>
        private static void UpdateFromClearcoatMaterial(IntermediateWriteMaterial target, ClearcoatMaterial clearcoatMaterial)
        {
            target.Data.Type = EltadorMaterialType.CLEARCOAT;

            UpdateFromAlbedoSettings(target, clearcoatMaterial.Albedo);
            UpdateFromHeightSettings(target, clearcoatMaterial.Height);
            UpdateFromFullReflectionSettings(target, clearcoatMaterial.Reflection);
        }

        private static void UpdateFromIlluminationSettings(IntermediateMaterial target, IlluminationSettings illuminationSettings)
        {
            // A missing illumination section leaves the emissive color and strength at their
            // defaults.
            if (illuminationSettings == null)
            {
                return;
            }

            target.EmissiveColor = illuminationSettings.Color;
            target.EmissiveStrength = illuminationSettings.Strength;
        }

        private static void UpdateFromTransparencySettings(IntermediateWriteMaterial target, TransparencySettings transparencySettings)
        {
            // Frosted-glass and texture transparency settings are both passed on as
            // AlphaTransparencySettings, so they are subtypes of it. That is why they must be
            // matched before the plain alpha case, which would otherwise catch them.
            switch (transparencySettings)
            {
                case FrostedGlassTransparencySettings frostedGlass:
                    UpdateFromAlphaTransparencySettings(target.Data, frostedGlass);
                    // Frosted glass adds the solid-glass flag on top of the alpha values. The
                    // Frosted keyword family in MaterialKeywordHelper sets the same flag.
                    target.Data.IsSolidGlass = true;
                    break;
                case TransparencyTextureTransparencySettings transparencyTexture:
                    UpdateFromAlphaTransparencySettings(target.Data, transparencyTexture);
                    // The texture's image goes into the write material's MaskTexture slot, and its
                    // tiling parameters go into Data.
                    target.MaskTexture = transparencyTexture.TransparencyTexture.ConvertToWriteTexture();
                    target.Data.MaskTextureParameters = transparencyTexture.TransparencyTexture.ConvertToTextureParameters();
                    break;
                case AlphaTransparencySettings alphaTransparency:
                    UpdateFromAlphaTransparencySettings(target.Data, alphaTransparency);
                    break;
                case MaskTextureTransparencySettings maskTextureTransparency:
                    // Mask-only transparency writes no opacity, refraction or tint; those keep
                    // their defaults.
                    target.MaskTexture = maskTextureTransparency.MaskTexture.ConvertToWriteTexture();
                    target.Data.MaskTextureParameters = maskTextureTransparency.MaskTexture.ConvertToTextureParameters();
                    break;
            }
        }

        private static void UpdateFromAlphaTransparencySettings(IntermediateMaterial target, AlphaTransparencySettings alphaTransparencySettings)
        {
            // TintColor here is the same Data field that the albedo helper writes. Every caller
            // runs the transparency helper after albedo, so an alpha tint replaces an albedo tint.
            target.Opacity = alphaTransparencySettings.Opacity;
            target.IndexOfRefraction = alphaTransparencySettings.RefractiveIndex;
            target.TintColor = alphaTransparencySettings.TintColor;
        }

        private static void UpdateFromAlbedoSettings(IntermediateWriteMaterial target, AlbedoSettings albedo)
        {
            switch (albedo)
            {
                // A plain color writes only DiffuseColor, leaving tint, diffuse texture and video
                // path at their defaults.
                case ColorAlbedoSettings colorAlbedo:
                    target.Data.DiffuseColor = colorAlbedo.Color;
                    break;
                // Writes both the diffuse color and the tint, and also the texture, its
                // parameters, a video path taken from the same texture, and ImageFade.
                case ColoredTextureAlbedoSettings coloredTextureAlbedo:
                    target.Data.TintColor = coloredTextureAlbedo.TintColor;
                    target.Data.DiffuseColor = coloredTextureAlbedo.Color;
                    target.DiffuseTexture = coloredTextureAlbedo.Texture.ConvertToWriteTexture();
                    target.Data.DiffuseTextureParameters = coloredTextureAlbedo.Texture.ConvertToTextureParameters();
                    target.Data.VideoFilePath = coloredTextureAlbedo.Texture.ConvertToVideoFilePath();
                    target.Data.ImageFade = coloredTextureAlbedo.ImageFade;
                    break;
                // Writes no DiffuseColor, so the default color stays under the texture.
                case TextureAlbedoSettings textureAlbedo:
                    target.Data.TintColor = textureAlbedo.TintColor;
                    target.DiffuseTexture = textureAlbedo.Texture.ConvertToWriteTexture();
                    target.Data.DiffuseTextureParameters = textureAlbedo.Texture.ConvertToTextureParameters();
                    target.Data.VideoFilePath = textureAlbedo.Texture.ConvertToVideoFilePath();
                    break;
            }
        }

        /// <summary>
        /// All three height kinds share one BumpTexture slot and one set of BumpTextureParameters;
        /// BumpMapType records how the texture is to be read.
        /// </summary>
        private static void UpdateFromHeightSettings(IntermediateWriteMaterial target, HeightSettings heightSettings)
        {
            switch (heightSettings)
            {
                case BumpHeightSettings bumpHeight:
                    target.Data.BumpMapType = BumpMapKind.BUMP;
                    target.Data.BumpAmount = bumpHeight.Amount;

                    // The write texture is built from the texture's ImageSource, while the
                    // parameters come from the whole texture object.
                    target.BumpTexture = bumpHeight.BumpTexture.ImageSource.ConvertToWriteTexture();
                    target.Data.BumpTextureParameters = bumpHeight.BumpTexture.ConvertToTextureParameters();
                    break;
                case DisplacementHeightSettings displacementHeight:
                    target.Data.BumpMapType = BumpMapKind.DISPLACEMENT;
                    target.Data.BumpAmount = displacementHeight.Amount;

                    target.BumpTexture = displacementHeight.DisplacementTexture.ImageSource.ConvertToWriteTexture();
                    target.Data.BumpTextureParameters = displacementHeight.DisplacementTexture.ConvertToTextureParameters();
                    break;
                case NormalHeightSettings normalHeight:
                    target.Data.BumpMapType = BumpMapKind.NORMAL;
                    // Normal maps store their strength in NormalMapIntensity, so BumpAmount keeps
                    // its default in this case.
                    target.Data.NormalMapIntensity = normalHeight.Intensity;

                    target.BumpTexture = normalHeight.NormalTexture.ImageSource.ConvertToWriteTexture();
                    target.Data.BumpTextureParameters = normalHeight.NormalTexture.ConvertToTextureParameters();
                    break;
            }
        }

        /// <summary>
        /// Plain roughness writes only the scalar. Texture roughness writes only the texture and
        /// its parameters, so Data.Roughness then keeps its default.
        /// </summary>
        private static void UpdateFromRoughnessSettings(IntermediateWriteMaterial target, RoughnessSettings roughnessSettings)
        {
            switch (roughnessSettings)
            {
                case PlainRoughnessSettings plainRoughness:
                    target.Data.Roughness = plainRoughness.Roughness;
                    break;
                case TextureRoughnessSettings textureRoughness:
                    target.RoughnessTexture = textureRoughness.RoughnessTexture.ImageSource.ConvertToWriteTexture();
                    target.Data.RoughnessTextureParameters = textureRoughness.RoughnessTexture.ConvertToTextureParameters();
                    break;
            }
        }

        private static void UpdateFromFullReflectionSettings(IntermediateWriteMaterial target, FullReflectionSettings fullReflectionSettings)
        {
            // A null section leaves Metallic, Specular and every roughness field at their
            // defaults.
            if (fullReflectionSettings == null)
            {
                return;
            }

            target.Data.Metallic = fullReflectionSettings.Metallic;
            target.Data.Specular = fullReflectionSettings.Specular;
            UpdateFromRoughnessSettings(target, fullReflectionSettings.Roughness);
        }

        /// <summary>
        /// Same as full reflection but without Metallic; a null section changes nothing.
        /// </summary>
        private static void UpdateFromBasicReflectionSettings(IntermediateWriteMaterial target, BasicReflectionSettings basicReflectionSettings)
        {
            if (basicReflectionSettings == null)
            {
                return;
            }

            target.Data.Specular = basicReflectionSettings.Specular;
            UpdateFromRoughnessSettings(target, basicReflectionSettings.Roughness);
        }

        private static void UpdateFromStrawSettings(IntermediateMaterial target, StrawSettings strawSettings)
        {
            // A null section leaves GrassHeight and GrassHeightVariation at their defaults.
            if (strawSettings == null)
            {
                return;
            }

            target.GrassHeight = strawSettings.Height;
            target.GrassHeightVariation = strawSettings.HeightVariation;
        }
    }
}
