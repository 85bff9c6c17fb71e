/*
 * Collects the faces parsed from an element's bodies; CreateGeometry copies them into a new array,
 * so later additions don't change it.
 */
using Eltador.Cad.ExportedWorld;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public class GeometryBody
    {
        public List<ExportedFace> Faces { get; set; } = new();

        public ExportedGeometry CreateGeometry()
        {
            return new ExportedGeometry
            {
                Faces = Faces.ToArray()
            };
        }
    }
}
