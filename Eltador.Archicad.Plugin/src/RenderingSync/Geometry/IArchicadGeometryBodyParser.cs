/*
 * Turns polygon data in shared geometry buffers into exported faces, using per-polygon sizes and
 * material indexes.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry;

public interface IArchicadGeometryBodyParser
{
    List<ExportedFace> ParseToFaces(SharedGeometryBufferContainer buffers, int numPolygons, int[] polygonSizes,
        int[] polygonMaterials);
}
