/*
 * Holds one material's settings as a mutable bag of properties that EltadorMaterialDataManager
 * turns into JSON and reads back, grouped by the container version that introduced them. The color
 * properties are ArchicadExplicitColor, and that type has a string TypeConverter, so
 * Newtonsoft.Json writes them as "#RRGGBB" strings.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials.Colors;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable CS8603 // Probably a Newtonsoft.Json bug

namespace Eltador.Archicad.Plugin.Materials.EltadorMaterials;

// IMPORTANT: If there are any changes to this class, please update
//            the EltadorMaterialDataManager as well!

[Serializable]
public class EltadorMaterialData
{
    public MaterialType Type { get; set; }

    public bool DoubleSided { get; set; }

    public ArchicadTexture DiffuseTexture { get; set; }

    public double ImageFade { get; set; }

    public ArchicadTexture BumpTexture { get; set; }

    public double BumpAmount { get; set; }

    // v1:
    public double NormalMapIntensity { get; set; }

    // v1:
    [JsonProperty(PropertyName = "BumpMapType")]
    public BumpMapKind BumpMapKind { get; set; }

    /// <summary>
    /// May be null in memory. Before writing, the manager replaces a null color with
    /// ArchicadExplicitColor.Fallback, and it does the same for TintColor and WaterColor.
    /// </summary>
    public ArchicadExplicitColor EmissiveColor { get; set; }

    public double EmissiveStrength { get; set; }

    public ArchicadTexture RoughnessTexture { get; set; }

    public double Roughness { get; set; }

    public double Metallic { get; set; }

    public ArchicadTexture MaskTexture { get; set; }

    public ArchicadExplicitColor TintColor { get; set; }

    public double IndexOfRefraction { get; set; }

    public bool IsSolidGlass { get; set; }

    public ArchicadExplicitColor WaterColor { get; set; }

    // v2:
    public bool OverrideWindSettings { get; set; }

    /// <summary>
    /// For materials built from a native material, the wind values start from
    /// MaterialConstants.WindSettingsFallback.
    /// </summary>
    public double WindIntensity { get; set; }

    public double WindDirectionAngle { get; set; }

    /// <summary>
    /// Wave and caustics defaults come from MaterialKeywordConstants.WaterMaterial when the data is
    /// created from a native material.
    /// </summary>
    public double WaveHeight { get; set; }

    public double WaveScale { get; set; }

    public double CausticsIntensity { get; set; }

    /// <summary>
    /// Grass defaults come from MaterialKeywordConstants.GrassStrawSettings.
    /// </summary>
    public double GrassHeight { get; set; }

    public double GrassHeightVariation { get; set; }
}
