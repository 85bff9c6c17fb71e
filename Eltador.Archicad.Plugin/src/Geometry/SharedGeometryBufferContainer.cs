using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Geometry;

/// <summary>
/// Holds the vertex, UV, normal and index buffers of a body as received from the Archicad API.
/// </summary>
public class SharedGeometryBufferContainer
{
    public VertexParams[] VertexBuffer{ get; init; }
    public UvCoordinateParams[] UvBuffer{ get; init; }
    public VectorParams[] NormalBuffer{ get; init; }
    /// <summary>
    /// Polygon edge indices from the host, stored as the index buffer.
    /// </summary>
    public int[] IndexBuffer { get; init; }
}
