/*
 * Receives the state of a live viewport from the host, such as camera, sun, section planes,
 * resolution and world. The types fit together: StartExportAsync yields the IExportProgress that
 * ICadView.ExportWorldAsync takes, and the IFlatWorldHandle that method returns is what
 * SetWorldAsync accepts.
 */
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using GlmSharp;

namespace Eltador.Cad.RenderingSync;

public interface ILiveViewport
{
    /// <summary>
    /// forceUpdate is true by default, so callers pass false to turn it off.
    /// </summary>
    Task InitializeContextAsync(ViewportContext context, ViewContent content, bool forceUpdate = true);

    Task<IExportProgress?> StartExportAsync();

    Task SetWorldAsync(IFlatWorldHandle world);

    Task FinishExportAsync();

    Task SetCameraAsync(Camera camera);

    Task SetCameraSyncStateAsync(bool isActive);

    Task SetSunPositionAsync(SunPosition sunPosition);

    Task SetGlobalSectionPlanesAsync(GlobalSectionPlanes globalSectionPlanes);

    Task SetViewportResolutionAsync(int pixelWidth, int pixelHeight);

    /// <summary>
    /// The ViewportSnapshot it returns is what ICadViews.CreateViewAsync takes to make a view.
    /// </summary>
    Task<ViewportSnapshot> CaptureCurrentViewportAsync();

    Task SetBimTrackIssueTransformationAsync(dmat4 transformation);

    /// <summary>
    /// Whether live updates are requested and whether the CAD application blocks them are set as
    /// two separate flags.
    /// </summary>
    Task SetAreLiveUpdatesRequestedAsync(bool areLiveUpdatesRequested);

    Task SetAreLiveUpdatesBlockedByCadAsync(bool areLiveUpdatesBlockedByCad);
}
