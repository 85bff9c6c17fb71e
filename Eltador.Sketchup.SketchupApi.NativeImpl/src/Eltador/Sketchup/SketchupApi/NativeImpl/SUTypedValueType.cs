/*
 * Type tags returned by SUTypedValueGetType; ToObject handles only EMPTY, INT32, DOUBLE, BOOL,
 * TIME and VECTOR3D.
 */
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public enum SUTypedValueType
    {
        EMPTY = 0,
        BYTE = 1,
        SHORT = 2,
        INT32 = 3,
        FLOAT = 4,
        DOUBLE = 5,
        BOOL = 6,
        COLOR = 7,
        TIME = 8,
        STRING = 9,
        VECTOR3D = 10,
        ARRAY = 11
    }
}
