/*
 * Converts a Revit Color channel by channel through ColorUnitConverter.RgbSingleToLinearSingle
 * into a double vector of red, green and blue.
 */
using Autodesk.Revit.DB;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Colors
{
    public static class ColorExtensions
    {
        public static dvec3 ToDvec3(this Color color)
        {
            return new dvec3(ColorUnitConverter.RgbSingleToLinearSingle(color.Red), ColorUnitConverter.RgbSingleToLinearSingle(color.Green), ColorUnitConverter.RgbSingleToLinearSingle(color.Blue));
        }

    }
}
