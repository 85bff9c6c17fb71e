/*
 * Converts a Revit UV pair into a GlmSharp vec2, narrowing each double to float.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace MaterialConversion
{
    public static class UVExtensions
    {
        public static vec2 ToVec2(this UV uv)
        {
         return new vec2((float)uv.U, (float)uv.V);
        }
    }
}
