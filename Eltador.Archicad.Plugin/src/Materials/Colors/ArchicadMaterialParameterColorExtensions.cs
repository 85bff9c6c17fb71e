/*
 * Picks the emission and tint colors for a material, falling back to MaterialConstants values when
 * the material's own color does not qualify.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Cad.Materials;
using Eltador.Materials;

namespace Eltador.Archicad.Plugin.Materials.Colors;

public static class ArchicadMaterialParameterColorExtensions
{
    public static ExplicitColor GetValidEmissiveColor(this ArchicadMaterialData material)
    {
            // Emission uses EmissionRgb only when ArchicadApiColorUtils.ColorQualifiesForEmission
            // accepts its three channels; otherwise it uses EmissiveColorFallback.
            return
                ArchicadApiColorUtils.ColorQualifiesForEmission(material.EmissionRgb.Red, material.EmissionRgb.Green, material.EmissionRgb.Blue)
                    ? material.EmissionRgb.ToDvec3()
                    : MaterialConstants.EmissiveColorFallback;
    }

    public static ExplicitColor GetTintColor(this ArchicadMaterialData material)
    {
        // The surface color is used only when 1.0 - TranspPc is below TransparencyThreshold, which
        // means the more transparent materials.
        return
            1.0 - material.TranspPc < ArchicadMaterialParameterDefaults.TransparencyThreshold
                ? material.SurfaceRgb.ToDvec3()
                : MaterialConstants.TintColorFallback;
    }
}
