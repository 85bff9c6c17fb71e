namespace Eltador.RendererApi
{
    /// <summary>
    /// Materials and index range of one index collector of a placeholder's geometry.
    /// </summary>
    public struct CollectIndices
    {
        public int FrontFaceMaterialID;
        public int BackFaceMaterialID;
        public int StartIndex;
        public int NumIndices;
    }
}
