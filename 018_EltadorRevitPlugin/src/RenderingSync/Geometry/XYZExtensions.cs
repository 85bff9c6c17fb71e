/*
 * Copies a Revit XYZ point into a GlmSharp double vector, unchanged.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public static class XYZExtensions
    {
        public static dvec3 ToGlm(this XYZ xyz)
        {
            return new dvec3(xyz.X, xyz.Y, xyz.Z);
        }
    }
}
