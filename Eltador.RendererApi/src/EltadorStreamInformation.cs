using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// State of a streaming context, as returned by the native side.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct EltadorStreamInformation
    {
        public EltadorStreamingState State;
    }
}
