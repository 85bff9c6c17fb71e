/*
 * Sequential mirror of the native component behavior struct filled by
 * SUComponentDefinitionGetBehavior; each bool is marshaled as one byte.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUComponentBehavior
    {
        public Int32 SnapToBehavior;

        [MarshalAs(UnmanagedType.I1)]
        public bool ComponentCutsOpening;

        [MarshalAs(UnmanagedType.I1)]
        public bool AlwaysFaceCamera;

        [MarshalAs(UnmanagedType.I1)]
        public bool ShadowsFaceSun;

        public Int64 NoScaleMask;
    }
}
