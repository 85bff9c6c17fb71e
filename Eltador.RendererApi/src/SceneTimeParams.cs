using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Sun of a scene: a date at the project location, an explicit sun vector, or undefined when the
    /// scene keeps the current sun.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct SceneTimeParams
    {
        public EltadorAPI.SunMode SunMode;

        public int Year;
        public int Month;
        public int Day;
        public float Hour;

        public float SunX;
        public float SunY;
        public float SunZ;
    }
}
