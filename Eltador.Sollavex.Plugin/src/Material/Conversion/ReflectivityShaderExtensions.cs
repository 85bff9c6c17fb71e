/*
 * Converts reflectivity shader settings in both directions between native shader objects and an
 * intermediate material. UpdateFromReflectivityShader writes a shader's values into the material's
 * Data, plus the roughness texture for image shaders. ConvertToReflectivityShader builds a new
 * shader from that data, with the old shader choosing the kind. Image and mirror kinds store
 * reflection as its complement in roughness, while plastic and the anisotropic kinds carry
 * reflection as metallic. Values are clamped to 0..1 when written to the material but copied
 * unclamped when converted back.
 */
using Eltador.ExtensionMethods;
using Eltador.Sollavex.Plugin.ArtificialLight;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using LightBrightnessUnit = Eltador.Sollavex.Plugin.RenderQueue.Models.LightBrightnessUnit;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class ReflectivityShaderExtensions
    {
        /// <summary>
        /// Maps the native reflectivity shader onto roughness, specular, metallic or emissive
        /// strength. An unmatched shader kind, or null, leaves the target unchanged.
        /// </summary>
        public static void UpdateFromReflectivityShader(this IntermediateFileContentMaterial target, IReflectivityShader reflectivityShader, TextureParameters textureParameters)
        {
            // The first matching type pattern runs. Material fields a case does not write keep
            // their earlier values; for example, a mirror shader leaves Metallic and
            // EmissiveStrength as they were.
            switch (reflectivityShader)
            {
                case ImageReflectivityShader image:
                    // Reflection is stored inverted as roughness, for example 0.7 reflection
                    // becomes 0.3 roughness. Inputs are clamped to 0..1 first, so the result stays
                    // in 0..1.
                    target.Data.Roughness = 1.0 - image.Reflection.Clamp(0.0, 1.0);
                    // Blurriness goes to Specular without inversion, so blurriness 0.4 gives
                    // specular 0.4.
                    target.Data.Specular = image.Blurriness.Clamp(0.0, 1.0);
                    // Once this texture is set, ConvertToReflectivityShader returns an image
                    // shader whatever old kind it is given.
                    target.RoughnessTexture = image.Image;
                    // With no attached parameters, inverted defaults are used so the image reads
                    // as reflection, matching the 1 - x mapping above.
                    target.Data.RoughnessTextureParameters = textureParameters ?? TextureParameters.DefaultInverted;
                    break;
                // Only EmissiveStrength is written for glow, so roughness, specular and metallic
                // keep their earlier values.
                case GlowReflectivityShader glow:
                    // Glow brightness is treated as intensity and turned into luminance.
                    // ConvertToGlowReflectivityShader reverses this step.
                    target.Data.EmissiveStrength = LightUnitConverter.GetLuminance( LightBrightnessUnit.Intensity, glow.Brightness );
                    break;
                case MirrorReflectivityShader mirror:
                    // This uses the same inversion as the image case but does not touch
                    // RoughnessTexture, so a texture already on the target remains.
                    target.Data.Roughness = 1.0 - mirror.Reflection.Clamp(0.0, 1.0);
                    target.Data.Specular = mirror.Blurriness.Clamp(0.0, 1.0);
                    break;
                case FresnelReflectivityShader fresnel:
                    // Only Specular is written for this kind.
                    target.Data.Specular = fresnel.Blurriness.Clamp(0.0, 1.0);
                    break;
                case PlasticReflectivityShader plastic:
                    // Unlike image and mirror, roughness is copied directly and reflection goes to
                    // Metallic, so reflection 0.6 gives metallic 0.6.
                    target.Data.Roughness = plastic.Roughness.Clamp(0.0, 1.0);
                    target.Data.Specular = plastic.Blurriness.Clamp(0.0, 1.0);
                    target.Data.Metallic = plastic.Reflection.Clamp(0.0, 1.0);
                    break;
                case AnisotropicReflectivityShader anisotropic:
                    // A negative value means unset, and falls back to roughness 0.9 or metallic
                    // 0.0 instead of being clamped to 0.
                    target.Data.Roughness = anisotropic.Roughness >= 0 ? anisotropic.Roughness.Clamp(0.0, 1.0) : 0.9;
                    target.Data.Metallic = anisotropic.Reflection >= 0 ? anisotropic.Reflection.Clamp(0.0, 1.0) : 0.0;
                    break;
                case LegacyAnisotropicReflectivityShader legacy:
                    // Roughness is not written for this kind; only Specular and Metallic change.
                    target.Data.Specular = legacy.Blurriness.Clamp(0.0, 1.0);
                    target.Data.Metallic = legacy.Reflection.Clamp(0.0, 1.0);
                    break;
            }
        }

        /// <summary>
        /// Picks the output shader kind from the old shader. An unsupported shader stays
        /// unsupported, and a roughness texture always yields an image shader, whatever the old
        /// kind was.
        /// </summary>
        public static IReflectivityShader ConvertToReflectivityShader(this IntermediateFileContentMaterial intermediateMaterial, IReflectivityShader oldReflectivityShader)
        {
            // This check runs before the texture check, so an unsupported shader stays unsupported
            // even when a roughness texture exists. A new instance is returned instead of the old
            // object.
            if (oldReflectivityShader is UnsupportedReflectivityShader)
            {
                return new UnsupportedReflectivityShader();
            }

            // The texture check comes before the kind switch. An old plastic shader on a textured
            // material therefore becomes an image shader, and Metallic is not carried over.
            if (intermediateMaterial.RoughnessTexture != null)
            {
                return ConvertToImageReflectivityShader(intermediateMaterial);
            }

            var data = intermediateMaterial.Data;

            // Any old kind not listed here, including null, becomes a None shader.
            switch (oldReflectivityShader)
            {
                case MirrorReflectivityShader _:
                    return ConvertToMirrorReflectivityShader(data);
                    
                case GlowReflectivityShader _:
                    return ConvertToGlowReflectivityShader(data);

                case FresnelReflectivityShader _:
                    return ConvertToFresnelReflectivityShader(data);

                case PlasticReflectivityShader _:
                    return ConvertToPlasticReflectivityShader(data);

                case AnisotropicReflectivityShader _:
                    return ConvertToAnisotropicReflectivityShader(data);

                case LegacyAnisotropicReflectivityShader _:
                    return ConvertToLegacyAnisotropicReflectivityShader(data);

                default:
                    return new NoneReflectivityShader();
            }
        }
        /// <summary>
        /// This reverses the image mapping in the update method: roughness 0.3 gives reflection
        /// 0.7, and Specular becomes Blurriness. No clamping is done here.
        /// </summary>
        private static ImageReflectivityShader ConvertToImageReflectivityShader(IntermediateFileContentMaterial intermediateMaterial)
        {
            return new ImageReflectivityShader
            {
                Image = intermediateMaterial.RoughnessTexture,
                Reflection = 1.0 - intermediateMaterial.Data.Roughness,
                Blurriness = intermediateMaterial.Data.Specular
            };
        }
        /// <summary>
        /// This uses the same 1 - roughness inversion as the image shader but sets no image.
        /// </summary>
        private static MirrorReflectivityShader ConvertToMirrorReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new MirrorReflectivityShader
            {
                Blurriness = intermediateMaterial.Specular,
                Reflection = 1.0 - intermediateMaterial.Roughness
            };
        }

        /// <summary>
        /// Only EmissiveStrength is read; the material's other fields have no place in a glow
        /// shader.
        /// </summary>
        private static GlowReflectivityShader ConvertToGlowReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new GlowReflectivityShader
            {
                Brightness = intermediateMaterial.EmissiveStrength.GetIntensityFromLuminance()
            };
        }

        private static FresnelReflectivityShader ConvertToFresnelReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new FresnelReflectivityShader
            {
                Blurriness = intermediateMaterial.Specular
            };
        }

        /// <summary>
        /// Values are copied back without inversion, so the plastic shader gets its Roughness,
        /// Blurriness from Specular and Reflection from Metallic.
        /// </summary>
        private static PlasticReflectivityShader ConvertToPlasticReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new PlasticReflectivityShader
            {
                Blurriness = intermediateMaterial.Specular,
                Roughness = intermediateMaterial.Roughness,
                Reflection = intermediateMaterial.Metallic
            };
        }

        /// <summary>
        /// The fallback values 0.9 and 0.0 from the update method are written back as real values,
        /// so an unset negative input becomes explicit after a round trip. Specular is not carried
        /// over.
        /// </summary>
        private static AnisotropicReflectivityShader ConvertToAnisotropicReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new AnisotropicReflectivityShader
            {
                Roughness = intermediateMaterial.Roughness,
                Reflection = intermediateMaterial.Metallic
            };
        }

        /// <summary>
        /// This mirrors the legacy update case: Specular goes to Blurriness and Metallic to
        /// Reflection.
        /// </summary>
        private static LegacyAnisotropicReflectivityShader ConvertToLegacyAnisotropicReflectivityShader(IntermediateMaterial intermediateMaterial)
        {
            return new LegacyAnisotropicReflectivityShader
            {
                Blurriness = intermediateMaterial.Specular,
                Reflection = intermediateMaterial.Metallic
            };
        }
    }
}
