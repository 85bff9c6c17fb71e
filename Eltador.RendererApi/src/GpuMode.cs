/*
 * Lists GPU vendor and platform modes, plus AUTO_DETECT and UNKNOWN.
 */
namespace Eltador.RendererApi
{
    public enum GpuMode
    {
        AMD,
        AMD_MAC,
        NVIDIA,
        INTEL,
        INTEL_MAC,
        M1_MAC,
        WEB,
        AUTO_DETECT,
        UNKNOWN
    }
}
