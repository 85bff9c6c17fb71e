/*
 * Turns polygon data in shared geometry buffers, together with the per-polygon sizes and
 * materials, into exported faces.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Geometry
{
    public interface IArchicadGeometryBodyParser
    {
        List<ExportedFace> ParseToFaces(SharedGeometryBufferContainer buffers, int numPolygons, int[] polygonSizes, int[] polygonMaterials);
    }
}
