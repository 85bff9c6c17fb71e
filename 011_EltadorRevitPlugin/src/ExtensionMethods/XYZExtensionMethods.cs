/*
 * Converts a Revit XYZ point or vector into a GlmSharp dvec3, component by component.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class XYZExtensionMethods
    {
        public static dvec3 ToGlm(this XYZ xyz)
        {
            return new dvec3(xyz.X, xyz.Y, xyz.Z);
        }
    }
}
