/*
 * Bit flags for optional GPU features held in 16 bits; combine with bitwise OR.
 */
using System;

namespace Eltador.RendererApi
{
    [Flags]
    public enum GpuFeatureFlags : UInt16
    {
        NONE = 0,
        HARDWARE_RAYTRACING = 1,
        DLSS = 2
    }
}
