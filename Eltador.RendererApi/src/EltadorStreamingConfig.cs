using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Configures a streaming context: how frames are handled, their format and where the output
    /// goes.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct EltadorStreamingConfig
    {
        public EltadorStreamingMode Mode;
        public EltadorStreamingOutputFormat OutputFormat;
        public EltadorStreamingTransport Transport;

        /// <summary>
        /// Host buffer receiving the frames with <see cref="EltadorStreamingTransport.SERVER_CPU_MEMORY"/>.
        /// </summary>
        public IntPtr ServerCPUMemory;
    }
}
