/*
 * Supplies the default values used when a material parameter is missing: scalar and color
 * fallbacks, two scale factors, wind settings, and properties that build fresh roughness,
 * reflection, material and preview objects. FallbackReflectionSettings is built from
 * FallbackRoughnessSettings and the scalar constants, and CreateFallbackMaterial combines it with
 * a gray albedo, so changing one constant changes every object built from it. The fallback
 * material and its preview share the same private gray color.
 */
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Materials;

public static class MaterialConstants
{
    public const double OpacityFallback = 1.0;

    // This is done in shader presets
    public static readonly dvec3 AlbedoColorFallback = dvec3.Ones;

    public static readonly dvec3 TintColorFallback = dvec3.Ones;
    public static readonly dvec3 EmissiveColorFallback = dvec3.Ones;
    public const double EmissiveStrengthFallback = 5000d;
    public const double RoughnessFallback = 0.9;
    public const double SpecularFallback = 0.5;
    public const double ImageFadeFallback = 1.0;
    public const double MetallicFallback = 0.0;
    public const double IndexOfRefractionFallback = 1.50;
    public const double BumpAmountFallback = 3.0;
    public const double NormalMapIntensityFallback = 1.0;
    public const double TextureBrightnessFallback = 1.0;

    public const SlotSource TextureSlotFallback = SlotSource.Default;

    /// <summary>
    /// The identity mapping, used when a stored texture has no transformation.
    /// </summary>
    public static Transformation TextureTransformationFallback => new ExplicitTransformation { Transformation = dmat3.Identity };

    public const double BumpAmountScale = 10.0;
    public const double NormalIntensityScale = 2.0;

    public static readonly WindSettings WindSettingsFallback = new()
    {
        DirectionAngle = 0.0,
        Intensity = 0.1
    };

    /// <summary>
    /// Static readonly fields are initialized in textual order, so WindSettingsFallback must stay
    /// declared above this line; if it were moved below, this initializer would read a null
    /// reference.
    /// </summary>
    public static readonly dvec2 WindDirectionFallback = WaterParamsHelper.ConvertWindIntensityAndAngleToDirection(WindSettingsFallback.Intensity, WindSettingsFallback.DirectionAngle);

    private static readonly dvec3 FallbackColor = new(0.8, 0.8, 0.8);

    /// <summary>
    /// Each access builds a new object, so changing one returned instance does not affect any other
    /// caller.
    /// </summary>
    public static PlainRoughnessSettings FallbackRoughnessSettings
    {
        get
        {
            return new PlainRoughnessSettings
            {
                Roughness = RoughnessFallback
            };
        }
    }

    public static FullReflectionSettings FallbackReflectionSettings
    {
        get
        {
            return new()
            {
                Roughness = FallbackRoughnessSettings,
                Specular = SpecularFallback,
                Metallic = MetallicFallback
            };
        }
    }

    /// <summary>
    /// With "Brick" the name becomes "Brick (Fallback Material)"; with null or an empty string it
    /// is just "Fallback Material". The PersistentId is the same for every fallback material.
    /// </summary>
    public static DefaultMaterial CreateFallbackMaterial(string originalName)
    {
        var material = new DefaultMaterial
        {
            Name = string.IsNullOrEmpty(originalName) ? "Fallback Material" : $"{originalName} (Fallback Material)",
            PersistentId = ["Eltador Fallback Material"],
            // Other parameters are handled by the serializer (Currently only color of albedo and specular)
            Albedo = new ColorAlbedoSettings
            {
                Color = FallbackColor
            },
            Reflection = FallbackReflectionSettings
        };

        return material;
    }

    /// <summary>
    /// Uses the same FallbackColor as the fallback material's albedo, so the preview and the
    /// material match.
    /// </summary>
    public static MaterialPreview FallbackMaterialPreview
    {
        get
        {
            return new()
            {
                MaterialType = MaterialType.Default,
                Color = FallbackColor
            };
        }
    }
}
