/*
 * Turns render queue materials into CAD materials. The public entry dispatches on runtime type.
 * Luminous materials become a self-illuminated material with fixed surface settings. Standard ones
 * pass through an intermediate export material, built either from their attached native material
 * or from their own texture and scalar fields. Both standard routes flip textures before the final
 * CAD conversion.
 */
using System;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class RenderQueueMaterialExtensions
    {
        public static Eltador.Cad.Materials.Material ConvertToCadMaterial(this RenderQueueMaterialBase renderQueueMaterial)
        {
            // Null or any unlisted subtype matches no case pattern and reaches the default branch,
            // which throws ArgumentOutOfRangeException.
            switch (renderQueueMaterial)
            {
                case RenderQueueLuminousMaterial renderQueueLuminousMaterial:
                    return ConvertToSelfIlluminationMaterial(renderQueueLuminousMaterial);
                
                case RenderQueueMaterial renderQueueMaterialStandard:
                    // This calls the private overload rather than the public method recursively,
                    // because its RenderQueueMaterial parameter is an exact match for the pattern
                    // variable.
                    return ConvertToCadMaterial(renderQueueMaterialStandard);
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(renderQueueMaterial));
            }
        }

        private static SelfIlluminatedMaterial ConvertToSelfIlluminationMaterial( RenderQueueLuminousMaterial renderQueueLuminousMaterial)
        {
            // Only name, color and brightness come from the input; albedo is fixed white (1,1,1),
            // roughness 0.9 and specular 0.5. The illumination color takes the rgb part, so alpha
            // is dropped: a color of (1, 0.5, 0, 0.2) with brightness 3 lights as (1, 0.5, 0) at
            // strength 3.
            var selfIlluminationMaterial = new SelfIlluminatedMaterial()
            {
                Name = renderQueueLuminousMaterial.Name,
                Albedo = new ColorAlbedoSettings()
                {
                    Color = dvec3.Ones
                },
                Reflection = new BasicReflectionSettings()
                {
                    Roughness = new PlainRoughnessSettings()
                    {
                        Roughness = 0.9
                    },
                    Specular = 0.5
                },
                Illumination = new IlluminationSettings()
                {
                    Color = renderQueueLuminousMaterial.Color.rgb,
                    Strength = renderQueueLuminousMaterial.Brightness
                }
            };

            return selfIlluminationMaterial;
        }

        private static Eltador.Cad.Materials.Material ConvertToCadMaterial(RenderQueueMaterial renderQueueMaterial)
        {
            IntermediateExportMaterial intermediateExportMaterial;
            // An attached native material takes priority over the queue item's own texture fields;
            // passing false means no editor filename hints are set on its textures.
            if (renderQueueMaterial.AttachedNativeMaterial != null)
            {
                intermediateExportMaterial = renderQueueMaterial.AttachedNativeMaterial.ConvertToIntermediateFileContentMaterial(false).ConvertToExportMaterial();
            }
            else
            {
                intermediateExportMaterial = ConvertToIntermediateBitmapMaterial(renderQueueMaterial).ConvertToExportMaterial();
            }

            // Runs on both routes, after the export conversion and before the CAD material is
            // produced.
            intermediateExportMaterial.FlipTextures();

            return intermediateExportMaterial.ConvertToCadMaterial();
        }

        private static IntermediateBitmapMaterial ConvertToIntermediateBitmapMaterial(RenderQueueMaterial renderQueueMaterial)
        {
            var intermediateMaterial = new IntermediateBitmapMaterial
            {
                Data = IntermediateMaterialExtensions.CreateWithDefaultValuesAndKeywords(renderQueueMaterial.Name)
            };
            
            // Opacity is the absolute value of alpha, so an alpha of -0.4 gives 0.4.
            intermediateMaterial.Data.Opacity = Math.Abs(renderQueueMaterial.Color.a);
            intermediateMaterial.Data.WaterColor = new PerObjectColor();
                
            // With a diffuse texture, the tint color is reset and the texture gets default
            // parameters; without one, only the diffuse color is reset.
            if (renderQueueMaterial.Diffuse != null)
            {
                intermediateMaterial.Data.TintColor = new PerObjectColor();
                intermediateMaterial.DiffuseTexture = renderQueueMaterial.Diffuse;
                intermediateMaterial.Data.DiffuseTextureParameters = TextureParameters.Default;
            }
            else
            {
                intermediateMaterial.Data.DiffuseColor = new PerObjectColor();
            }

            if (renderQueueMaterial.Mask != null)
            {
                intermediateMaterial.MaskTexture = renderQueueMaterial.Mask;
                intermediateMaterial.Data.MaskTextureParameters = TextureParameters.Default;
            }

            // The bump amount is copied only when a bump texture exists, so otherwise the default
            // value stays.
            if (renderQueueMaterial.Bump != null)
            {
                intermediateMaterial.Data.BumpAmount = renderQueueMaterial.BumpAmplitude;
                intermediateMaterial.BumpTexture = renderQueueMaterial.Bump;
                intermediateMaterial.Data.BumpTextureParameters = TextureParameters.Default;
            }

            // The reflection map fills the roughness slot with default parameters flagged as
            // inverted, and roughness and specular are copied only when the map is present.
            if (renderQueueMaterial.Reflection != null)
            {
                intermediateMaterial.Data.Roughness = renderQueueMaterial.ReflectionRoughness;
                intermediateMaterial.Data.Specular = renderQueueMaterial.ReflectionAmplitude;
                intermediateMaterial.RoughnessTexture = renderQueueMaterial.Reflection;
                intermediateMaterial.Data.RoughnessTextureParameters = TextureParameters.Default;
                intermediateMaterial.Data.RoughnessTextureParameters.IsInverted = true;
            }

            return intermediateMaterial;
        }
    }
}
