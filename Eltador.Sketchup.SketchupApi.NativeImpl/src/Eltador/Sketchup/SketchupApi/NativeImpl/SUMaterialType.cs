/*
 * Material kinds returned by SUMaterialGetType, numbered to match native values.
 */
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public enum SUMaterialType
    {
        COLORED = 0,
        TEXTURED = 1,
        COLORIZED_TEXTURE = 2
    }
}
