/*
 * Converts a Revit UV to a GlmSharp double vector, with U as x and V as y.
 */
using Autodesk.Revit.DB;

using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Textures
{
    public static class UVExtensions
    {
        public static dvec2 ToGlm(this UV uv)
        {
            return new dvec2(uv.U, uv.V);
        }
    }
}
