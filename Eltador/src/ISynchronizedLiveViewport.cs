/*
 * Pairs an ILiveViewport with an ISynchronizedEventQueue and exposes plain void setters for the
 * camera, sun, section planes, resolution, issue transformation and live-update flags.
 * StartExport, SetWorld and FinishExport bracket the export of a world. FlushAsync is the one
 * awaitable member, giving callers a way to wait on work that is still pending.
 */
using Eltador.Async;
using Eltador.Cad;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

using GlmSharp;

using System.Threading.Tasks;

namespace Eltador
{
    public interface ISynchronizedLiveViewport
    {
        ILiveViewport LiveViewport { get; }
        ISynchronizedEventQueue EventQueue { get; }

        void InitializeContext(
            ViewportContext context,
            ViewContent content,
            bool forceUpdate = true
        );

        ISynchronizedExportProgress StartExport();

        void SetWorld(
            IFlatWorldHandle world
        );

        void FinishExport();

        void SetCamera(Camera camera);

        void SetCameraSyncState(bool isActive);

        void SetSunPosition(SunPosition sunPosition);

        void SetGlobalSectionPlanes(GlobalSectionPlanes globalSectionPlanes);

        void SetViewportResolution(
            int pixelWidth,
            int pixelHeight
        );

        void SetBimTrackIssueTransformation(dmat4 transformation);

        void SetAreLiveUpdatesRequested(bool areLiveUpdatesRequested);

        void SetAreLiveUpdatesBlockedByCad(bool areLiveUpdatesBlockedByCad);

        Task FlushAsync();
    }
}
