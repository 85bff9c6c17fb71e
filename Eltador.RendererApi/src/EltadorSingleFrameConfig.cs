using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// The camera frame that a synchronous streaming context renders next.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct EltadorSingleFrameConfig
    {
        public EltadorAPI.CameraParams Camera;
    }
}
