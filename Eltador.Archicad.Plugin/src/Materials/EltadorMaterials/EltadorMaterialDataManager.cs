/*
 * Turns EltadorMaterialData into a versioned container of JSON text and back, and builds default
 * data from a native material. Writing fills null colors with the fallback color, serializes
 * through a JObject and stamps the current version. Reading first deserializes the text. It then
 * walks the updater table from the stored version up to the current one: each updater changes the
 * object in place and names the version it produces. The static constructor fills the updater
 * table once, before any reading can happen.
 */
using System.IO;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials.Colors;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.Archicad.Plugin.Materials.EltadorMaterials;

#pragma warning disable CS8603 // Probably a Newtonsoft.Json bug

public static class EltadorMaterialDataManager
{
    /// <summary>
    /// Every new container is stamped with this version. Raising it needs an updater registered
    /// from the previous version, or reading older data fails in ApplyUpdates.
    /// </summary>
    private const short CurrentContainerVersion = 2;
    private static readonly Dictionary<int, EltadorMaterialDataUpdater> Updaters;

    private static void RegisterUpdater(EltadorMaterialDataUpdater updater)
    {
        // Dictionary.Add throws on a duplicate FromVersion, so each starting version can have only
        // one updater.
        Updaters.Add(updater.FromVersion, updater);
    }

    static EltadorMaterialDataManager()
    {
        Updaters = new Dictionary<int, EltadorMaterialDataUpdater>();

        RegisterUpdater(new EltadorMaterialDataUpdater
        {
            FromVersion = 1,
            ToVersion = 2,
            Update = materialData =>
            {
                // Version-1 data is upgraded by forcing OverrideWindSettings to true. The other v2
                // properties keep whatever the JSON held, or their type defaults if they were
                // missing.
                materialData.OverrideWindSettings = true;
            }
        });
    }

    private class EltadorMaterialDataUpdater
    {
        public short FromVersion { get; init; }
        public short ToVersion { get; init; }
        public Action<EltadorMaterialData> Update { get; init; }
    }

    /// <summary>
    /// The passed object is changed in place, because its null colors are set to the fallback
    /// before serialization.
    /// </summary>
    public static EltadorMaterialDataContainer CreateMaterialDataContainer(EltadorMaterialData materialData)
    {
        var serializedData = SerializeToString(PreprocessForSerialization(materialData));

        return new EltadorMaterialDataContainer
        {
            Version = CurrentContainerVersion,
            Data = serializedData
        };
    }

    [return: MaybeNull]
    public static EltadorMaterialData ReadMaterialDataContainer(EltadorMaterialDataContainer materialDataContainer, ILogger logger)
    {
        // A container without data yields null, so callers must handle a null result.
        if (!materialDataContainer.HasData)
            return null;

        return DeserializeEltadorMaterialData(materialDataContainer.Data, materialDataContainer.Version, logger);
    }

    public static EltadorMaterialData CreateFromNativeMaterial(ArchicadMaterialParameter material)
    {
        // The emissive color is copied as-is even when it does not qualify for emission; in that
        // case GetEmissiveStrength returns 0. Roughness is 1 - Shine / 100, so Shine 25 gives 0.75
        // and Shine 100 gives 0.
        return new EltadorMaterialData
        {
            Type = MaterialType.PBR,
            DoubleSided = false,
            ImageFade = 1.0,
            BumpAmount = 3.0,
            NormalMapIntensity = 1.0,
            BumpMapKind = BumpMapKind.Undefined,
            EmissiveColor = material.EmissionRgb.ToDvec3(),
            EmissiveStrength = GetEmissiveStrength(material),
            Roughness = 1.0 - material.Shine / 100.0,
            Metallic = 0.0,
            TintColor = material.GetTintColor(),
            IndexOfRefraction = 1.5,
            IsSolidGlass = false,
            WaterColor = MaterialKeywordConstants.WaterMaterial.WaterColor.ToArchicadExplicitColor(),
            OverrideWindSettings = false,
            WindIntensity = MaterialConstants.WindSettingsFallback.Intensity,
            WindDirectionAngle = MaterialConstants.WindSettingsFallback.DirectionAngle,
            WaveHeight = MaterialKeywordConstants.WaterMaterial.WaveHeight,
            WaveScale = MaterialKeywordConstants.WaterMaterial.WaveScale,
            CausticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity,
            GrassHeight = MaterialKeywordConstants.GrassStrawSettings.Height,
            GrassHeightVariation = MaterialKeywordConstants.GrassStrawSettings.HeightVariation
        };
    }

    private static double GetEmissiveStrength(this ArchicadMaterialParameter material)
    {
        if (!material.EmissionRgb.ColorQualifiesForEmission())
            return 0.0;

        // Scales the attenuation by 50, so an EmissionAtt of 2 gives a strength of 100.
        return material.EmissionAtt * 50.0;
    }

    private static string SerializeToString(this EltadorMaterialData materialData)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        var serializer = JsonSerializer.CreateDefault();
        // Builds a JObject tree first and then writes that tree with the default serializer
        // settings.
        var jObject = JObject.FromObject(materialData);
        serializer.Serialize(jsonWriter, jObject);
        return stringWriter.ToString();
    }

    private static EltadorMaterialData DeserializeEltadorMaterialData(string data, short version, ILogger logger)
    {
        var deserializedOr = DeserializeFromString(data, logger);

        // Unreadable or empty text yields a fresh EltadorMaterialData with type defaults rather
        // than null, and that object skips the version updates.
        if (deserializedOr == null)
            return new EltadorMaterialData();

        deserializedOr = ApplyUpdates(deserializedOr, version);

        return deserializedOr;
    }

    [return: MaybeNull]
    private static EltadorMaterialData DeserializeFromString(string textData, ILogger logger)
    {
        // Stays null when the text holds no JSON token, because Deserialize then returns null and
        // the ?. short-circuits.
        EltadorMaterialData deserialized = null;

        try
        {
            using var stringReader = new StringReader(textData);
            using var jsonReader = new JsonTextReader(stringReader);
            var serializer = JsonSerializer.CreateDefault();
            deserialized = ((JObject) serializer.Deserialize(jsonReader)!)?.ToObject<EltadorMaterialData>();
        }
        catch (JsonException ex)
        {
            logger.LogException(ex);
        }

        return deserialized;
    }

    [return: NotNull]
    private static EltadorMaterialData PreprocessForSerialization(EltadorMaterialData materialData)
    {
        materialData.TintColor ??= ArchicadExplicitColor.Fallback;
        materialData.EmissiveColor ??= ArchicadExplicitColor.Fallback;
        materialData.WaterColor ??= ArchicadExplicitColor.Fallback;
        return materialData;
    }

    private static EltadorMaterialData ApplyUpdates(EltadorMaterialData deserialized, short version)
    {
        // For stored version 1, Updaters[1] sets the flag and moves the version to 2, and the loop
        // ends. Stored versions of 2 or more change nothing. Any version below 2 without a
        // registered updater throws KeyNotFoundException, and every updater's ToVersion must
        // exceed its FromVersion or the loop never ends.
        while (version < CurrentContainerVersion)
        {
            var updater = Updaters[version];
            updater.Update.Invoke(deserialized);
            version = updater.ToVersion;
        }

        return deserialized;
    }
}
