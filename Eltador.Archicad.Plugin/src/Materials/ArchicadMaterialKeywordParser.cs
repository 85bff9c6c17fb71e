/*
 * Sets render settings on a material's Eltador data by matching keywords in its Archicad name.
 * ApplyKeywordParameters asks MaterialKeywords for one family out of a fixed candidate list and
 * dispatches to one apply method for that family. Water, grass and carpet also look for a more
 * specific keyword in the name, and fall back to a general preset when none matches. Presets come
 * from MaterialKeywordConstants, and fields a method does not write keep whatever values they
 * already had. Mirror, metal and frosted leave Type unchanged, so those materials keep the type
 * the data already carried.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Cad.Materials;
using Eltador.Materials;

namespace Eltador.Archicad.Plugin.Materials;

/// <summary>
/// Fills render settings on a material's Eltador data from keywords in its name. Only the families
/// listed below are checked, and each apply method overwrites only the fields it names.
/// </summary>
public static class ArchicadMaterialKeywordParser
{
    /// <summary>
    /// Candidate list handed to GetMaterialFamily. A family added here also needs a case in the
    /// switch below, otherwise it reaches the default branch and changes nothing.
    /// </summary>
    private static readonly MaterialKeywordFamily[] SupportedMaterialFamilies =
        [MaterialKeywordFamily.Water, MaterialKeywordFamily.Foliage, MaterialKeywordFamily.Grass, MaterialKeywordFamily.Carpet, MaterialKeywordFamily.Mirror, MaterialKeywordFamily.Metal, MaterialKeywordFamily.Frosted, MaterialKeywordFamily.Clearcoat];

    /// <summary>
    /// The Archicad material contributes only its name. ArchicadMaterialParsingPass calls this
    /// right after the data is created from the native material, so these presets override the
    /// values that creation produced.
    /// </summary>
    public static void ApplyKeywordParameters(
        this EltadorMaterialData eltadorData,
        ArchicadMaterialData material)
    {
        // A single family comes back, so at most one family's settings are applied, even when the
        // name contains keywords of several families.
        var family = MaterialKeywords.GetMaterialFamily(material.Name, SupportedMaterialFamilies);

        switch (family)
        {
            case MaterialKeywordFamily.Water:
                ApplyWaterKeywordDefaults(eltadorData, material.Name);
                break;
            case MaterialKeywordFamily.Foliage:
                ApplyFoliageKeywordDefaults(eltadorData);
                break;
            case MaterialKeywordFamily.Grass:
                ApplyGrassKeywordDefaults(eltadorData, material.Name);
                break;
            case MaterialKeywordFamily.Carpet:
                ApplyCarpetKeywordDefaults(eltadorData, material.Name);
                break;
            case MaterialKeywordFamily.Mirror:
                ApplyMirrorKeywordDefaults(eltadorData);
                break;
            case MaterialKeywordFamily.Metal:
                ApplyMetalKeywordDefaults(eltadorData);
                break;
            case MaterialKeywordFamily.Frosted:
                ApplyFrostedKeywordDefaults(eltadorData);
                break;
            case MaterialKeywordFamily.Clearcoat:
                ApplyClearcoatKeywordDefaults(eltadorData);
                break;
            // No family matched: the Eltador data is left exactly as it was.
            default:
                break;
        }
    }

    /// <summary>
    /// Type is set to Water before the presets are chosen. Ocean is tested before River, so a name
    /// matching both gets the ocean preset, and a name matching neither gets the plain water
    /// preset.
    /// </summary>
    private static void ApplyWaterKeywordDefaults(EltadorMaterialData eltadorData, string materialName)
    {
        void ApplyWaterMaterial(WaterMaterial defaultMaterial)
        {
            eltadorData.WaterColor = defaultMaterial.WaterColor.ToExplicit();
            // The flag is true only when the preset carries wind overrides. When it is false,
            // WindIntensity and WindDirectionAngle keep their earlier values, and
            // ArchicadMaterialParser.ParseWaterProperties ignores them.
            eltadorData.OverrideWindSettings = defaultMaterial.WindSettingsOverrides != null;
            if (eltadorData.OverrideWindSettings)
                ApplyWindSettings(defaultMaterial.WindSettingsOverrides);
            eltadorData.WaveHeight = defaultMaterial.WaveHeight;
            eltadorData.WaveScale = defaultMaterial.WaveScale;
            eltadorData.CausticsIntensity = defaultMaterial.CausticsIntensity;
        }
        
        void ApplyWindSettings(WindSettings windSettings)
        {
            eltadorData.WindIntensity = windSettings.Intensity;
            eltadorData.WindDirectionAngle = windSettings.DirectionAngle;
        }
        
        eltadorData.Type = MaterialType.Water;

        if (MaterialKeywords.Matches(materialName, MaterialKeyword.Ocean))
        {
            ApplyWaterMaterial(MaterialKeywordConstants.OceanMaterial);
        }
        else if (MaterialKeywords.Matches(materialName, MaterialKeyword.River))
        {
            ApplyWaterMaterial(MaterialKeywordConstants.RiverMaterial);
        }
        else
        {
            ApplyWaterMaterial(MaterialKeywordConstants.WaterMaterial);
        }
    }

    private static void ApplyFoliageKeywordDefaults(EltadorMaterialData eltadorData)
    {
        eltadorData.Type = MaterialType.Foliage;
    }

    /// <summary>
    /// The first match wins, in the order short, tall, wild. A name with none of these keywords
    /// gets the generic grass straw settings.
    /// </summary>
    private static void ApplyGrassKeywordDefaults(EltadorMaterialData eltadorData,  string materialName)
    {
        void ApplyGrassParams(StrawSettings strawSettings)
        {
            eltadorData.GrassHeight = strawSettings.Height;
            eltadorData.GrassHeightVariation = strawSettings.HeightVariation;
        }
        
        eltadorData.Type = MaterialType.Grass;

        if (MaterialKeywords.Matches(materialName, MaterialKeyword.ShortGrass))
        {
            ApplyGrassParams(MaterialKeywordConstants.ShortGrassStrawSettings);
        }
        else if (MaterialKeywords.Matches(materialName, MaterialKeyword.TallGrass))
        {
            ApplyGrassParams(MaterialKeywordConstants.TallGrassStrawSettings);
        }
        else if (MaterialKeywords.Matches(materialName, MaterialKeyword.WildGrass))
        {
            ApplyGrassParams(MaterialKeywordConstants.WildGrassStrawSettings);
        }
        else
        {
            ApplyGrassParams(MaterialKeywordConstants.GrassStrawSettings);
        }
    }

    private static void ApplyCarpetKeywordDefaults(EltadorMaterialData eltadorData, string materialName)
    {
        // Carpet stores its pile in the same GrassHeight fields as grass.
        // ArchicadMaterialParser.ParseStrawProperties reads those fields for both material types.
        void ApplyCarpetParams(StrawSettings stawSettings)
        {
            eltadorData.GrassHeight = stawSettings.Height;
            eltadorData.GrassHeightVariation = stawSettings.HeightVariation;
        }
        
        eltadorData.Type = MaterialType.Carpet;

        if (MaterialKeywords.Matches(materialName, MaterialKeyword.LongCarpet))
        {
            ApplyCarpetParams(MaterialKeywordConstants.LongCarpetStrawSettings);
        }
        else
        {
            ApplyCarpetParams(MaterialKeywordConstants.CarpetStrawSettings);
        }
    }
    
    /// <summary>
    /// Writes only Metallic and Roughness and leaves Type as it was. Metallic reaches the built
    /// material only for types that use full reflection settings.
    /// </summary>
    private static void ApplyMirrorKeywordDefaults(EltadorMaterialData eltadorData)
    {
        eltadorData.Metallic = MaterialKeywordConstants.MirrorReflection.Metallic;
        // The cast requires the preset's Roughness to be a PlainRoughnessSettings; any other kind
        // throws InvalidCastException here.
        eltadorData.Roughness = ((PlainRoughnessSettings)MaterialKeywordConstants.MirrorReflection.Roughness).Roughness;
    }
    
    private static void ApplyMetalKeywordDefaults(EltadorMaterialData eltadorData)
    {
        eltadorData.Metallic = MaterialKeywordConstants.MetalReflection.Metallic;
        eltadorData.Roughness = ((PlainRoughnessSettings)MaterialKeywordConstants.MetalReflection.Roughness).Roughness;
    }
    
    /// <summary>
    /// IsSolidGlass makes the transparency parsers return FrostedGlassTransparencySettings whenever
    /// no transparency texture is found. Roughness is not touched here.
    /// </summary>
    private static void ApplyFrostedKeywordDefaults(EltadorMaterialData eltadorData)
    {
        eltadorData.IsSolidGlass = true;
        eltadorData.Metallic = MaterialKeywordConstants.FrostedGlassReflection.Metallic;
    }
    
    /// <summary>
    /// Unlike mirror and metal, this also sets Type, so the parser builds a ClearcoatMaterial,
    /// which reads Metallic through full reflection settings.
    /// </summary>
    private static void ApplyClearcoatKeywordDefaults(EltadorMaterialData eltadorData)
    {
        var defaultReflection = MaterialKeywordConstants.ClearcoatReflection;

        eltadorData.Type = MaterialType.Clearcoat;
        eltadorData.Metallic = defaultReflection.Metallic;
        eltadorData.Roughness = ((PlainRoughnessSettings)defaultReflection.Roughness).Roughness;
    }
}
