/*
 * Queries GPU information and supported GPU feature flags directly from the native API, without an
 * instance handle or HandleResult reporting. The static query works with any native API object,
 * and the instance method forwards to it with the stored one.
 */
namespace Eltador.RendererApi
{
    public class EltadorHardwareApi : IEltadorHardwareApi
    {
        private readonly IEltadorApiNative _api;

        internal EltadorHardwareApi(IEltadorApiNative api)
        {
            _api = api;
        }

        public static EltadorResult GetGpuInformation(IEltadorApiNative api, out GpuInformation[] gpuInformation, out uint primaryGpu)
        {
            // The native call fills a fixed buffer of eight entries and reports how many it used.
            // Only that many are copied out, so two returned entries give an array of length 2.
            const int maxGpuCount = 8;
            GpuInformation[] theGpuInformation = new GpuInformation[maxGpuCount];
            EltadorResult result = api.Eltador_QueryGPUInformation(maxGpuCount, theGpuInformation, out uint numberOfReturnedStructs, out primaryGpu);
            if (result == EltadorResult.SUCCESS)
            {
                gpuInformation = new GpuInformation[numberOfReturnedStructs];
                System.Array.Copy(theGpuInformation, gpuInformation, numberOfReturnedStructs);
                return result;
            }
            else
            {
                // On failure gpuInformation is null, and primaryGpu holds whatever the native call
                // wrote.
                gpuInformation = null;
                return result;
            }
        }

        public EltadorResult GetGpuInformation(out GpuInformation[] gpuInformation, out uint primaryGpu)
        {
            return GetGpuInformation(_api, out gpuInformation, out primaryGpu);
        }

        public EltadorResult GetSupportedGPUFeatureFlags(out GpuFeatureFlags gpuFeatureFlags)
        {
            return _api.Eltador_GetSupportedGPUFeatureFlags(out gpuFeatureFlags);
        }
    }
}
