using GlmSharp;
using Tuple = System.Tuple;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    internal static class NativeTransformation
    {
        public static dmat4 ToGlm(in SUTransformation m)
        {
            // Every element is divided by V33 to normalise the matrix; V33 = 2 and V00 = 4 give 2.
            // A zero V33 gives infinities or NaN.
            var s = m.V33;
            // Weird but this is how to retrieve it from the native api.
            return new dmat4(m.V00 / s, m.V10 / s, m.V20 / s, m.V30 / s, m.V01 / s, m.V11 / s, m.V21 / s, m.V31 / s, m.V02 / s, m.V12 / s, m.V22 / s, m.V32 / s, m.V03 / s, m.V13 / s, m.V23 / s, 1.0);
        }
    }
}
