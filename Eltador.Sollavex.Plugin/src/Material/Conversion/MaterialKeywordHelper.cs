/*
 * Adjusts an IntermediateMaterial using keywords in a material name and the shaders of a native
 * material. UpdateFromKeyWordParameters asks MaterialKeywords for one family among the supported
 * families. It may then change the type tag and write preset reflection, straw or water values
 * taken from MaterialKeywordConstants. Every helper overwrites target fields directly, so
 * whichever call comes last wins over values set by earlier conversion steps.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class MaterialKeywordHelper
    {
        /// <summary>
        /// Each of these families has its own case in the switch below. A family added here without
        /// a case would pass through the switch with no change.
        /// </summary>
        private static readonly MaterialKeywordFamily[] SupportedMaterialFamilies =
        {
            MaterialKeywordFamily.Carpet,
            MaterialKeywordFamily.Ceramic,
            MaterialKeywordFamily.Clearcoat,
            MaterialKeywordFamily.Cloth,
            MaterialKeywordFamily.Foliage,
            MaterialKeywordFamily.Frosted,
            MaterialKeywordFamily.Glass,
            MaterialKeywordFamily.Glazing,
            MaterialKeywordFamily.Grass,
            MaterialKeywordFamily.Marble,
            MaterialKeywordFamily.Metal,
            MaterialKeywordFamily.Mirror,
            MaterialKeywordFamily.Plastic,
            MaterialKeywordFamily.Polished,
            MaterialKeywordFamily.Undefined,
            MaterialKeywordFamily.Water
        };

        /// <summary>
        /// If the material name contains specific keywords, the parameters of the IntermediateMaterial
        /// can be overwritten to more closely fit the material type.
        /// </summary>
        public static void UpdateFromKeyWordParameters(this IntermediateMaterial target, string materialName)
        {
            // The lookup is limited to the families listed above, so the switch only needs cases
            // for them.
            MaterialKeywordFamily family = MaterialKeywords.GetMaterialFamily(materialName, SupportedMaterialFamilies);

            switch (family)
            {
                case MaterialKeywordFamily.Carpet:
                    target.Type = EltadorMaterialType.CARPET;
                    // The long-carpet keyword is checked first; a carpet name without it gets the
                    // regular carpet straw preset.
                    if (MaterialKeywords.Matches(materialName, MaterialKeyword.LongCarpet))
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.LongCarpetStrawSettings);
                    }
                    else
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.CarpetStrawSettings);
                    }
                    break;
                case MaterialKeywordFamily.Ceramic:
                    // Families that set only reflection keep the current type tag and overwrite
                    // roughness, metallic and specular.
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.CeramicReflection);
                    break;
                case MaterialKeywordFamily.Clearcoat:
                    target.Type = EltadorMaterialType.CLEARCOAT;
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.ClearcoatReflection);
                    break;
                case MaterialKeywordFamily.Cloth:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.ClothReflection);
                    break;
                case MaterialKeywordFamily.Foliage:
                    // Foliage changes only the type tag; no preset values are written.
                    target.Type = EltadorMaterialType.FOLIAGE;
                    break;
                case MaterialKeywordFamily.Frosted:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.FrostedGlassReflection);
                    // The Frosted family also sets the solid-glass flag, as the frosted-glass
                    // transparency settings do in the write conversion.
                    target.IsSolidGlass = true;
                    break;
                case MaterialKeywordFamily.Glass:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.GlassReflection);
                    break;
                case MaterialKeywordFamily.Glazing:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.GlazingReflection);
                    break;
                case MaterialKeywordFamily.Grass:
                    target.Type = EltadorMaterialType.GRASS;
                    // The grass sub-keywords are checked in the order short, tall, wild. A name
                    // that matches both short and tall gets the short-grass preset; a name that
                    // matches none gets the generic grass preset.
                    if (MaterialKeywords.Matches(materialName, MaterialKeyword.ShortGrass))
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.ShortGrassStrawSettings);
                    }
                    else if (MaterialKeywords.Matches(materialName, MaterialKeyword.TallGrass))
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.TallGrassStrawSettings);
                    }
                    else if (MaterialKeywords.Matches(materialName, MaterialKeyword.WildGrass))
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.WildGrassStrawSettings);
                    }
                    else
                    {
                        target.UpdateFromGrassParams(MaterialKeywordConstants.GrassStrawSettings);
                    }
                    break;
                case MaterialKeywordFamily.Marble:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.MarbleReflection);
                    break;
                case MaterialKeywordFamily.Metal:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.MetalReflection);
                    break;
                case MaterialKeywordFamily.Mirror:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.MirrorReflection);
                    break;
                case MaterialKeywordFamily.Plastic:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.PlasticReflection);
                    break;
                case MaterialKeywordFamily.Polished:
                    target.UpdateFromReflectionSettings(MaterialKeywordConstants.PolishedReflection);
                    break;
                // Leaves the target unchanged.
                case MaterialKeywordFamily.Undefined:
                    break;
                case MaterialKeywordFamily.Water:
                    target.Type = EltadorMaterialType.WATER;

                    // Ocean is checked before river, and any other water name gets the generic
                    // water preset.
                    if (MaterialKeywords.Matches(materialName, MaterialKeyword.Ocean))
                    {
                        target.UpdateFromWaterParams(MaterialKeywordConstants.OceanMaterial);
                    }
                    else if (MaterialKeywords.Matches(materialName, MaterialKeyword.River))
                    {
                        target.UpdateFromWaterParams(MaterialKeywordConstants.RiverMaterial);
                    }
                    else
                    {
                        target.UpdateFromWaterParams(MaterialKeywordConstants.WaterMaterial);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies wave, caustics and color values from a WaterMaterial preset. When it has no wind
        /// overrides, this clears the flag and writes the fallback wind values, so wind values set
        /// earlier never survive.
        /// </summary>
        public static void UpdateFromWaterParams(this IntermediateMaterial target, WaterMaterial waterMaterial)
        {
            target.WaveHeight = (float)waterMaterial.WaveHeight;
            target.WaveScale = (float)waterMaterial.WaveScale;
            target.CausticsIntensity = (float)waterMaterial.CausticsIntensity;

            target.WaterColor = waterMaterial.WaterColor;
            WindSettings windOverrides = waterMaterial.WindSettingsOverrides;
            if (windOverrides is not null)
            {
                target.OverrideWindSettings = true;
                target.WindIntensity = (float)windOverrides.Intensity;
                target.WindDirectionAngle = (float)windOverrides.DirectionAngle;
            }
            else
            {
                target.OverrideWindSettings = false;
                target.WindIntensity = (float)MaterialConstants.WindSettingsFallback.Intensity;
                target.WindDirectionAngle = (float)MaterialConstants.WindSettingsFallback.DirectionAngle;
            }
        }

        /// <summary>
        /// Copies the preset's height and height variation; unlike UpdateFromStrawSettings, it does
        /// not check for null.
        /// </summary>
        public static void UpdateFromGrassParams(this IntermediateMaterial target, StrawSettings strawSettings)
        {
            target.GrassHeight = strawSettings.Height;
            target.GrassHeightVariation = strawSettings.HeightVariation;
        }


        /// <summary>
        /// The preset's roughness must be a PlainRoughnessSettings, because the cast fails for any
        /// other roughness kind.
        /// </summary>
        public static void UpdateFromReflectionSettings(this IntermediateMaterial target, FullReflectionSettings reflectionSettings)
        {
            //does not set the emission color!

            target.Roughness = ((PlainRoughnessSettings)reflectionSettings.Roughness).Roughness;
            target.Metallic = reflectionSettings.Metallic;
            target.Specular = reflectionSettings.Specular;
        }

        /// <summary>
        /// The checks run in order, so a material with both a glow reflectivity shader and a grass
        /// color shader ends up as GRASS. Any other shader combination leaves Type unchanged.
        /// </summary>
        public static void UpdateFromNativeMaterialShaders(this IntermediateMaterial target, NativeMaterial nativeMaterial)
        {
            if (nativeMaterial.ReflectivityShader is GlowReflectivityShader)
            {
                target.Type = EltadorMaterialType.SELF_ILLUMINATED;
            }

            if (nativeMaterial.ColorShader is GrassColorShader)
            {
                target.Type = EltadorMaterialType.GRASS;
            }
        }
    }
}
