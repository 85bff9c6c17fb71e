/*
 * Read-only GPU description laid out for marshalling, with fixed-size inline string buffers and
 * feature flags.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    [Serializable]
    public readonly struct GpuInformation
    {
        /// <summary>
        /// ByValTStr embeds the string inline as a fixed 256-character buffer, so longer text does
        /// not fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public readonly string Model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public readonly string Vendor;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public readonly string DriverVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public readonly string GpuType;

        public readonly UInt64 VRamInBytes;

        public readonly GpuFeatureFlags SupportedFeatureFlags;
    }
}
