/*
 * Collects the faces of a body, and CreateGeometry copies the list into an array for the exported
 * geometry.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Geometry;

public class GeometryBody
{
    public List<ExportedFace> Faces { get; set; } = new();

    public ExportedGeometry CreateGeometry()
    {
        ExportedGeometry geometry = new ExportedGeometry
        {
            Faces = Faces.ToArray()
        };
        return geometry;
    }
}
