/*
 * Reads a project location's position at a given point and its site location, for use through
 * ExportContext.ProjectLocations.
 */
#region Namespaces
using Autodesk.Revit.DB;
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface IProjectLocationExporter
    {
        ProjectPosition GetProjectPosition(ProjectLocation location, XYZ point);
        SiteLocation GetSiteLocation(ProjectLocation location);
    }
}
