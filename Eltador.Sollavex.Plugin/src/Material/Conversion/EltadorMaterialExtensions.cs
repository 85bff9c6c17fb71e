/*
 * The values go into the intermediate material's Data, while the four textures stay on the outer
 * IntermediateFileContentMaterial. The reverse conversion gathers both back into one
 * EltadorMaterial. Both methods copy property by property, so a property added to both models
 * crosses over only if it is listed in both methods.
 */
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    /// <summary>
    /// Converts between the Eltador data attached to a host material and the intermediate material.
    /// </summary>
    public static class EltadorMaterialExtensions
    {
        public static IntermediateFileContentMaterial ConvertToIntermediateFileContentMaterial(this EltadorMaterial material, string materialName)
        {
            // The name comes from the caller, because EltadorMaterial has none. The dvec3 colours
            // are assigned to the intermediate colour properties through those types' implicit
            // conversions.
            return new IntermediateFileContentMaterial
            {
                Data = new IntermediateMaterial
                {
                    Name = materialName,
                    Type = material.Type,
                    IsDoubleSided = material.IsDoubleSided,
                    DiffuseColor = material.DiffuseColor,
                    DiffuseTextureParameters = material.DiffuseTextureParameters,
                    ImageFade = material.ImageFade,
                    VideoFilePath = material.VideoFilePath,
                    BumpTextureParameters = material.BumpTextureParameters,
                    BumpAmount = material.BumpAmount,
                    NormalMapIntensity = material.NormalMapIntensity,
                    BumpMapType = material.BumpMapType,
                    EmissiveColor = material.EmissiveColor,
                    EmissiveStrength = material.EmissiveStrength,
                    RoughnessTextureParameters = material.RoughnessTextureParameters,
                    Roughness = material.Roughness,
                    Metallic = material.Metallic,
                    Specular = material.Specular,
                    MaskTextureParameters = material.MaskTextureParameters,
                    TintColor = material.TintColor,
                    Opacity = material.Opacity,
                    IndexOfRefraction = material.IndexOfRefraction,
                    IsSolidGlass = material.IsSolidGlass,
                    WaterColor = material.WaterColor,
                    OverrideWindSettings = material.OverrideWindSettings,
                    WindIntensity = material.WindIntensity,
                    WindDirectionAngle = material.WindDirectionAngle,
                    WaveHeight = material.WaveHeight,
                    WaveScale = material.WaveScale,
                    CausticsIntensity = material.CausticsIntensity,
                    GrassHeight = material.GrassHeight,
                    GrassHeightVariation = material.GrassHeightVariation
                },
                DiffuseTexture = material.DiffuseTexture,
                BumpTexture = material.BumpTexture,
                RoughnessTexture = material.RoughnessTexture,
                MaskTexture = material.MaskTexture
            };
        }

        /// <summary>
        /// The host stores explicit colours only: a per-object colour keeps the colour the old
        /// attached data had, or the fallback.
        /// </summary>
        public static EltadorMaterial ConvertToEltadorMaterial(this IntermediateFileContentMaterial intermediateMaterial, NativeMaterial oldNativeMaterial)
        {
            var data = intermediateMaterial.Data;
            // A null old material, or one without attached data, makes every colour that is not
            // explicit use its fallback constant.
            var old = oldNativeMaterial?.Attached;

            // Textures come from the outer object, not from Data. Type, double-sidedness and the
            // numeric settings (bump, roughness, opacity, wind, waves, grass) are copied without
            // any conversion. Each colour is resolved separately: a per-object diffuse colour with
            // an old attached diffuse of (0.2, 0.4, 0.6) is stored as (0.2, 0.4, 0.6), and with no
            // old data it becomes AlbedoColorFallback. Emissive, tint and water colours follow the
            // same rule, each with its own old value and fallback constant.
            return new EltadorMaterial
            {
                Type = data.Type,
                IsDoubleSided = data.IsDoubleSided,
                DiffuseTexture = intermediateMaterial.DiffuseTexture,
                DiffuseTextureParameters = data.DiffuseTextureParameters,
                DiffuseColor = data.DiffuseColor.ToExplicitOrDefault(old?.DiffuseColor ?? MaterialConstants.AlbedoColorFallback),
                ImageFade = data.ImageFade,
                VideoFilePath = data.VideoFilePath,
                BumpTexture = intermediateMaterial.BumpTexture,
                BumpTextureParameters = data.BumpTextureParameters,
                BumpAmount = data.BumpAmount,
                NormalMapIntensity = data.NormalMapIntensity,
                BumpMapType = data.BumpMapType,
                EmissiveColor = data.EmissiveColor.ToExplicitOrDefault(old?.EmissiveColor ?? MaterialConstants.EmissiveColorFallback),
                EmissiveStrength = data.EmissiveStrength,
                RoughnessTexture = intermediateMaterial.RoughnessTexture,
                RoughnessTextureParameters = data.RoughnessTextureParameters,
                Roughness = data.Roughness,
                Metallic = data.Metallic,
                Specular = data.Specular,
                MaskTexture = intermediateMaterial.MaskTexture,
                MaskTextureParameters = data.MaskTextureParameters,
                TintColor = data.TintColor.ToExplicitOrDefault(old?.TintColor ?? MaterialConstants.TintColorFallback),
                Opacity = data.Opacity,
                IndexOfRefraction = data.IndexOfRefraction,
                IsSolidGlass = data.IsSolidGlass,
                WaterColor = data.WaterColor.ToExplicitOrDefault(old?.WaterColor ?? MaterialConstants.TintColorFallback),
                OverrideWindSettings = data.OverrideWindSettings,
                WindIntensity = data.WindIntensity,
                WindDirectionAngle = data.WindDirectionAngle,
                WaveHeight = data.WaveHeight,
                WaveScale = data.WaveScale,
                CausticsIntensity = data.CausticsIntensity,
                GrassHeight = data.GrassHeight,
                GrassHeightVariation = data.GrassHeightVariation
            };
        }
    }
}
