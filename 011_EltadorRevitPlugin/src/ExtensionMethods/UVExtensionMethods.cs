/*
 * Converts a Revit UV pair to a GlmSharp dvec2, mapping U to x and V to y.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class UVExtensionMethods
    {
        public static dvec2 ToGlm(this UV uv)
        {
            return new dvec2(uv.U, uv.V);
        }
    }
}
