/*
 * Builds a Revit Plane from a normal vector and an origin point.
 */
#region Namespaces
using Autodesk.Revit.DB;
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface IPlaneFactory
    {
        Plane CreatePlane(XYZ normal, XYZ origin);
    }
}
