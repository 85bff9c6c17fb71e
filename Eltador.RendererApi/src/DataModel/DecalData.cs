using GlmSharp;

namespace Eltador.RendererApi.DataModel
{
    /// <summary>
    /// Used to push Eltador decal information into the asset distribution.
    /// Helps to manage the custom texturing.
    /// </summary>
    public class DecalData
    {
        /// <summary>
        /// Describes an index range, NumIndices long starting at IndexStart, together with its
        /// material and the texture coordinates at the four corners.
        /// </summary>
        public int IndexStart;
        public int NumIndices;
        public int MaterialId;
        public vec2 TopLeftUv;
        public vec2 TopRightUv;
        public vec2 BottomLeftUv;
        public vec2 BottomRightUv;
    }
}
