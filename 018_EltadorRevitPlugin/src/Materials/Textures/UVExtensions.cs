/*
 * Copies a Revit UV pair into a GlmSharp dvec2 unchanged, with U going to x and V to y.
 */
using Autodesk.Revit.DB;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Textures;

public static class UVExtensions
{
    public static dvec2 ToGlm(this UV uv)
    {
        return new dvec2(
            uv.U,
            uv.V);
    }
}
