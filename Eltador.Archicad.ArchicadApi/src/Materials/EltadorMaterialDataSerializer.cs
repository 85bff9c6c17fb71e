using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.Materials;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Stores <see cref="EltadorMaterialData"/> in a material's <see cref="EltadorMaterialDataContainer"/>: the data as JSON
/// under a version, the texture files' bytes beside it.
/// </summary>
public static class EltadorMaterialDataSerializer
{
    /// <summary>
    /// Version 2 added the wind override, version 3 the exact type ("TypeV3").
    /// </summary>
    private const short CurrentContainerVersion = 3;

    private static readonly Dictionary<short, (short ToVersion, Action<EltadorMaterialData> Update)> Updaters = new()
    {
        // Version 1 data had no wind override, so it is switched on.
        [1] = (2, data => data.OverrideWindSettings = true),
        // Before version 3 only "Type" was stored.
        [2] = (3, data => data.Type = data.TypeV1),
    };

    public static EltadorMaterialDataContainer Serialize(EltadorMaterialData materialData) => new()
    {
        Version = CurrentContainerVersion,
        Data = JsonConvert.SerializeObject(materialData),
        TextureData = new EltadorMaterialTextureData
        {
            Diffuse = ToTextureData(materialData.DiffuseTexture),
            Bump = ToTextureData(materialData.BumpTexture),
            Roughness = ToTextureData(materialData.RoughnessTexture),
            Mask = ToTextureData(materialData.MaskTexture),
        }
    };

    /// <summary>
    /// Null when the container holds no data; unreadable data yields default values and no updates run on it.
    /// </summary>
    public static EltadorMaterialData? Deserialize(EltadorMaterialDataContainer container)
    {
        if (!container.HasData)
            return null;

        EltadorMaterialData? materialData;
        try
        {
            materialData = JsonConvert.DeserializeObject<EltadorMaterialData>(container.Data!);
        }
        catch (JsonException)
        {
            return new EltadorMaterialData();
        }

        if (materialData is null)
            return new EltadorMaterialData();

        for (var version = container.Version; version < CurrentContainerVersion && Updaters.TryGetValue(version, out var updater); version = updater.ToVersion)
        {
            updater.Update(materialData);
        }

        SetContent(materialData.DiffuseTexture, container.TextureData?.Diffuse);
        SetContent(materialData.BumpTexture, container.TextureData?.Bump);
        SetContent(materialData.RoughnessTexture, container.TextureData?.Roughness);
        SetContent(materialData.MaskTexture, container.TextureData?.Mask);
        return materialData;
    }

    /// <summary>
    /// Eltador data for a material the host made: its shine gives the roughness (shine 40 gives 0.6), its emission
    /// colour and attenuation the emission, its surface colour the glass tint.
    /// </summary>
    public static EltadorMaterialData CreateFromNativeMaterial(ArchicadMaterialData material) => new()
    {
        Type = MaterialType.Standard,
        ImageFade = 1.0,
        BumpAmount = 3.0,
        NormalMapIntensity = 1.0,
        BumpMapKind = BumpMapKind.Undefined,
        EmissiveColor = ToDvec3(material.EmissionRgb),
        EmissiveStrength = QualifiesForEmission(material.EmissionRgb)
            ? material.EmissionAtt * ArchicadMaterialParameterDefaults.EmissionFactor
            : 0.0,
        Roughness = 1.0 - material.Shine / 100.0,
        Metallic = 0.0,
        TintColor = 1.0 - material.TranspPc < ArchicadMaterialParameterDefaults.TransparencyThreshold
            ? ToDvec3(material.SurfaceRgb)
            : MaterialConstants.TintColorFallback,
        IndexOfRefraction = 1.5,
        IsSolidGlass = false,
        WaterColor = (ExplicitColor)MaterialKeywordConstants.WaterMaterial.WaterColor,
        OverrideWindSettings = false,
        WindIntensity = MaterialConstants.WindSettingsFallback.Intensity,
        WindDirectionAngle = MaterialConstants.WindSettingsFallback.DirectionAngle,
        WaveHeight = MaterialKeywordConstants.WaterMaterial.WaveHeight,
        WaveScale = MaterialKeywordConstants.WaterMaterial.WaveScale,
        CausticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity,
        GrassHeight = MaterialKeywordConstants.GrassStrawSettings.Height,
        GrassHeightVariation = MaterialKeywordConstants.GrassStrawSettings.HeightVariation
    };

    private static TextureData? ToTextureData(ArchicadTexture? texture) =>
        texture is null ? null : new TextureData { Path = texture.Filepath, Content = texture.Content };

    private static void SetContent(ArchicadTexture? texture, TextureData? textureData)
    {
        if (texture is not null && textureData?.Content is not null)
            texture.Content = textureData.Content;
    }

    private static bool QualifiesForEmission(ApiRgbColor color) =>
        ArchicadApiColorUtils.ColorQualifiesForEmission(color.Red, color.Green, color.Blue);

    private static dvec3 ToDvec3(ApiRgbColor color) => new(color.Red, color.Green, color.Blue);
}
