using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// A scene (a stored view of the renderer): its camera and its sun.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct SceneParams
    {
        public EltadorAPI.CameraParams Camera;

        public SceneTimeParams Time;
    }
}
