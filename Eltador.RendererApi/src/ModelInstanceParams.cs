using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Placement of one instance of a model in the world.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct ModelInstanceParams
    {
        public mat4 Transformation;

        public static ModelInstanceParams FromMatrix(mat4 transformation)
        {
            return new ModelInstanceParams { Transformation = transformation };
        }
    }
}
