/*
 * Replaces the PerObjectColor placeholder in a material's colour settings with a concrete colour.
 * It also reads a material's albedo or water colour and builds a MaterialPreview from it. Each
 * material subtype has its own private rewrite that runs the albedo and, where present,
 * transparency helpers. Those helpers return the very same instance when nothing refers to
 * PerObjectColor, and the material rewrites compare by reference so that an untouched material is
 * returned as is instead of copied. Every public dispatcher throws ArgumentOutOfRangeException for
 * a subtype it does not list; only GetAlbedo accepts null.
 */
using System;
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Materials;

public static partial class MaterialExtensions
{
    /// <summary>
    /// Dispatches on the runtime type to the matching private overload. A null material matches no
    /// type pattern, falls to the discard arm and throws.
    /// </summary>
    public static Material WithObjectColor(this Material material, dvec3 objectColor) =>
        material switch
        {
            CarpetMaterial typed => typed.WithObjectColor(objectColor),
            ClearcoatMaterial typed => typed.WithObjectColor(objectColor),
            DefaultMaterial typed => typed.WithObjectColor(objectColor),
            SelfIlluminatedMaterial typed => typed.WithObjectColor(objectColor),
            FoliageMaterial typed => typed.WithObjectColor(objectColor),
            GrassMaterial typed => typed.WithObjectColor(objectColor),
            WaterMaterial typed => typed.WithObjectColor(objectColor),
            GlassMaterial typed => typed.WithObjectColor(objectColor),
            _ => throw new ArgumentOutOfRangeException(nameof(material))
        };

    /// <summary>
    /// Only the albedo can carry a per-object colour here; Height, Reflection and Straw are copied
    /// over unchanged.
    /// </summary>
    private static CarpetMaterial WithObjectColor(this CarpetMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        // A reference comparison works because the albedo helper returns its input object whenever
        // there is nothing to substitute.
        if (!ReferenceEquals(albedo, material.Albedo))
        {
            return new CarpetMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Reflection = material.Reflection,
                Straw = material.Straw
            };
        }

        return material;
    }

    /// <summary>
    /// Same scheme as the carpet overload, without Straw: a new instance is built only when the
    /// albedo was rewritten.
    /// </summary>
    private static ClearcoatMaterial WithObjectColor(this ClearcoatMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        if (!ReferenceEquals(albedo, material.Albedo))
        {
            return new ClearcoatMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Reflection = material.Reflection
            };
        }

        return material;
    }
    
    /// <summary>
    /// Both albedo and transparency may hold a per-object colour, so both are resolved before
    /// deciding whether to copy.
    /// </summary>
    private static DefaultMaterial WithObjectColor(this DefaultMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        var transparency = material.Transparency.WithObjectColor(objectColor);
        // One changed part is enough to rebuild. For example, an explicit albedo with a per-object
        // frosted-glass tint keeps the old albedo object and gets the new transparency object.
        if (!ReferenceEquals(albedo, material.Albedo) || !ReferenceEquals(transparency, material.Transparency))
        {
            return new DefaultMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Transparency = transparency,
                Reflection = material.Reflection
            };
        }

        return material;
    }

    /// <summary>
    /// Transparency and Illumination are passed through untouched; only the albedo is checked for
    /// the placeholder.
    /// </summary>
    private static SelfIlluminatedMaterial WithObjectColor(this SelfIlluminatedMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        if (!ReferenceEquals(albedo, material.Albedo))
        {
            return new SelfIlluminatedMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Transparency = material.Transparency,
                Reflection = material.Reflection,
                Illumination = material.Illumination,
            };
        }

        return material;
    }

    /// <summary>
    /// Unlike the default material, the transparency here is copied as is and never resolved.
    /// </summary>
    private static FoliageMaterial WithObjectColor(this FoliageMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        if (!ReferenceEquals(albedo, material.Albedo))
        {
            return new FoliageMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Transparency = material.Transparency,
                Reflection = material.Reflection
            };
        }

        return material;
    }

    /// <summary>
    /// Albedo-only resolution, with Straw carried across like the carpet overload.
    /// </summary>
    private static GrassMaterial WithObjectColor(this GrassMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        if (!ReferenceEquals(albedo, material.Albedo))
        {
            return new GrassMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Reflection = material.Reflection,
                Straw = material.Straw
            };
        }

        return material;
    }

    /// <summary>
    /// Water has no albedo, so the placeholder is looked for directly in WaterColor.
    /// </summary>
    private static WaterMaterial WithObjectColor(this WaterMaterial material, dvec3 objectColor)
    {
        // Wave, caustics and wind override settings are copied by reference into the new instance;
        // only WaterColor changes.
        if (material.WaterColor is PerObjectColor)
        {
            return new WaterMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                CausticsIntensity = material.CausticsIntensity,
                WaterColor = objectColor,
                WaveHeight = material.WaveHeight,
                WaveScale = material.WaveScale,
                WindSettingsOverrides = material.WindSettingsOverrides,
            };
        }

        return material;
    }
    
    /// <summary>
    /// Resolves each albedo kind. A coloured texture is rebuilt when either its Color or its
    /// TintColor is per-object; each slot keeps its value when it is an ExplicitColor and otherwise
    /// takes objectColor. For example, an explicit Color with a per-object tint keeps the Color and
    /// gets objectColor as the tint. Other albedo kinds come back as the same instance.
    /// </summary>
    private static AlbedoSettings WithObjectColor(this AlbedoSettings albedo, dvec3 objectColor)
        => albedo switch
        {
            ColorAlbedoSettings {Color: PerObjectColor} => new ColorAlbedoSettings
            {
                Color = objectColor
            },
            ColoredTextureAlbedoSettings x when x.Color is PerObjectColor || x.TintColor is PerObjectColor =>
                new ColoredTextureAlbedoSettings
                {
                    Color = x.Color as ExplicitColor ?? objectColor,
                    ImageFade = x.ImageFade,
                    Texture = x.Texture,
                    TintColor = x.TintColor as ExplicitColor ?? objectColor,
                },
            TextureAlbedoSettings {TintColor: PerObjectColor} x => new TextureAlbedoSettings
            {
                Texture = x.Texture,
                TintColor = objectColor
            },
            _ => albedo
        };
    
    /// <summary>
    /// Only alpha-based transparency has a tint to resolve; any other kind is returned unchanged.
    /// </summary>
    private static TransparencySettings WithObjectColor(this TransparencySettings transparency, dvec3 objectColor)
        => transparency is AlphaTransparencySettings t
            ? t.WithObjectColor(objectColor)
            : transparency;

    /// <summary>
    /// Returns the same instance when its tint is not per-object, so callers can detect a change
    /// with ReferenceEquals.
    /// </summary>
    private static AlphaTransparencySettings WithObjectColor(this AlphaTransparencySettings transparency,
        dvec3 objectColor)
    {
        // The derived cases must come before the general one at the end. That case matches any
        // instance with a per-object tint, so reaching it first would turn a frosted-glass or
        // texture setting into a plain AlphaTransparencySettings.
        switch (transparency)
        {
            // Rebuilds with the Opacity, RefractiveIndex and tint set here.
            case FrostedGlassTransparencySettings {TintColor: PerObjectColor}:
                return new FrostedGlassTransparencySettings
                {
                    Opacity = transparency.Opacity,
                    RefractiveIndex = transparency.RefractiveIndex,
                    TintColor = objectColor
                };
            case TransparencyTextureTransparencySettings {TintColor: PerObjectColor} t:
                return new TransparencyTextureTransparencySettings
                {
                    Opacity = t.Opacity,
                    RefractiveIndex = t.RefractiveIndex,
                    TintColor = objectColor,
                    TransparencyTexture = t.TransparencyTexture
                };
            // Catches a plain AlphaTransparencySettings, or any other subtype not matched above,
            // whose tint is per-object.
            case {TintColor: PerObjectColor}:
                return new AlphaTransparencySettings
                {
                    Opacity = transparency.Opacity,
                    RefractiveIndex = transparency.RefractiveIndex,
                    TintColor = objectColor
                };
            // Reached when the tint is explicit (or otherwise not per-object): nothing to replace.
            default:
                return transparency;
        }
    }

    /// <summary>
    /// Resolves both albedo and transparency, and copies only when at least one of them was
    /// rewritten.
    /// </summary>
    private static GlassMaterial WithObjectColor(this GlassMaterial material, dvec3 objectColor)
    {
        var albedo = material.Albedo.WithObjectColor(objectColor);
        var transparency = material.Transparency.WithObjectColor(objectColor);
        if (!ReferenceEquals(albedo, material.Albedo) || !ReferenceEquals(transparency, material.Transparency))
        {
            return new GlassMaterial
            {
                Name = material.Name,
                PersistentId = material.PersistentId,
                Albedo = albedo,
                Height = material.Height,
                Transparency = transparency,
                Reflection = material.Reflection
            };
        }

        return material;
    }

    /// <summary>
    /// Returns the colour source before any substitution. For water this is WaterColor itself; for
    /// the others it comes from the albedo, so it can be null for a texture-only albedo.
    /// </summary>
    public static ColorSource GetAlbedoColor(this Material material)
        => material switch
        {
            CarpetMaterial typed => typed.Albedo.GetColorFrom(),
            ClearcoatMaterial typed => typed.Albedo.GetColorFrom(),
            DefaultMaterial typed => typed.Albedo.GetColorFrom(),
            SelfIlluminatedMaterial typed => typed.Albedo.GetColorFrom(),
            FoliageMaterial typed => typed.Albedo.GetColorFrom(),
            GrassMaterial typed => typed.Albedo.GetColorFrom(),
            WaterMaterial typed => typed.WaterColor,
            GlassMaterial typed => typed.Albedo.GetColorFrom(),
            _ => throw new ArgumentOutOfRangeException(nameof(material))
        };

    /// <summary>
    /// A null albedo and a texture-only albedo both yield null. An unlisted albedo subtype throws
    /// instead.
    /// </summary>
    private static ColorSource GetColorFrom(this AlbedoSettings albedo)
        => albedo switch
        {
            null => null,
            ColorAlbedoSettings typed => typed.Color,
            ColoredTextureAlbedoSettings typed => typed.Color,
            TextureAlbedoSettings => null,
            _ => throw new ArgumentOutOfRangeException(nameof(albedo))
        };

    /// <summary>
    /// Combines the type classification with the albedo colour. Both calls throw for unlisted
    /// material subtypes.
    /// </summary>
    public static MaterialPreview CreatePreview(this Material material)
    {
        var materialType = material.GetMaterialType();

        // dvec3.Ones, with every component 1, is passed as the default to the explicit-colour
        // conversion.
        var color = material.GetAlbedoColor().ToExplicitOrDefault(dvec3.Ones);

        return new()
        {
            MaterialType = materialType,
            Color = color
        };
    }

    /// <summary>
    /// Maps each listed subtype to its MaterialType value. A null or unlisted material reaches the
    /// discard arm and throws.
    /// </summary>
    private static MaterialType GetMaterialType(this Material material)
        => material switch
        {
            DefaultMaterial => MaterialType.Default,
            GrassMaterial => MaterialType.Grass,
            WaterMaterial => MaterialType.Water,
            FoliageMaterial => MaterialType.Foliage,
            CarpetMaterial => MaterialType.Carpet,
            ClearcoatMaterial => MaterialType.Clearcoat,
            SelfIlluminatedMaterial => MaterialType.SelfIlluminated,
            GlassMaterial => MaterialType.Glass,
            _ => throw new ArgumentOutOfRangeException(nameof(material))
        };

    /// <summary>
    /// Unlike the other dispatchers, a null material returns null here rather than throwing. Water
    /// also returns null, since it has no albedo.
    /// </summary>
    public static AlbedoSettings GetAlbedo(this Material material)
        => material switch
        {
            DefaultMaterial clearcoat => clearcoat.Albedo,
            CarpetMaterial clearcoat => clearcoat.Albedo,
            ClearcoatMaterial clearcoat => clearcoat.Albedo,
            GrassMaterial clearcoat => clearcoat.Albedo,
            SelfIlluminatedMaterial clearcoat => clearcoat.Albedo,
            FoliageMaterial clearcoat => clearcoat.Albedo,
            WaterMaterial => null,
            GlassMaterial clearcoat => clearcoat.Albedo,
            null => null,
            _ => throw new ArgumentOutOfRangeException(nameof(material))
        };
}
