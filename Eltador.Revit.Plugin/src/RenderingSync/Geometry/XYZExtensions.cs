/*
 * Copies a Revit XYZ into a GlmSharp double vector, unscaled.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public static class XYZExtensions
    {
        public static dvec3 ToGlm(this XYZ xyz) => new(xyz.X, xyz.Y, xyz.Z);
    }
}
