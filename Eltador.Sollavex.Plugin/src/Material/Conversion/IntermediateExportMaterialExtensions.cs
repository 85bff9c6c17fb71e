/*
 * Turns an export-ready intermediate material into a CAD material object. ConvertToCadMaterial
 * picks one builder per material kind from Data.Type. The builders put together shared
 * sub-settings for albedo, height, reflection and transparency from helpers that read both the
 * Data record and the attached textures. The water builder reads only Data. The height and mask
 * helpers return null when their texture is absent, and no state is kept between calls.
 */
using System;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class IntermediateExportMaterialExtensions
    {
        /// <summary>
        /// Each supported kind goes to its own builder. Water gets only Data because its builder
        /// uses no textures. Any other enum value throws rather than falling back to a default
        /// material.
        /// </summary>
        public static Cad.Materials.Material ConvertToCadMaterial(this IntermediateExportMaterial intermediateMaterial)
        {
            switch (intermediateMaterial.Data.Type)
            {
                case Materials.EltadorMaterialType.DEFAULT:
                    return ConvertToDefaultMaterial(intermediateMaterial);
                case Materials.EltadorMaterialType.GRASS:
                    return ConvertToGrassMaterial(intermediateMaterial);
                case Materials.EltadorMaterialType.WATER:
                    return ConvertToWaterMaterial(intermediateMaterial.Data);
                case Materials.EltadorMaterialType.FOLIAGE:
                    return ConvertToFoliageMaterial(intermediateMaterial);
                case Materials.EltadorMaterialType.CLEARCOAT:
                    return ConvertToClearcoatMaterial(intermediateMaterial);
                case Materials.EltadorMaterialType.CARPET:
                    return ConvertToCarpetMaterial(intermediateMaterial);
                case Materials.EltadorMaterialType.SELF_ILLUMINATED:
                    return ConvertToSelfIlluminationMaterial(intermediateMaterial);
                default:
                    // nameof here yields just "Type", so the exception's parameter name is "Type",
                    // not the full member path.
                    throw new ArgumentOutOfRangeException(nameof(intermediateMaterial.Data.Type));
            }
        }

        /// <summary>
        /// Built like foliage (mask-only transparency and basic reflection), plus an illumination
        /// block whose colour and strength are copied straight from Data. For a material made by
        /// CreateWithDefaultValues, the strength is 5000.0 unless keywords or shaders changed it.
        /// </summary>
        private static SelfIlluminatedMaterial ConvertToSelfIlluminationMaterial(
            IntermediateExportMaterial intermediateMaterial)
        {
            return new SelfIlluminatedMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToBasicReflectionSettings(intermediateMaterial),
                Transparency = ConvertToMaskTextureTransparencySettings(intermediateMaterial),
                Illumination = new IlluminationSettings
                {
                    Color = intermediateMaterial.Data.EmissiveColor,
                    Strength = intermediateMaterial.Data.EmissiveStrength,
                },
            };
        }

        /// <summary>
        /// Sets the same properties as the carpet builder and differs only in the returned type.
        /// Straw height and variation come from the grass fields of Data.
        /// </summary>
        private static GrassMaterial ConvertToGrassMaterial(
            IntermediateExportMaterial intermediateMaterial)
        {
            return new GrassMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToBasicReflectionSettings(intermediateMaterial),
                Straw = ConvertToStrawSettings(intermediateMaterial.Data),
            };
        }

        /// <summary>
        /// Identical inputs to the grass builder; only the CAD type differs.
        /// </summary>
        private static CarpetMaterial ConvertToCarpetMaterial(IntermediateExportMaterial intermediateMaterial)
        {
            return new CarpetMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToBasicReflectionSettings(intermediateMaterial),
                Straw = ConvertToStrawSettings(intermediateMaterial.Data),
            };
        }

        /// <summary>
        /// Wind settings are created only when OverrideWindSettings is set. Otherwise
        /// WindSettingsOverrides stays null, and WindDirectionAngle and WindIntensity are ignored.
        /// </summary>
        private static WaterMaterial ConvertToWaterMaterial(IntermediateMaterial intermediateMaterial)
        {
            WindSettings windSettingsOverrides = null;
            if (intermediateMaterial.OverrideWindSettings)
            {
                windSettingsOverrides = new WindSettings
                {
                    DirectionAngle = intermediateMaterial.WindDirectionAngle,
                    Intensity = intermediateMaterial.WindIntensity
                };
            }

            return new WaterMaterial
            {
                Name = intermediateMaterial.Name,
                WaterColor = intermediateMaterial.WaterColor,
                WaveHeight = intermediateMaterial.WaveHeight,
                WaveScale = intermediateMaterial.WaveScale,
                CausticsIntensity = intermediateMaterial.CausticsIntensity,
                WindSettingsOverrides = windSettingsOverrides
            };
        }

        /// <summary>
        /// Foliage uses mask-only transparency, so with no mask texture Transparency is null, and
        /// Opacity, refraction and tint are not read.
        /// </summary>
        private static FoliageMaterial ConvertToFoliageMaterial(
            IntermediateExportMaterial intermediateMaterial)
        {
            return new FoliageMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToBasicReflectionSettings(intermediateMaterial),
                Transparency = ConvertToMaskTextureTransparencySettings(intermediateMaterial),
            };
        }

        /// <summary>
        /// Clearcoat uses full reflection, including Metallic, and sets no Transparency at all.
        /// </summary>
        private static ClearcoatMaterial ConvertToClearcoatMaterial(
            IntermediateExportMaterial intermediateMaterial)
        {
            return new ClearcoatMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToFullReflectionSettings(intermediateMaterial),
            };
        }

        /// <summary>
        /// DefaultMaterial is the only kind built with the full transparency decision, including
        /// alpha, frosted glass and transparency-texture modes.
        /// </summary>
        private static DefaultMaterial ConvertToDefaultMaterial(IntermediateExportMaterial intermediateMaterial)
        {
            return new DefaultMaterial
            {
                Name = intermediateMaterial.Data.Name,
                Albedo = ConvertToAlbedoSettings(intermediateMaterial),
                Height = ConvertToHeightSettings(intermediateMaterial),
                Reflection = ConvertToFullReflectionSettings(intermediateMaterial),
                Transparency = ConvertToTransparencySettings(intermediateMaterial),
            };
        }
        
        /// <summary>
        /// Unlike the basic variant, this also carries Metallic.
        /// </summary>
        private static FullReflectionSettings ConvertToFullReflectionSettings(IntermediateExportMaterial intermediateMaterial)
        {
            return new FullReflectionSettings
            {
                Metallic = intermediateMaterial.Data.Metallic,
                Specular = intermediateMaterial.Data.Specular,
                Roughness = ConvertToRoughnessSettings(intermediateMaterial),
            };
        }
        
        /// <summary>
        /// Specular and roughness only; Data.Metallic is not read for these material kinds.
        /// </summary>
        private static BasicReflectionSettings ConvertToBasicReflectionSettings(
            IntermediateExportMaterial intermediateMaterial)
        {
            return new BasicReflectionSettings
            {
                Specular = intermediateMaterial.Data.Specular,
                Roughness = ConvertToRoughnessSettings(intermediateMaterial),
            };
        }

        private static StrawSettings ConvertToStrawSettings(IntermediateMaterial intermediateMaterial)
        {
            return new StrawSettings
            {
                Height = intermediateMaterial.GrassHeight,
                HeightVariation = intermediateMaterial.GrassHeightVariation,
            };
        }

        /// <summary>
        /// The video file path becomes the texture source, while the thumbnail comes from the
        /// diffuse texture. The as-cast yields null for any texture that is not a
        /// FileContentTexture, and that null is what the extension method receives. Transformation,
        /// inversion and brightness come from the diffuse texture parameters.
        /// </summary>
        private static VideoTexture ConvertToVideoTexture(
            IntermediateExportMaterial intermediateMaterial,
            TextureParameters textureParams)
        {
            var videoTexture = new VideoTexture
            {
                VideoSource = new FilepathTextureSource
                {
                    Filepath = intermediateMaterial.Data.VideoFilePath
                },
                Transformation = textureParams.ExplicitOrImplicit(),
                ThumbnailSource = (intermediateMaterial.DiffuseTexture as FileContentTexture).ConvertToFileContentTextureSource(),
                IsInverted = textureParams.IsInverted,
                Brightness = textureParams.Brightness,
            };

            return videoTexture;
        }

        /// <summary>
        /// Has three outcomes. A video path takes priority over the diffuse texture. With a texture
        /// or video, ImageFade decides between a texture-only albedo and a colour-blended one. With
        /// neither, only the diffuse colour is used and the tint colour is dropped. Example: a
        /// bitmap with ImageFade 0.5 gives ColoredTextureAlbedoSettings with fade 0.5, DiffuseColor
        /// and TintColor.
        /// </summary>
        private static AlbedoSettings ConvertToAlbedoSettings(IntermediateExportMaterial intermediateMaterial)
        {
            var diffuseColor = intermediateMaterial.Data.DiffuseColor;
            var tintColor = intermediateMaterial.Data.TintColor;
            AlbedoSettings destAlbedo;

            var diffuseTextureParameters = intermediateMaterial.Data.DiffuseTextureParameters;
            // A video path alone is enough to enter the textured branch, even when DiffuseTexture
            // is null.
            if (intermediateMaterial.DiffuseTexture != null ||
                !string.IsNullOrEmpty(intermediateMaterial.Data.VideoFilePath))
            {
                Texture diffuseTexture;
                if (!string.IsNullOrEmpty(intermediateMaterial.Data.VideoFilePath))
                {
                    diffuseTexture = ConvertToVideoTexture(intermediateMaterial, diffuseTextureParameters);
                }
                else
                {
                    diffuseTexture = intermediateMaterial.DiffuseTexture.ConvertToImageTexture(diffuseTextureParameters);
                }

                // double.Epsilon is the smallest positive double, so this is in effect an exact
                // test for 1.0. An ImageFade of 0.9999 still takes the blended branch, and the
                // default of 1.0 takes the texture-only branch.
                if (Math.Abs(intermediateMaterial.Data.ImageFade - 1.0) <= double.Epsilon)
                {
                    destAlbedo = new TextureAlbedoSettings
                    {
                        Texture = diffuseTexture,
                        TintColor = tintColor,
                    };
                }
                else
                {
                    destAlbedo = new ColoredTextureAlbedoSettings
                    {
                        Texture = diffuseTexture,
                        ImageFade = intermediateMaterial.Data.ImageFade,
                        Color = diffuseColor,
                        TintColor = tintColor,
                    };
                }
            }
            else
            {
                destAlbedo = new ColorAlbedoSettings
                {
                    Color = diffuseColor,
                };
            }

            return destAlbedo;
        }

        /// <summary>
        /// Returns null when there is no bump texture, whatever the BumpMapType. The same converted
        /// texture feeds every mode. Bump and displacement both use BumpAmount (3.0 by default),
        /// while normal maps use NormalMapIntensity. An unknown kind throws.
        /// </summary>
        private static HeightSettings ConvertToHeightSettings(IntermediateExportMaterial intermediateMaterial)
        {
            if (intermediateMaterial.BumpTexture == null)
            {
                return null;
            }

            var bumpTexture = intermediateMaterial.BumpTexture.ConvertToImageTexture(
                intermediateMaterial.Data.BumpTextureParameters);

            HeightSettings heightSettings;
            switch (intermediateMaterial.Data.BumpMapType)
            {
                case RendererApi.BumpMapKind.BUMP:
                    heightSettings = new BumpHeightSettings
                    {
                        Amount = intermediateMaterial.Data.BumpAmount,
                        BumpTexture = bumpTexture
                    };
                    break;
                case RendererApi.BumpMapKind.NORMAL:
                    heightSettings = new NormalHeightSettings
                    {
                        Intensity = intermediateMaterial.Data.NormalMapIntensity,
                        NormalTexture = bumpTexture
                    };
                    break;
                case RendererApi.BumpMapKind.DISPLACEMENT:
                    heightSettings = new DisplacementHeightSettings
                    {
                        Amount = intermediateMaterial.Data.BumpAmount,
                        DisplacementTexture = bumpTexture
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(intermediateMaterial.Data.BumpMapType));
            }

            return heightSettings;
        }

        /// <summary>
        /// A roughness texture takes precedence, and the scalar Roughness is then ignored. Without
        /// one, the scalar is used (0.9 by default).
        /// </summary>
        private static RoughnessSettings ConvertToRoughnessSettings(IntermediateExportMaterial intermediateMaterial)
        {
            RoughnessSettings roughnessSettings;
            if (intermediateMaterial.RoughnessTexture != null)
            {
                roughnessSettings = new TextureRoughnessSettings
                {
                    RoughnessTexture = intermediateMaterial.RoughnessTexture.ConvertToImageTexture(
                        intermediateMaterial.Data.RoughnessTextureParameters)
                };
            }
            else
            {
                roughnessSettings = new PlainRoughnessSettings
                {
                    Roughness = intermediateMaterial.Data.Roughness
                };
            }

            return roughnessSettings;
        }

        /// <summary>
        /// With a mask, an Opacity above 0.95 gives a plain mask cutout. Below that, a
        /// BitmapTexture not flagged as a transparency texture also gives a cutout. Every other
        /// masked case gives a transparency-texture setting carrying opacity, refraction and tint.
        /// Without a mask, IsSolidGlass chooses frosted glass over alpha transparency. Example:
        /// mask plus the default Opacity 1.0 gives a cutout, while Opacity 0.5 with a flagged
        /// bitmap gives TransparencyTextureTransparencySettings.
        /// </summary>
        private static TransparencySettings ConvertToTransparencySettings(
            IntermediateExportMaterial intermediateMaterial)
        {
            if (intermediateMaterial.MaskTexture != null)
            {
                var maskTexture =
                    intermediateMaterial.MaskTexture.ConvertToImageTexture(intermediateMaterial.Data.MaskTextureParameters);

                // Semi-transparency based on alpha channel
                if (intermediateMaterial.Data.Opacity > 0.95)
                {
                    return new MaskTextureTransparencySettings
                    {
                        MaskTexture = maskTexture
                    };
                }

                // A mask that is not a BitmapTexture skips both checks and goes straight to the
                // transparency-texture result.
                if (intermediateMaterial.MaskTexture is BitmapTexture maskBitmapTexture)
                {
                    // Semi-transparency based on mono mask
                    if (maskBitmapTexture.IsTransparencyTexture == false)
                    {
                        return new MaskTextureTransparencySettings
                        {
                            MaskTexture = maskTexture
                        };
                    }

                    // Semi-transparency based on transparency texture
                    if (maskBitmapTexture.HasAlphaChannel)
                    {
                        // For a flagged bitmap that has an alpha channel, the transparency is read
                        // from the alpha slot of the converted texture. Without alpha, the slot is
                        // left unchanged.
                        maskTexture.Slot = SlotSource.Alpha;
                    }
                }

                return new TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = maskTexture,
                    Opacity = intermediateMaterial.Data.Opacity,
                    RefractiveIndex = intermediateMaterial.Data.IndexOfRefraction,
                    TintColor = intermediateMaterial.Data.TintColor
                };
            }

            // IsSolidGlass is only consulted when there is no mask texture.
            if (intermediateMaterial.Data.IsSolidGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = intermediateMaterial.Data.Opacity,
                    RefractiveIndex = intermediateMaterial.Data.IndexOfRefraction,
                    TintColor = intermediateMaterial.Data.TintColor
                };
            }

            return new AlphaTransparencySettings
            {
                Opacity = intermediateMaterial.Data.Opacity,
                RefractiveIndex = intermediateMaterial.Data.IndexOfRefraction,
                TintColor = intermediateMaterial.Data.TintColor
            };
        }

        /// <summary>
        /// Used by the foliage and self-illuminated builders. It returns null without a mask, and
        /// unlike ConvertToTransparencySettings it never looks at Opacity, refraction or tint.
        /// </summary>
        private static MaskTextureTransparencySettings ConvertToMaskTextureTransparencySettings(
            IntermediateExportMaterial intermediateMaterial)
        {
            if (intermediateMaterial.MaskTexture == null)
            {
                return null;
            }

            return new MaskTextureTransparencySettings
            {
                MaskTexture =
                    intermediateMaterial.MaskTexture.ConvertToImageTexture(intermediateMaterial.Data
                        .MaskTextureParameters),
            };
        }
    }
}
