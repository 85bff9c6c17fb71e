/*
 * Reports whether a CAD material's albedo is a colored texture with ImageFade exactly 1.0. Every
 * type that has an albedo is checked the same way. Water and null give false, and an unknown type
 * throws.
 */
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public static class MaterialExtensions
{
    public static bool HasImageFadeOfOne(this Eltador.Cad.Materials.Material material) =>
        material switch
        {
            CarpetMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            DefaultMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            FoliageMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            GrassMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            SelfIlluminatedMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            ClearcoatMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            GlassMaterial mat => HasImageFadeOfOne(mat.Albedo as ColoredTextureAlbedoSettings),
            WaterMaterial mat => false,
            null => false,
            _ => throw new ArgumentOutOfRangeException(nameof(material))
        };

    /// <summary>
    /// Other albedo kinds, texture-only among them, fail the cast and give false. The comparison is
    /// exact, so 0.9999 is false.
    /// </summary>
    private static bool HasImageFadeOfOne(ColoredTextureAlbedoSettings settings) => settings != null && settings.ImageFade == 1.0;
}
