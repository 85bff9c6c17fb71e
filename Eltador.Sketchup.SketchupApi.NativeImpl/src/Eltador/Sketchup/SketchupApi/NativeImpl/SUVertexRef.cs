/*
 * Wraps a native vertex handle as a single pointer-sized value.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUVertexRef
    {
        public IntPtr Handle { get; set; }
    }
}
