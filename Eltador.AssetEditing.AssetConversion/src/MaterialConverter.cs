/*
 * Maps materials between the exchangeable material format and the glTF material record, in both
 * directions. ToGltf and ToExchangeableMaterial copy scalar properties as they are and pass nested
 * values through local mappers that keep null as null. Shared static mappers handle the enums. On
 * the glTF side the enums are stored as ints: material type and bump map type go through the
 * renderer's EltadorMaterialType and BumpMapKind and are then cast, while grass texture type uses
 * fixed numbers. A round trip can lose information, such as SELF_ILLUMINATED or color components
 * past the third.
 */
using Eltador.AssetEditing.Gltf;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Materials;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.AssetEditing.AssetConversion;

public static class MaterialConverter
{
    /// <summary>
    /// Opacity is not assigned to a property of its own here; it is written as the fourth component
    /// of AlbedoColor.
    /// </summary>
    public static GltfMaterial ToGltf(ExchangeableMaterial exchangeableMaterial)
    {
        GltfGrassParams? MapGrassParams(ExchangeableGrassParameters? grassParams)
        {
            if (grassParams == null)
            {
                return null;
            }

            // The grass texture type becomes its number through the overload that takes the
            // exchangeable enum.
            return new GltfGrassParams
            {
                GrassTextureType = MapExchangeableGrassTextureType(grassParams.GrassTextureType),
                GrassHeight = grassParams.GrassHeight,
                GrassHeightVariation = grassParams.GrassHeightVariation
            };
        }

        GltfWaterParams? MapWaterParams(ExchangeableWaterParameters? waterParams)
        {
            if (waterParams == null)
            {
                return null;
            }

            // A missing wind direction becomes a two-element zero array rather than null.
            return new GltfWaterParams
            {
                WaterColor = MapColor(waterParams.WaterColor),
                CausticsIntensity = waterParams.CausticsIntensity,
                OverrideWindSettings = waterParams.OverrideWindSettings,
                WindDirection = waterParams.WindDirection ?? new float[2],
                WaveHeight = waterParams.WaveHeight,
                WaveScale = waterParams.WaveScale
            };
        }

        GltfMaterialTexture? MapTexture(ExchangeableMaterialTexture? texture)
        {
            if (texture == null)
            {
                return null;
            }

            // The texture file goes through the constructor, and a missing transformation becomes
            // the 3x3 identity matrix flattened by GlmSharp.
            return new GltfMaterialTexture(texture.File)
            {
                Transformation = texture.Transformation ?? mat3.Identity.ToArray(),
                IsInverted = texture.IsInverted,
                Brightness = texture.Brightness
            };
        }

        // Builds RGBA from the first three components and the opacity, so [0.8, 0.2, 0.1] with
        // opacity 0.5 gives [0.8, 0.2, 0.1, 0.5]. A null or shorter array still yields black with
        // that opacity, so AlbedoColor is never null, and components past the third are dropped.
        float[] MapAlbedoColor(float[]? color, float opacity)
        {
            if (color == null || color.Length < 3)
            {
                return [0, 0, 0, opacity];
            }

            return [color[0], color[1], color[2], opacity];
        }

        // Unlike the albedo mapper, a null or short array gives null here. A valid array gets
        // alpha fixed at 1, so [1, 0, 0] becomes [1, 0, 0, 1].
        float[]? MapColor(float[]? color)
        {
            if (color == null || color.Length < 3)
            {
                return null;
            }
            return [color[0], color[1], color[2], 1];
        }

        // EmissiveColor is copied as it is, without the alpha that MapColor adds to the tint and
        // water colors; the reverse direction trims it to three components.
        return new GltfMaterial
        {
            Name = exchangeableMaterial.Name,
            Type = MapExchangeableMaterialTypeToNumeric(exchangeableMaterial.Type),
            DoubleSided = exchangeableMaterial.DoubleSided,
            AlbedoColor = MapAlbedoColor(exchangeableMaterial.DiffuseColor, exchangeableMaterial.Opacity),
            AlbedoTexture = MapTexture(exchangeableMaterial.DiffuseTexture),
            ImageFade = exchangeableMaterial.ImageFade,
            MaskTexture = MapTexture(exchangeableMaterial.MaskTexture),
            TintColor = MapColor(exchangeableMaterial.TintColor),
            IsSolidGlass = exchangeableMaterial.IsSolidGlass,
            EmissiveColor = exchangeableMaterial.EmissiveColor,
            EmissiveStrength = exchangeableMaterial.EmissiveStrength,
            BumpTexture = MapTexture(exchangeableMaterial.BumpTexture),
            BumpMapType = MapExchangeableBumpMapTypeToNumeric(exchangeableMaterial.BumpMapType),
            BumpAmount = exchangeableMaterial.BumpAmount,
            Roughness = exchangeableMaterial.Roughness,
            RoughnessTexture = MapTexture(exchangeableMaterial.RoughnessTexture),
            Metallic = exchangeableMaterial.Metallic,
            Specular = exchangeableMaterial.Specular,
            RefractiveIndex = exchangeableMaterial.Refraction,
            GrassParams = MapGrassParams(exchangeableMaterial.GrassParameters),
            WaterParams = MapWaterParams(exchangeableMaterial.WaterParameters)
        };
    }

    /// <summary>
    /// Opacity is read from its own property and not from the fourth component of AlbedoColor,
    /// because MapColor drops that component.
    /// </summary>
    public static ExchangeableMaterial ToExchangeableMaterial(GltfMaterial gltfMaterial)
    {
        ExchangeableGrassParameters? MapGrassParams(GltfGrassParams? grassParams)
        {
            if (grassParams == null)
            {
                return null;
            }

            return new ExchangeableGrassParameters
            {
                GrassTextureType = MapExchangeableGrassTextureType(grassParams.GrassTextureType),
                GrassHeight = grassParams.GrassHeight,
                GrassHeightVariation = grassParams.GrassHeightVariation
            };
        }

        ExchangeableWaterParameters? MapWaterParams(GltfWaterParams? waterParams)
        {
            if (waterParams == null)
            {
                return null;
            }

            return new ExchangeableWaterParameters
            {
                WaterColor = MapColor(waterParams.WaterColor),
                CausticsIntensity = waterParams.CausticsIntensity,
                OverrideWindSettings = waterParams.OverrideWindSettings,
                WindDirection = waterParams.WindDirection ?? new float[2],
                WaveHeight = waterParams.WaveHeight,
                WaveScale = waterParams.WaveScale
            };
        }

        ExchangeableMaterialTexture? MapTexture(GltfMaterialTexture? texture)
        {
            if (texture == null)
            {
                return null;
            }

            // Transformation is copied as it is, so a null stays null here, whereas ToGltf fills
            // in the identity matrix.
            return new ExchangeableMaterialTexture
            {
                File = texture.Filename,
                Transformation = texture.Transformation,
                IsInverted = texture.IsInverted,
                Brightness = texture.Brightness
            };
        }

        // Keeps only the first three components, so [1, 0, 0, 1] becomes [1, 0, 0]. A null array
        // or one with fewer than three components gives null.
        float[]? MapColor(float[]? color)
        {
            if (color == null || color.Length < 3)
            {
                return null;
            }
            return [.. color.Take(3)];
        }

        return new ExchangeableMaterial
        {
            Name = gltfMaterial.Name,
            Type = MapNumericToMaterialType(gltfMaterial.Type),
            DoubleSided = gltfMaterial.DoubleSided,
            DiffuseColor = MapColor(gltfMaterial.AlbedoColor),
            DiffuseTexture = MapTexture(gltfMaterial.AlbedoTexture),
            ImageFade = gltfMaterial.ImageFade,
            Opacity = gltfMaterial.Opacity,
            MaskTexture = MapTexture(gltfMaterial.MaskTexture),
            TintColor = MapColor(gltfMaterial.TintColor),
            IsSolidGlass = gltfMaterial.IsSolidGlass,
            EmissiveColor = MapColor(gltfMaterial.EmissiveColor),
            EmissiveStrength = gltfMaterial.EmissiveStrength,
            BumpTexture = MapTexture(gltfMaterial.BumpTexture),
            BumpMapType = MapBumpMapType(gltfMaterial.BumpMapType),
            BumpAmount = gltfMaterial.BumpAmount,
            Roughness = gltfMaterial.Roughness,
            RoughnessTexture = MapTexture(gltfMaterial.RoughnessTexture),
            Metallic = gltfMaterial.Metallic,
            Specular = gltfMaterial.Specular,
            Refraction = gltfMaterial.RefractiveIndex,
            GrassParameters = MapGrassParams(gltfMaterial.GrassParams),
            WaterParameters = MapWaterParams(gltfMaterial.WaterParams)
        };
    }

    /// <summary>
    /// An exchangeable type without a listed match falls to the default value of
    /// EltadorMaterialType.
    /// </summary>
    public static EltadorMaterialType MapExchangeableMaterialType(ExchangeableMaterialType type)
    {
        return type switch
        {
            ExchangeableMaterialType.DEFAULT => EltadorMaterialType.DEFAULT,
            ExchangeableMaterialType.FOLIAGE => EltadorMaterialType.FOLIAGE,
            ExchangeableMaterialType.GRASS => EltadorMaterialType.GRASS,
            ExchangeableMaterialType.WATER => EltadorMaterialType.WATER,
            ExchangeableMaterialType.CLEARCOAT => EltadorMaterialType.CLEARCOAT,
            _ => default
        };
    }

    /// <summary>
    /// The int stored on the glTF side is the underlying value of the renderer enum, not of the
    /// exchangeable one.
    /// </summary>
    private static int MapExchangeableMaterialTypeToNumeric(ExchangeableMaterialType type)
    {
        return (int)MapExchangeableMaterialType(type);
    }

    public static ExchangeableMaterialType MapEltadorMaterialType(EltadorMaterialType type)
    {
        // SELF_ILLUMINATED has no exchangeable counterpart and becomes DEFAULT, so it does not
        // survive a round trip.
        return type switch
        {
            EltadorMaterialType.DEFAULT or EltadorMaterialType.SELF_ILLUMINATED => ExchangeableMaterialType.DEFAULT,
            EltadorMaterialType.FOLIAGE => ExchangeableMaterialType.FOLIAGE,
            EltadorMaterialType.GRASS => ExchangeableMaterialType.GRASS,
            EltadorMaterialType.WATER => ExchangeableMaterialType.WATER,
            EltadorMaterialType.CLEARCOAT => ExchangeableMaterialType.CLEARCOAT,
            _ => default
        };
    }

    /// <summary>
    /// Any int is cast to the renderer enum. A number that names no member reaches the default arm
    /// and yields the exchangeable enum's default.
    /// </summary>
    private static ExchangeableMaterialType MapNumericToMaterialType(int type)
    {
        return MapEltadorMaterialType((EltadorMaterialType)type);
    }

    /// <summary>
    /// The glTF side stores the grass texture type as 0 or 1, and only CARPET gives 1.
    /// </summary>
    private static int MapExchangeableGrassTextureType(ExchangeableGrassTextureType type)
    {
        return type switch
        {
            ExchangeableGrassTextureType.CARPET => 1,
            _ => 0, // ExchangeableGrassTextureType.GRASS is the default
        };
    }

    /// <summary>
    /// This is the reverse of the overload above and is chosen by parameter type: 1 gives CARPET,
    /// and every other number, including out-of-range ones, gives GRASS.
    /// </summary>
    private static ExchangeableGrassTextureType MapExchangeableGrassTextureType(int type)
    {
        return type switch
        {
            1 => ExchangeableGrassTextureType.CARPET,
            _ => ExchangeableGrassTextureType.GRASS, // GrassTextureType.GRASS is the default
        };
    }

    /// <summary>
    /// Any BumpMapKind other than the three listed gives UNDEFINED.
    /// </summary>
    public static ExchangeableBumpMapKind MapBumpMapKind(BumpMapKind type)
    {
        return type switch
        {
            BumpMapKind.BUMP => ExchangeableBumpMapKind.HEIGHT_MAP,
            BumpMapKind.NORMAL => ExchangeableBumpMapKind.NORMAL_MAP,
            BumpMapKind.DISPLACEMENT => ExchangeableBumpMapKind.DISPLACEMENT_MAP,
            _ => ExchangeableBumpMapKind.UNDEFINED,
        };
    }

    public static BumpMapKind MapExchangeableBumpMapType(ExchangeableBumpMapKind type)
    {
        return type switch
        {
            ExchangeableBumpMapKind.HEIGHT_MAP => BumpMapKind.BUMP,
            ExchangeableBumpMapKind.NORMAL_MAP => BumpMapKind.NORMAL,
            ExchangeableBumpMapKind.DISPLACEMENT_MAP => BumpMapKind.DISPLACEMENT,
            _ => BumpMapKind.UNDEFINED,
        };
    }

    /// <summary>
    /// This direction casts BumpMapKind, while MapBumpMapType reads back the fixed numbers 1 to 3.
    /// The round trip therefore holds only while BUMP, NORMAL and DISPLACEMENT keep those
    /// underlying values.
    /// </summary>
    private static int MapExchangeableBumpMapTypeToNumeric(ExchangeableBumpMapKind type)
    {
        return (int)MapExchangeableBumpMapType(type);
    }

    /// <summary>
    /// Numbers other than 1, 2 and 3, such as 0 or a negative value, become UNDEFINED.
    /// </summary>
    private static ExchangeableBumpMapKind MapBumpMapType(int type)
    {
        return type switch
        {
            1 => ExchangeableBumpMapKind.HEIGHT_MAP,
            2 => ExchangeableBumpMapKind.NORMAL_MAP,
            3 => ExchangeableBumpMapKind.DISPLACEMENT_MAP,
            _ => ExchangeableBumpMapKind.UNDEFINED,
        };
    }
}
