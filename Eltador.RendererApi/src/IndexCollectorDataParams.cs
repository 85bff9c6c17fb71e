using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Native form of one index collector in the material index buffer of
    /// <see cref="ModelGeometryParams"/>: its materials and its range in the index buffer.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct IndexCollectorDataParams
    {
        public int MaterialId;
        public int BacksideMaterialId;
        public int FirstIndex;
        public int IndexCount;
    }
}
