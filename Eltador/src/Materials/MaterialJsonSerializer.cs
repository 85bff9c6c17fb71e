using GlmSharp;
using Newtonsoft.Json.Linq;

using Eltador.Cad.Materials;

namespace Eltador.Materials;

public abstract class MaterialJsonSerializer
{
    /// <summary>
    ///     The current version for version numbers within the serialized JSON container.
    /// </summary>
    private const int CurrentVersionNumber = 2;

    /// <summary>
    ///     Serializes the provided <see cref="Material" /> into a convenient JSON container representation.
    /// </summary>
    /// <param name="material">The material object.</param>
    /// <returns>The JSON container with the serialized material.</returns>
    protected internal static JObject Serialize(Material material) =>
        new()
        {
            { "Version", CurrentVersionNumber },
            { "Material", ToJObject(material) }
        };

    /// <summary>
    ///     Deserializes the provided JSON container into its corresponding <see cref="Material" />.
    /// </summary>
    /// <param name="jsonContainer">The JSON container representing a <see cref="Material" />.</param>
    /// <returns>The deserialized material object.</returns>
    protected internal static Material Deserialize(JObject jsonContainer)
    {
        // The version is required. A document without it is rejected before any material content
        // is read.
        int? version = jsonContainer["Version"]?.ToObject<int>();
        if (version is null)
        {
            throw new InvalidOperationException("Unable to retrieve the JSON container for the material version.");
        }

        // The material body is required as well. A missing "Material" key throws instead of
        // producing an empty material.
        JToken jMaterial = jsonContainer["Material"]!;
        if (jMaterial is null)
        {
            throw new InvalidOperationException("Unable to retrieve the JSON container for the material.");
        }

        return ToMaterial(jMaterial, version.Value);
    }

    /// <summary>
    ///     Serializes the <see cref="Material" /> into the JSON representation.
    ///     This method effectively translates an object representation into an IO representation for convenient IO
    ///     handling.
    /// </summary>
    /// <param name="material">The material object.</param>
    /// <returns>The JSON object with the serialized material.</returns>
    private static JObject ToJObject(Material material)
    {
        // PersistentId is written through its string enumeration as a JSON array. ToMaterial reads
        // it back as a string array.
        JObject jsonMaterial = new()
        {
            ["Name"] = material.Name,
            ["PersistentId"] = new JArray(material.PersistentId.Cast<object>().ToArray())
        };

        // Which type does the material have?
        AddType(ref jsonMaterial, material);

        // Each material type writes only the settings that its reader in ToMaterial looks for. A
        // material type without a case throws, so adding a type needs a case here, in AddType and
        // in ToMaterial.
        switch (material)
        {
            case DefaultMaterial defaultMaterial:
            {
                Add(ref jsonMaterial, defaultMaterial.Albedo);
                Add(ref jsonMaterial, defaultMaterial.Height);
                Add(ref jsonMaterial, defaultMaterial.Reflection);
                Add(ref jsonMaterial, defaultMaterial.Transparency);
                break;
            }
            case GrassMaterial grassMaterial:
            {
                Add(ref jsonMaterial, grassMaterial.Albedo);
                Add(ref jsonMaterial, grassMaterial.Height);
                Add(ref jsonMaterial, grassMaterial.Reflection);
                Add(ref jsonMaterial, grassMaterial.Straw);
                break;
            }
            case WaterMaterial waterMaterial:
            {
                // Water uses its own key names and has no albedo, height or reflection. Its reader
                // falls back to the water keyword constants for any of these values that are
                // missing.
                Add(ref jsonMaterial, waterMaterial.WaterColor, "WaterColor");
                Add(ref jsonMaterial, waterMaterial.WindSettingsOverrides);
                jsonMaterial.Add("WaveHeight", waterMaterial.WaveHeight);
                jsonMaterial.Add("WaveScale", waterMaterial.WaveScale);
                jsonMaterial.Add("CausticsIntensity", waterMaterial.CausticsIntensity);
                break;
            }
            case FoliageMaterial foliageMaterial:
            {
                Add(ref jsonMaterial, foliageMaterial.Albedo);
                Add(ref jsonMaterial, foliageMaterial.Height);
                Add(ref jsonMaterial, foliageMaterial.Reflection);
                Add(ref jsonMaterial, foliageMaterial.Transparency);
                break;
            }
            case ClearcoatMaterial clearcoatMaterial:
            {
                Add(ref jsonMaterial, clearcoatMaterial.Albedo);
                Add(ref jsonMaterial, clearcoatMaterial.Height);
                Add(ref jsonMaterial, clearcoatMaterial.Reflection);
                break;
            }
            case CarpetMaterial carpetMaterial:
            {
                Add(ref jsonMaterial, carpetMaterial.Albedo);
                Add(ref jsonMaterial, carpetMaterial.Height);
                Add(ref jsonMaterial, carpetMaterial.Reflection);
                Add(ref jsonMaterial, carpetMaterial.Straw);
                break;
            }
            case SelfIlluminatedMaterial selfIlluminatedMaterial:
            {
                Add(ref jsonMaterial, selfIlluminatedMaterial.Albedo);
                Add(ref jsonMaterial, selfIlluminatedMaterial.Height);
                Add(ref jsonMaterial, selfIlluminatedMaterial.Reflection);
                Add(ref jsonMaterial, selfIlluminatedMaterial.Transparency);
                Add(ref jsonMaterial, selfIlluminatedMaterial.Illumination);
                break;
            }
            case GlassMaterial glassMaterial:
            {
                Add(ref jsonMaterial, glassMaterial.Albedo);
                Add(ref jsonMaterial, glassMaterial.Height);
                Add(ref jsonMaterial, glassMaterial.Reflection);
                Add(ref jsonMaterial, glassMaterial.Transparency);
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        return jsonMaterial;
    }

    /// <summary>
    ///     Adds the type representation of the provided material to the JSON material container.
    /// </summary>
    /// <param name="jsonMaterial">The JSON material container to inherit the material type.</param>
    /// <param name="material">The material with the type to be inherited.</param>
    private static void AddType(ref JObject jsonMaterial, Material material)
    {
        // This switch writes both type keys and must list the same material types as the switch in
        // ToJObject(Material). A material type with no case here gets no type keys, and ToMaterial
        // then can't recognise it.
        switch (material)
        {
            case DefaultMaterial:
            {
                jsonMaterial.Add("Type", "DefaultMaterial");
                jsonMaterial.Add("TypeV2", "DefaultMaterial");
                break;
            }
            case GrassMaterial:
            {
                jsonMaterial.Add("Type", "GrassMaterial");
                jsonMaterial.Add("TypeV2", "GrassMaterial");
                break;
            }
            case WaterMaterial:
            {
                jsonMaterial.Add("Type", "WaterMaterial");
                jsonMaterial.Add("TypeV2", "WaterMaterial");
                break;
            }
            case FoliageMaterial:
            {
                jsonMaterial.Add("Type", "FoliageMaterial");
                jsonMaterial.Add("TypeV2", "FoliageMaterial");
                break;
            }
            case ClearcoatMaterial:
            {
                jsonMaterial.Add("Type", "ClearcoatMaterial");
                jsonMaterial.Add("TypeV2", "ClearcoatMaterial");
                break;
            }
            case CarpetMaterial:
            {
                jsonMaterial.Add("Type", "CarpetMaterial");
                jsonMaterial.Add("TypeV2", "CarpetMaterial");
                break;
            }
            case SelfIlluminatedMaterial:
            {
                jsonMaterial.Add("Type", "SelfIlluminatedMaterial");
                jsonMaterial.Add("TypeV2", "SelfIlluminatedMaterial");
                break;
            }
            case GlassMaterial:
            {
                // Glass is written as "DefaultMaterial" under the legacy "Type" key, so a reader
                // that only knows version 1 opens it as a default material. "TypeV2" keeps the
                // real type. Both keys are written for every material so that either reader can
                // find one.
                jsonMaterial.Add("Type", "DefaultMaterial");
                jsonMaterial.Add("TypeV2", "GlassMaterial");
                break;
            }
        }
    }

    /// <summary>
    ///     Transforms the JSON representation of a material into a <see cref="Material" />.
    ///     This method effectively translates an IO representation into an object representation.
    /// </summary>
    /// <param name="jMaterial">The JSON material to be transformed.</param>
    /// <param name="version">
    ///     The version of the JSON representation of the material to be translated. Relevant for
    ///     backward compatibility.
    /// </param>
    /// <returns>The transformed <see cref="Material" /> object.</returns>
    private static Material? ToMaterial(JToken jMaterial, int version)
    {
        // Only version 1 reads the legacy "Type" key and versions 2 and above read "TypeV2". A
        // version of 0 or below throws, and a missing or non-string type key gives a null material
        // type.
        string? materialType = version switch
        {
            < 2 and 1 => jMaterial["Type"]?.ToObject<string>(),
            >= 2 => jMaterial["TypeV2"]?.ToObject<string>(),
            _ => throw new ArgumentOutOfRangeException(nameof(version), version, null)
        };

        // The type string picks which reader is used for each setting. Default and Clearcoat read
        // reflection as FullReflectionSettings, including Metallic. Grass, Foliage, Carpet,
        // SelfIlluminated and Glass read it as BasicReflectionSettings, which drops any Metallic
        // value in the JSON. An unknown type string yields a null material.
        Material? material = materialType switch
        {
            "DefaultMaterial" => new DefaultMaterial
            {
                Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                Height = ToHeightSettings(jMaterial["Height"]),
                Reflection = ToFullReflectionSettings(jMaterial["Reflection"]),
                Transparency = ToTransparencySettings(jMaterial["Transparency"]),
            },
            "GrassMaterial" =>
                new GrassMaterial
                {
                    Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                    Height = ToHeightSettings(jMaterial["Height"]),
                    Reflection = ToBasicReflectionSettings(jMaterial["Reflection"]),
                    Straw = ToStrawSettings(jMaterial["Straw"])
                },
            "WaterMaterial" => new WaterMaterial
            {
                CausticsIntensity = jMaterial["CausticsIntensity"]?.ToObject<double>() ??
                                    MaterialKeywordConstants.WaterMaterial.CausticsIntensity,
                WaterColor = ToColorSource(jMaterial["WaterColor"]) ??
                             MaterialKeywordConstants.WaterMaterial.WaterColor,
                WaveHeight = jMaterial["WaveHeight"]?.ToObject<double>() ??
                             MaterialKeywordConstants.WaterMaterial.WaveHeight,
                WaveScale = jMaterial["WaveScale"]?.ToObject<double>() ??
                            MaterialKeywordConstants.WaterMaterial.WaveScale,
                WindSettingsOverrides = ToWindSettings(jMaterial["WindSettingsOverrides"]),
            },
            "FoliageMaterial" => new FoliageMaterial
            {
                Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                Height = ToHeightSettings(jMaterial["Height"]),
                Reflection = ToBasicReflectionSettings(jMaterial["Reflection"]),
                Transparency = ToMaskTextureTransparencySettings(jMaterial["Transparency"])
            },
            "ClearcoatMaterial" => new ClearcoatMaterial
            {
                Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                Height = ToHeightSettings(jMaterial["Height"]),
                Reflection = ToFullReflectionSettings(jMaterial["Reflection"]),
            },
            "CarpetMaterial" =>
                new CarpetMaterial
                {
                    Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                    Height = ToHeightSettings(jMaterial["Height"]),
                    Reflection = ToBasicReflectionSettings(jMaterial["Reflection"]),
                    Straw = ToStrawSettings(jMaterial["Straw"])
                },
            "SelfIlluminatedMaterial" => new SelfIlluminatedMaterial
            {
                Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                Height = ToHeightSettings(jMaterial["Height"]),
                Reflection = ToBasicReflectionSettings(jMaterial["Reflection"]),
                Transparency = ToMaskTextureTransparencySettings(jMaterial["Transparency"]),
                Illumination = ToEmissiveSettings(jMaterial["Illumination"])
            },
            "GlassMaterial" =>
                new GlassMaterial
                {
                    Albedo = ToAlbedoSettings(jMaterial["Albedo"]),
                    Height = ToHeightSettings(jMaterial["Height"]),
                    Reflection = ToBasicReflectionSettings(jMaterial["Reflection"]),
                    Transparency = ToAlphaTransparencySettings(jMaterial["Transparency"])
                },
            _ => null
        };

        // Name and PersistentId are common to every material type, so they are applied after the
        // type-specific object is built. They are skipped when the type is unknown. A missing
        // PersistentId becomes an empty array, never null.
        if (material is not null)
        {
            material.Name = jMaterial["Name"]?.ToObject<string?>();
            material.PersistentId = jMaterial["PersistentId"]?.ToObject<string[]>() ?? Array.Empty<string>();
        }

        return material;
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="AlbedoSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="albedoSettings">The <see cref="AlbedoSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, AlbedoSettings? albedoSettings)
    {
        // A null setting writes no key at all. On reading, the missing key gives null, or a
        // fallback colour for albedo.
        if (albedoSettings is null)
        {
            return;
        }

        JObject jsonAlbedoSettings = new();
        // ColoredTextureAlbedoSettings is checked before TextureAlbedoSettings. Each case writes
        // its own type tag, and the reader depends on that tag to rebuild the right type.
        switch (albedoSettings)
        {
            case ColorAlbedoSettings colorAlbedoSettings:
            {
                jsonAlbedoSettings.Add("Type", "ColorAlbedoSettings");
                Add(ref jsonAlbedoSettings, colorAlbedoSettings.Color, "Color");
                break;
            }
            case ColoredTextureAlbedoSettings coloredTextureAlbedoSettings:
            {
                jsonAlbedoSettings.Add("Type", "ColoredTextureAlbedoSettings");
                Add(ref jsonAlbedoSettings, coloredTextureAlbedoSettings.Color, "Color");
                Add(ref jsonAlbedoSettings, coloredTextureAlbedoSettings.TintColor, "TintColor");
                jsonAlbedoSettings.Add("ImageFade", coloredTextureAlbedoSettings.ImageFade);
                jsonAlbedoSettings.Add("Texture", ToJObject(coloredTextureAlbedoSettings.Texture));
                break;
            }
            case TextureAlbedoSettings textureAlbedoSettings:
            {
                jsonAlbedoSettings.Add("Type", "TextureAlbedoSettings");
                jsonAlbedoSettings.Add("Texture", ToJObject(textureAlbedoSettings.Texture));
                Add(ref jsonAlbedoSettings, textureAlbedoSettings.TintColor, "TintColor");
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException(nameof(albedoSettings));
            }
        }

        jObject.Add("Albedo", jsonAlbedoSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of an albedo into an <see cref="AlbedoSettings" />.
    /// </summary>
    /// <param name="jAlbedo">The JSON object to be translated into the <see cref="AlbedoSettings" />.</param>
    /// <returns>The transformed <see cref="AlbedoSettings" /> object.</returns>
    private static AlbedoSettings? ToAlbedoSettings(JToken? jAlbedo)
    {
        // A missing Albedo block is not treated as "no albedo". It becomes a plain colour albedo
        // using the albedo fallback colour. An albedo block with an unknown type tag still yields
        // null.
        if (jAlbedo == null)
        {
            return new ColorAlbedoSettings
            {
                Color = new ExplicitColor
                {
                    Color = MaterialConstants.AlbedoColorFallback
                }
            };
        }

        string? albedoSettingsType = jAlbedo["Type"]?.ToObject<string>();
        return albedoSettingsType switch
        {
            "ColorAlbedoSettings" => new ColorAlbedoSettings
            {
                Color = ToColorSource(jAlbedo["Color"]) ?? MaterialConstants.AlbedoColorFallback
            },
            "ColoredTextureAlbedoSettings" => new ColoredTextureAlbedoSettings
            {
                Color = ToColorSource(jAlbedo["Color"]) ?? MaterialConstants.AlbedoColorFallback,
                ImageFade = jAlbedo["ImageFade"]?.ToObject<double>() ?? 1,
                Texture = ToTexture(jAlbedo["Texture"])!,
                TintColor = ToColorSource(jAlbedo["TintColor"]) ?? MaterialConstants.AlbedoColorFallback
            },
            "TextureAlbedoSettings" => new TextureAlbedoSettings
            {
                Texture = ToTexture(jAlbedo["Texture"])!,
                TintColor = ToColorSource(jAlbedo["TintColor"]) ?? MaterialConstants.TintColorFallback
            },
            _ => null
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="HeightSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="heightSettings">The <see cref="HeightSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, HeightSettings? heightSettings)
    {
        if (heightSettings is null)
        {
            return;
        }

        JObject jsonHeightSettings = new();
        switch (heightSettings)
        {
            case BumpHeightSettings bumpHeightSettings:
            {
                jsonHeightSettings.Add("Type", "BumpHeightSettings");
                jsonHeightSettings.Add("Amount", bumpHeightSettings.Amount);
                jsonHeightSettings.Add("BumpTexture", ToJObject(bumpHeightSettings.BumpTexture));
                break;
            }
            case DisplacementHeightSettings displacementHeightSettings:
            {
                jsonHeightSettings.Add("Type", "DisplacementHeightSettings");
                jsonHeightSettings.Add("Amount", displacementHeightSettings.Amount);
                jsonHeightSettings.Add("DisplacementTexture",
                    ToJObject(displacementHeightSettings.DisplacementTexture));
                break;
            }
            case NormalHeightSettings normalHeightSettings:
            {
                jsonHeightSettings.Add("Type", "NormalHeightSettings");
                jsonHeightSettings.Add("Intensity", normalHeightSettings.Intensity);
                jsonHeightSettings.Add("NormalTexture", ToJObject(normalHeightSettings.NormalTexture));
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException(nameof(heightSettings));
            }
        }

        jObject.Add("Height", jsonHeightSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of a height into a <see cref="HeightSettings" />.
    /// </summary>
    /// <param name="jHeightSettings">The JSON object to be translated into the <see cref="HeightSettings" />.</param>
    /// <returns>The transformed <see cref="HeightSettings" /> object.</returns>
    private static HeightSettings? ToHeightSettings(JToken? jHeightSettings)
    {
        if (jHeightSettings is null)
        {
            return null;
        }

        string? heightSettingsType = jHeightSettings["Type"]?.ToObject<string>();
        return heightSettingsType switch
        {
            "BumpHeightSettings" => new BumpHeightSettings
            {
                Amount = jHeightSettings["Amount"]?.ToObject<double>() ?? 3,
                BumpTexture = ToImageTexture(jHeightSettings["BumpTexture"])
            },
            "DisplacementHeightSettings" => new DisplacementHeightSettings
            {
                Amount = jHeightSettings["Amount"]?.ToObject<double>() ?? 3,
                DisplacementTexture = ToImageTexture(jHeightSettings["DisplacementTexture"])
            },
            "NormalHeightSettings" => new NormalHeightSettings
            {
                Intensity = jHeightSettings["Intensity"]?.ToObject<double>() ?? 1,
                NormalTexture = ToImageTexture(jHeightSettings["NormalTexture"])
            },
            _ => null
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="BasicReflectionSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="reflectionSettings">The <see cref="BasicReflectionSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, BasicReflectionSettings? reflectionSettings)
    {
        if (reflectionSettings is null)
        {
            return;
        }

        // Basic reflection never writes Metallic. A FullReflectionSettings reaching this overload
        // would lose that value, and the exact static type chosen at the call site decides which
        // overload runs.
        JObject jsonReflectionSettings = new()
        {
            { "Type", "BasicReflectionSettings" },
            { "Roughness", ToJObject(reflectionSettings.Roughness) },
            { "Specular", reflectionSettings.Specular }
        };

        jObject.Add("Reflection", jsonReflectionSettings);
    }


    /// <summary>
    ///     Transforms the provided JSON representation of a basic reflection into a <see cref="BasicReflectionSettings" />.
    /// </summary>
    /// <param name="jBasicReflectionSettings">The JSON object to be translated into the <see cref="BasicReflectionSettings" />.</param>
    /// <returns>The transformed <see cref="BasicReflectionSettings" /> object.</returns>
    private static BasicReflectionSettings? ToBasicReflectionSettings(JToken? jBasicReflectionSettings)
    {
        if (jBasicReflectionSettings is null)
        {
            return null;
        }

        return new BasicReflectionSettings
        {
            Roughness = ToRoughnessSettings(jBasicReflectionSettings["Roughness"]) ??
                        MaterialConstants.FallbackRoughnessSettings,
            Specular = jBasicReflectionSettings["Specular"]?.ToObject<double>() ?? 0.5
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="FullReflectionSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="fullReflectionSettings">The <see cref="FullReflectionSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, FullReflectionSettings? fullReflectionSettings)
    {
        if (fullReflectionSettings is null)
        {
            return;
        }

        JObject jsonReflectionSettings = new()
        {
            { "Type", "FullReflectionSettings" },
            { "Roughness", ToJObject(fullReflectionSettings.Roughness) },
            { "Specular", fullReflectionSettings.Specular },
            { "Metallic", fullReflectionSettings.Metallic }
        };

        jObject.Add("Reflection", jsonReflectionSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of a full reflection into a <see cref="FullReflectionSettings" />.
    /// </summary>
    /// <param name="jFullReflectionSettings">The JSON object to be translated into the <see cref="FullReflectionSettings" />.</param>
    /// <returns>The transformed <see cref="FullReflectionSettings" /> object.</returns>
    private static FullReflectionSettings? ToFullReflectionSettings(JToken? jFullReflectionSettings)
    {
        if (jFullReflectionSettings is null)
        {
            return null;
        }

        return new FullReflectionSettings
        {
            Roughness = ToRoughnessSettings(jFullReflectionSettings["Roughness"]) ??
                        MaterialConstants.FallbackRoughnessSettings,
            Specular = jFullReflectionSettings["Specular"]?.ToObject<double>() ?? 0.5,
            Metallic = jFullReflectionSettings["Metallic"]?.ToObject<double>() ?? 0
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="TransparencySettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="transparencySettings">The <see cref="TransparencySettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, TransparencySettings? transparencySettings)
    {
        if (transparencySettings is null)
        {
            return;
        }

        JObject jsonTransparencySettings = new();
        // Derived transparency types must be matched before AlphaTransparencySettings. If the
        // alpha case came first it would also catch FrostedGlass and TransparencyTexture settings,
        // and their type tag and texture would be lost.
        switch (transparencySettings)
        {
            case FrostedGlassTransparencySettings frostedGlassTransparencySettings:
            {
                jsonTransparencySettings.Add("Type", "FrostedGlassTransparencySettings");
                jsonTransparencySettings.Add("Opacity", frostedGlassTransparencySettings.Opacity);
                jsonTransparencySettings.Add("RefractiveIndex", frostedGlassTransparencySettings.RefractiveIndex);
                Add(ref jsonTransparencySettings, frostedGlassTransparencySettings.TintColor, "TintColor");
                break;
            }
            case TransparencyTextureTransparencySettings transparencyTextureTransparencySettings:
            {
                jsonTransparencySettings.Add("Type", "TransparencyTextureTransparencySettings");
                jsonTransparencySettings.Add("Opacity", transparencyTextureTransparencySettings.Opacity);
                jsonTransparencySettings.Add("RefractiveIndex",
                    transparencyTextureTransparencySettings.RefractiveIndex);
                Add(ref jsonTransparencySettings, transparencyTextureTransparencySettings.TintColor, "TintColor");
                jsonTransparencySettings.Add("TransparencyTexture",
                    ToJObject(transparencyTextureTransparencySettings.TransparencyTexture));
                break;
            }
            case AlphaTransparencySettings alphaTransparencySettings:
            {
                jsonTransparencySettings.Add("Type", "AlphaTransparencySettings");
                jsonTransparencySettings.Add("Opacity", alphaTransparencySettings.Opacity);
                jsonTransparencySettings.Add("RefractiveIndex", alphaTransparencySettings.RefractiveIndex);
                Add(ref jsonTransparencySettings, alphaTransparencySettings.TintColor, "TintColor");
                break;
            }
            case MaskTextureTransparencySettings maskTextureTransparencySettings:
            {
                jsonTransparencySettings.Add("Type", "MaskTextureTransparencySettings");
                jsonTransparencySettings.Add("MaskTexture", ToJObject(maskTextureTransparencySettings.MaskTexture));
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException(nameof(transparencySettings));
            }
        }

        jObject.Add("Transparency", jsonTransparencySettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of transparency into a <see cref="TransparencySettings" />.
    /// </summary>
    /// <param name="jTransparencySettings">The JSON object to be translated into the <see cref="TransparencySettings" />.</param>
    /// <returns>The transformed <see cref="TransparencySettings" /> object.</returns>
    private static TransparencySettings? ToTransparencySettings(JToken? jTransparencySettings)
    {
        if (jTransparencySettings is null)
        {
            return null;
        }

        string? transparencySettingsType = jTransparencySettings["Type"]?.ToObject<string>();
        // Any type tag other than "MaskTextureTransparencySettings" goes to the alpha reader. That
        // includes a missing tag, and in that case the alpha reader returns null because it
        // matches on the tag.
        TransparencySettings? transparencySettings = transparencySettingsType == "MaskTextureTransparencySettings"
            ? ToMaskTextureTransparencySettings(jTransparencySettings)
            : ToAlphaTransparencySettings(jTransparencySettings);

        return transparencySettings;
    }

    /// <summary>
    ///     Transforms the provided JSON representation of transparency into a <see cref="AlphaTransparencySettings" />.
    /// </summary>
    /// <param name="jTransparencySettings">The JSON object to be translated into the <see cref="AlphaTransparencySettings" />.</param>
    /// <returns>The transformed <see cref="AlphaTransparencySettings" /> object.</returns>
    private static AlphaTransparencySettings? ToAlphaTransparencySettings(JToken? jTransparencySettings)
    {
        if (jTransparencySettings is null)
        {
            return null;
        }

        string? alphaTransparencyType = jTransparencySettings["Type"]?.ToObject<string>();
        // FrostedGlass and TransparencyTexture settings are returned through an
        // AlphaTransparencySettings result, so they derive from it. Missing values fall back to
        // opacity 1, refractive index 1.5 and the tint fallback.
        return alphaTransparencyType switch
        {
            "AlphaTransparencySettings" => new AlphaTransparencySettings
            {
                Opacity = jTransparencySettings["Opacity"]?.ToObject<double>() ?? 1,
                RefractiveIndex = jTransparencySettings["RefractiveIndex"]?.ToObject<double>() ?? 1.5,
                TintColor = ToColorSource(jTransparencySettings["TintColor"]) ??
                            MaterialConstants.TintColorFallback
            },
            "FrostedGlassTransparencySettings" => new FrostedGlassTransparencySettings
            {
                Opacity = jTransparencySettings["Opacity"]?.ToObject<double>() ?? 1,
                RefractiveIndex = jTransparencySettings["RefractiveIndex"]?.ToObject<double>() ?? 1.5,
                TintColor = ToColorSource(jTransparencySettings["TintColor"]) ??
                            MaterialConstants.TintColorFallback
            },
            "TransparencyTextureTransparencySettings" => new TransparencyTextureTransparencySettings
            {
                Opacity = jTransparencySettings["Opacity"]?.ToObject<double>() ?? 1,
                RefractiveIndex = jTransparencySettings["RefractiveIndex"]?.ToObject<double>() ?? 1.5,
                TintColor = ToColorSource(jTransparencySettings["TintColor"]) ??
                            MaterialConstants.TintColorFallback,
                TransparencyTexture = ToImageTexture(jTransparencySettings["TransparencyTexture"])
            },
            _ => null
        };
    }

    /// <summary>
    ///     Transforms the provided JSON representation of transparency into a
    ///     <see cref="MaskTextureTransparencySettings" />.
    /// </summary>
    /// <param name="jTransparencySettings">
    ///     The JSON object to be translated into the
    ///     <see cref="MaskTextureTransparencySettings" />.
    /// </param>
    /// <returns>The transformed <see cref="MaskTextureTransparencySettings" /> object.</returns>
    private static MaskTextureTransparencySettings? ToMaskTextureTransparencySettings(
        JToken? jTransparencySettings) =>
        jTransparencySettings is null
            ? null
            : new MaskTextureTransparencySettings
            {
                MaskTexture = ToImageTexture(jTransparencySettings["MaskTexture"])
            };

    /// <summary>
    ///     Transforms the provided JSON representation of an image texture into a <see cref="ImageTexture" />.
    /// </summary>
    /// <param name="jTexture">The JSON object to be translated into the <see cref="ImageTexture" />.</param>
    /// <returns>The transformed <see cref="ImageTexture" /> object.</returns>
    private static ImageTexture ToImageTexture(JToken jTexture)
    {
        // Unlike most readers here, a missing texture is an error rather than a null result. Every
        // setting that owns a texture therefore needs its texture key present once its own block
        // exists.
        if (jTexture is null)
        {
            throw new ArgumentNullException(nameof(jTexture));
        }

        return new ImageTexture
        {
            Brightness = jTexture["Brightness"]?.ToObject<double>() ?? 1,
            ImageSource = ToTextureSource(jTexture["ImageSource"])!,
            IsInverted = jTexture["IsInverted"]?.ToObject<bool>() ?? false,
            Slot = jTexture["Slot"]?.ToObject<SlotSource>() ?? MaterialConstants.TextureSlotFallback,
            Transformation = ToTransformation(jTexture["Transformation"]) ??
                             MaterialConstants.TextureTransformationFallback
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="IlluminationSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="illuminationSettings">The <see cref="IlluminationSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, IlluminationSettings? illuminationSettings)
    {
        if (illuminationSettings is null)
        {
            return;
        }

        // Illumination has no type tag, because there is only one illumination settings type.
        JObject jsonEmissiveSettings = new()
        {
            { "Strength", illuminationSettings.Strength }
        };
        Add(ref jsonEmissiveSettings, illuminationSettings.Color, "Color");

        jObject.Add("Illumination", jsonEmissiveSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of an illumination into an <see cref="IlluminationSettings" />.
    /// </summary>
    /// <param name="jToken">The JSON object to be translated into the <see cref="IlluminationSettings" />.</param>
    /// <returns>The transformed <see cref="IlluminationSettings" /> object.</returns>
    private static IlluminationSettings? ToEmissiveSettings(JToken? jToken)
    {
        if (jToken is null)
        {
            return null;
        }

        return new IlluminationSettings
        {
            Color = ToExplicitColor(jToken["Color"], MaterialConstants.EmissiveColorFallback)!,
            Strength = jToken["Strength"]?.ToObject<double>() ?? 5000
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="WindSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="windSettings">The <see cref="WindSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, WindSettings? windSettings)
    {
        if (windSettings is null)
        {
            return;
        }

        // Wind overrides carry no type tag. When either value is missing on reading, it is taken
        // from the wind fallback.
        JObject jsonWindSettings = new()
        {
            { "Intensity", windSettings.Intensity },
            { "DirectionAngle", windSettings.DirectionAngle }
        };

        jObject.Add("WindSettingsOverrides", jsonWindSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of wind into a <see cref="WindSettings" />.
    /// </summary>
    /// <param name="jWindSettings">The JSON object to be translated into the <see cref="WindSettings" />.</param>
    /// <returns>The transformed <see cref="WindSettings" /> object.</returns>
    private static WindSettings? ToWindSettings(JToken? jWindSettings)
    {
        if (jWindSettings is null)
        {
            return null;
        }

        return new WindSettings
        {
            DirectionAngle = jWindSettings["DirectionAngle"]?.ToObject<double>() ??
                             MaterialConstants.WindSettingsFallback.DirectionAngle,
            Intensity =
                jWindSettings["Intensity"]?.ToObject<double>() ?? MaterialConstants.WindSettingsFallback.Intensity
        };
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="StrawSettings" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="strawSettings">The <see cref="StrawSettings" /> to be added to the container.</param>
    private static void Add(ref JObject jObject, StrawSettings? strawSettings)
    {
        if (strawSettings is null)
        {
            return;
        }

        // Straw settings carry no type tag. A missing height or variation falls back to the grass
        // straw constants for both grass and carpet materials.
        JObject jsonStrawSettings = new()
        {
            { "Height", strawSettings.Height },
            { "HeightVariation", strawSettings.HeightVariation }
        };

        jObject.Add("Straw", jsonStrawSettings);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of straw into a <see cref="StrawSettings" />.
    /// </summary>
    /// <param name="jStrawSettings">The JSON object to be translated into the <see cref="StrawSettings" />.</param>
    /// <returns>The transformed <see cref="StrawSettings" /> object.</returns>
    private static StrawSettings? ToStrawSettings(JToken? jStrawSettings)
    {
        if (jStrawSettings is null)
        {
            return null;
        }

        return new StrawSettings
        {
            Height = jStrawSettings["Height"]?.ToObject<double>() ??
                     MaterialKeywordConstants.GrassStrawSettings.Height,
            HeightVariation = jStrawSettings["HeightVariation"]?.ToObject<double>() ??
                              MaterialKeywordConstants.GrassStrawSettings.HeightVariation
        };
    }

    /// <summary>
    ///     Transforms the provided roughness settings into their JSON representation.
    /// </summary>
    /// <param name="roughness">The roughness settings to be transformed.</param>
    /// <returns>The transformed settings as a <see cref="JContainer" />.</returns>
    private static JToken ToJObject(RoughnessSettings roughness)
    {
        return roughness switch
        {
            PlainRoughnessSettings plainRoughnessSettings => new JObject
            {
                { "Type", "PlainRoughnessSettings" },
                { "Roughness", plainRoughnessSettings.Roughness }
            },
            TextureRoughnessSettings textureRoughnessSettings => new JObject
            {
                { "Type", "TextureRoughnessSettings" },
                { "RoughnessTexture", ToJObject(textureRoughnessSettings.RoughnessTexture) },
                { "Roughness", textureRoughnessSettings.RoughnessFallback }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(roughness))
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the roughnesssettings into its object representation.
    /// </summary>
    /// <param name="jRoughnessSettings">The JSON representation of the roughness settings.</param>
    /// <returns>The transformed object representation of the provided roughness.</returns>
    private static RoughnessSettings? ToRoughnessSettings(JToken? jRoughnessSettings)
    {
        if (jRoughnessSettings is null)
        {
            return null;
        }

        string? roughnessSettingsType = jRoughnessSettings["Type"]?.ToObject<string>();
        // Both roughness types store their number under "Roughness". For texture roughness it is
        // the fallback value, so the key name differs from the property. Plain roughness defaults
        // to 0.9, and texture roughness falls back to the keyword constant.
        return roughnessSettingsType switch
        {
            "PlainRoughnessSettings" => new PlainRoughnessSettings
            {
                Roughness = jRoughnessSettings["Roughness"]?.ToObject<double>() ?? 0.9,
            },
            "TextureRoughnessSettings" => new TextureRoughnessSettings
            {
                RoughnessTexture = ToImageTexture(jRoughnessSettings["RoughnessTexture"]),
                RoughnessFallback = jRoughnessSettings["Roughness"]?.ToObject<double>() ??
                                    MaterialKeywordConstants.PlainRoughnessSettings.Roughness
            },
            _ => null
        };
    }

    /// <summary>
    ///     Transforms the provided texture into its JSON representation.
    /// </summary>
    /// <param name="texture">The texture object to be transformed.</param>
    /// <returns>The transformed texture as a <see cref="JContainer" />.</returns>
    private static JToken ToJObject(Texture texture)
    {
        return texture switch
        {
            ImageTexture imageTexture => new JObject
            {
                { "Type", "ImageTexture" },
                { "ImageSource", ToJObject(imageTexture.ImageSource) },
                { "Brightness", imageTexture.Brightness },
                { "Slot", imageTexture.Slot.ToString() },
                { "Transformation", ToJObject(imageTexture.Transformation) },
                { "IsInverted", imageTexture.IsInverted }
            },
            VideoTexture videoTexture => new JObject
            {
                { "Type", "VideoTexture" },
                { "ThumbnailSource", ToJObject(videoTexture.ThumbnailSource) },
                { "VideoSource", ToJObject(videoTexture.VideoSource) },
                { "Brightness", videoTexture.Brightness },
                { "Slot", videoTexture.Slot.ToString() },
                { "Transformation", ToJObject(videoTexture.Transformation) },
                { "IsInverted", videoTexture.IsInverted }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(texture))
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the texture into its object representation.
    /// </summary>
    /// <param name="jTexture">The JSON representation of the texture.</param>
    /// <returns>The transformed object representation of the provided texture.</returns>
    private static Texture ToTexture(JToken? jTexture)
    {
        if (jTexture is null)
        {
            throw new ArgumentNullException(nameof(jTexture));
        }

        string? typeString = jTexture["Type"]?.ToObject<string>();
        // An unknown or missing texture type throws here instead of returning null. This differs
        // from the settings readers, which return null for unknown type tags.
        return (typeString switch
        {
            "ImageTexture" => ToImageTexture(jTexture),
            "VideoTexture" => new VideoTexture
            {
                Transformation = ToTransformation(jTexture["Transformation"]) ??
                                 MaterialConstants.TextureTransformationFallback,
                IsInverted = jTexture["IsInverted"]?.ToObject<bool>() ?? false,
                Slot = jTexture["Slot"]?.ToObject<SlotSource>() ?? MaterialConstants.TextureSlotFallback,
                Brightness = jTexture["Brightness"]?.ToObject<double>() ?? 1,
                ThumbnailSource = ToTextureSource(jTexture["ThumbnailSource"])!,
                VideoSource = ToFilepathTextureSource(jTexture["VideoSource"])!
            },
            _ => throw new ArgumentOutOfRangeException(nameof(jTexture))
        })!;
    }

    /// <summary>
    ///     Transforms the provided transformation into its JSON representation.
    /// </summary>
    /// <param name="transformation">The transformation object to be transformed.</param>
    /// <returns>The transformed transformation as a <see cref="JContainer" />.</returns>
    private static JToken ToJObject(Transformation transformation)
    {
        // An explicit transformation is stored as a flat array built from the matrix's
        // enumeration. ToMat3 feeds those values back in the same order, so the writer and the
        // reader must agree on that element order.
        return transformation switch
        {
            ExplicitTransformation explicitTransformation => new JObject
            {
                { "Type", "ExplicitTransformation" },
                { "Transformation", new JArray(explicitTransformation.Transformation) }
            },
            ImplicitTransformation => new JObject
            {
                { "Type", "ImplicitTransformation" }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(transformation))
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the transformation into its object representation.
    /// </summary>
    /// <param name="jTransformation">The JSON representation of the transformation.</param>
    /// <returns>The transformed object representation of the provided transformation.</returns>
    private static Transformation? ToTransformation(JToken? jTransformation)
    {
        if (jTransformation is null)
        {
            return null;
        }

        string? typeString = jTransformation["Type"]?.ToObject<string>();
        return typeString switch
        {
            "ExplicitTransformation" => new ExplicitTransformation
            {
                Transformation = ToMat3(jTransformation["Transformation"])
            },
            "ImplicitTransformation" => new ImplicitTransformation(),
            _ => null
        };
    }

    /// <summary>
    ///     Transforms the provided texture source into its JSON representation.
    /// </summary>
    /// <param name="textureSource">The texture source object to be transformed.</param>
    /// <returns>The transformed texture source as a <see cref="JContainer" />.</returns>
    private static JToken ToJObject(TextureSource textureSource)
    {
        return textureSource switch
        {
            FilepathTextureSource filepathTextureSource => new JObject
            {
                { "Type", "FilepathTextureSource" },
                { "Filepath", filepathTextureSource.Filepath }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(textureSource))
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the texture source into its object representation.
    /// </summary>
    /// <param name="jTextureSource">The JSON representation of the texture source.</param>
    /// <returns>The transformed object representation of the provided texture source.</returns>
    private static FilepathTextureSource? ToTextureSource(JToken? jTextureSource)
    {
        if (jTextureSource is null)
        {
            throw new ArgumentNullException(nameof(jTextureSource));
        }

        string? typeString = jTextureSource["Type"]?.ToObject<string>();
        // "FilepathTextureSource" is the only texture source type that can be read, and the writer
        // accepts only that type too. Any other tag throws.
        return typeString switch
        {
            "FilepathTextureSource" => ToFilepathTextureSource(jTextureSource),
            _ => throw new ArgumentOutOfRangeException(nameof(jTextureSource))
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the filepath texture source into its object representation.
    /// </summary>
    /// <param name="jTextureSource">The JSON representation of the filepath texture source.</param>
    /// <returns>The transformed object representation of the provided filepath texture source.</returns>
    private static FilepathTextureSource? ToFilepathTextureSource(JToken? jTextureSource)
    {
        if (jTextureSource is null)
        {
            throw new ArgumentNullException(nameof(jTextureSource));
        }

        string? filePath = jTextureSource["Filepath"]?.ToObject<string>();
        // A texture source without a Filepath is rejected outright rather than given a fallback,
        // since there is no default file to point at.
        if (filePath == null)
        {
            throw new InvalidOperationException(
                "Unable to retrieve the JSON container for the file path of a texture source.");
        }

        return new FilepathTextureSource
        {
            Filepath = filePath
        };
    }

    /// <summary>
    ///     Transforms the JSON representation of the 3-dimensional double matrix into its object
    ///     representation.
    /// </summary>
    /// <param name="jMat">The JSON representation of the 3-dimensional double matrix.</param>
    /// <returns>The transformed object representation of the provided 3-dimensional double matrix.</returns>
    private static dmat3 ToMat3(JToken? jMat)
    {
        // A missing or null Transformation array gives the identity matrix. When the array is
        // present it must hold at least nine values, which are passed to the constructor in index
        // order 0 to 8. A shorter array throws an index exception.
        double[]? tempMat = jMat?.ToObject<double[]?>();

        if (tempMat == null)
        {
            return dmat3.Identity;
        }

        return new dmat3(tempMat[0], tempMat[1], tempMat[2], tempMat[3], tempMat[4], tempMat[5], tempMat[6],
            tempMat[7], tempMat[8]);
    }

    /// <summary>
    ///     Adds a JSON representation of the provided <see cref="ColorSource" /> to the provided material
    ///     <see cref="JObject" />.
    /// </summary>
    /// <param name="jObject">The JSON container with the material for the addition of the settings.</param>
    /// <param name="colorSource">The <see cref="ColorSource" /> to be added to the container.</param>
    /// <param name="name">The name of the color source in the container.</param>
    private static void Add(ref JObject jObject, ColorSource colorSource, string name)
    {
        // The colour is stored under the caller's key name, such as "Color", "TintColor" or
        // "WaterColor". That lets the same writer serve every colour slot.
        JObject jsonColorSource = new();
        // ExplicitColor is the only colour source that can be written. Any other source throws, so
        // a material holding a per-object colour cannot be serialized.
        if (colorSource is ExplicitColor explicitColor)
        {
            jsonColorSource.Add("Type", "ExplicitColor");
            jsonColorSource.Add("Color", new JArray(explicitColor.Color));
        }
        else
        {
            throw new ArgumentOutOfRangeException(nameof(colorSource));
        }

        jObject.Add(name, jsonColorSource);
    }

    /// <summary>
    ///     Transforms the provided JSON representation of a color source into a <see cref="ColorSource" />.
    /// </summary>
    /// <param name="jColorSource">The JSON object to be translated into the <see cref="ColorSource" />.</param>
    /// <returns>The transformed <see cref="ColorSource" /> object.</returns>
    private static ColorSource? ToColorSource(JToken? jColorSource)
    {
        if (jColorSource is null)
        {
            return null;
        }

        string? colorSourceType = jColorSource["Type"]?.ToObject<string>();
        // An "ExplicitColor" without a Color value reads as zero (black), not as the caller's
        // fallback. The caller's fallback applies only when the whole block is missing or its tag
        // is unknown. "PerObjectColor" can be read, but the writer throws for every colour source
        // that is not ExplicitColor.
        return colorSourceType switch
        {
            "ExplicitColor" => ToExplicitColor(jColorSource, dvec3.Zero),
            "PerObjectColor" => new PerObjectColor(),
            _ => null
        };
    }

    /// <summary>
    ///     Transforms the provided JSON representation of an explicit color into an <see cref="ExplicitColor" />.
    /// </summary>
    /// <param name="jExplicitColor">The JSON object to be translated into the <see cref="ExplicitColor" />.</param>
    /// <param name="defaultColor">The default color in case the provided object is <c>null</c>.</param>
    /// <returns>The transformed <see cref="ExplicitColor" /> object.</returns>
    private static ExplicitColor ToExplicitColor(JToken? jExplicitColor, dvec3 defaultColor) =>
        new()
        {
            Color = jExplicitColor?["Color"]?.ToObject<dvec3?>() ?? defaultColor
        };
}
