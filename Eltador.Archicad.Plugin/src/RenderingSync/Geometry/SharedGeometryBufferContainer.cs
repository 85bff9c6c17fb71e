/*
 * Bundles one body's vertex, UV, normal and index arrays for the body parser; the arrays are held
 * by reference, and the pass fills IndexBuffer with the edges array.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public class SharedGeometryBufferContainer
    {
        public VertexParams[] VertexBuffer { get; init; }
        public UvCoordinateParams[] UvBuffer { get; init; }
        public VectorParams[] NormalBuffer { get; init; }
        public int[] IndexBuffer { get; init; }
    }
}
