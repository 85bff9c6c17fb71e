using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Both buffers stay owned by the caller and must not be freed or reused while the renderer
    /// uses them. This struct carries only handles and sizes.
    /// </summary>
    [Serializable]
    public struct BuildingPerformanceGeometryParams
    {
        /// <summary>
        /// Native handle to a colorable GPU-readable vertex buffer containing the following data:
        /// [some vertex format designed for GPU rasterization]
        /// <see cref="Vertex0ColorIndex"/> must be interpreted as an index into the color table provided in <see cref="IEltadorBuildingPerformanceApi.SetColorTable"/>
        /// </summary>
        /// <remarks>
        /// This uses 64 bit even on 32 bit platforms to be future proof
        /// GPU-memory backing the buffer <b>must not</b> be de-allocated or reused while still in use by this function.
        /// ownership of the buffer is retained by the caller
        /// </remarks>
        public IntPtr VertexBuffer;

        /// <summary>
        /// IntPtr is pointer-sized, so this struct's size differs between 32-bit and 64-bit
        /// processes. The UInt64 size fields do not change.
        /// </summary>
        public UInt64 VertexBufferSize;
        /// <remarks>
        /// Native handle to a colorable GPU-readable vertex buffer containing the following data:
        /// [some vertex format designed for GPU rasterization as per <see cref="VertexBuffer"/>]
        /// <see cref="Vertex0ColorIndex"/> must be interpreted as an index into the color table provided in <see cref="IEltadorBuildingPerformanceApi.SetColorTable"/>
        /// </remarks>
        /// <remarks>
        /// This uses 64 bit even on 32 bit platforms to be future proof
        /// The memory backing the buffer <b>must not</b> pe de-allocated or re-used while still in use by this function.
        /// ownership of the buffer is retained by the caller
        /// </remarks>
        public IntPtr IndexBuffer;

		public UInt64 IndexBufferSize;
    }
}
