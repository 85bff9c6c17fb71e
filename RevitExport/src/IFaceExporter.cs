/*
 * Returns a planar face's normal and writes a named, indexed mesh into a document.
 */
using Autodesk.Revit.DB;
using static RevitExport.ExportContext;

namespace RevitExport
{
    public interface IFaceExporter
    {
        XYZ GetFaceNormal(PlanarFace face);
        void WriteMesh(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.XYZ[] vertices, int[] indices, string name);
    }
}
