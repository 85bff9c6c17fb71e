/*
 * Converts a Revit color to a GlmSharp double vector by passing each byte channel through
 * ColorUnitConverter.RgbSingleToLinearSingle, keeping red, green, blue order.
 */
using Autodesk.Revit.DB;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Colors;

public static class ColorExtensions
{
    public static dvec3 ToDvec3(this Color color)
    {
        return new (
            (double)ColorUnitConverter.RgbSingleToLinearSingle(color.Red),
            (double)ColorUnitConverter.RgbSingleToLinearSingle(color.Green),
            (double)ColorUnitConverter.RgbSingleToLinearSingle(color.Blue));
    }
}
