/*
 * Represents a named view in a CAD document. It reports locked properties, camera, sun position
 * and section planes, takes property changes and exports its world for a live viewport.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Views;

public interface ICadView
{
    ICadDocument Document { get; }

    string Name { get; }

    Task<ViewProperty[]> GetLockedPropertiesAsync();

    /// <summary>
    /// Returns one entry per property with its outcome: succeeded, failed or ignored.
    /// </summary>
    Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties);

    Task<Camera> GetCameraAsync();

    Task<SunPosition> GetSunPositionAsync();

    Task<ViewSectionPlanes> GetViewSectionPlanesAsync();

    Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress);
}
