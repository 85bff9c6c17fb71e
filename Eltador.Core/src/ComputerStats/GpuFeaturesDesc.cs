/*
 * Turns a GPU feature bit set into two flags, one for hardware ray tracing and one for DLSS; the
 * default of no flags leaves both false.
 */
namespace Eltador.ComputerStats
{
    using Eltador.RendererApi;

    public class GpuFeaturesDesc
    {
        public bool IsHardwareRaytracingSupported { get; private set; }
        public bool IsDlssSpported { get; private set; }

        public GpuFeaturesDesc(GpuFeatureFlags gpuFeatureFlags = GpuFeatureFlags.NONE)
        {
            // Each flag is tested by masking its own bit, so other bits in the set have no effect.
            IsHardwareRaytracingSupported = (gpuFeatureFlags & GpuFeatureFlags.HARDWARE_RAYTRACING) != 0;
            IsDlssSpported = (gpuFeatureFlags & GpuFeatureFlags.DLSS) != 0;
        }
    }
}
