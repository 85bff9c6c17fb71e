/*
 * Immutable snapshot of the rendering-sync status, covering camera and live-update flags, capture
 * state, the views and the viewport, which callers replace with a copy made by a `with` expression
 * instead of changing it in place.
 */
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public sealed record RenderingState
    {
        public bool IsRunning { get; init; }

        public CaptureState CaptureState { get; init; }

        public bool IsCameraSyncEnabled { get; init; }

        public bool IsLiveCameraEnabled { get; init; }

        public bool AreLiveUpdatesRequested { get; init; }

        public bool AreLiveUpdatesPossible { get; init; }

        public bool AreLiveUpdatesEnforced { get; init; }

        /// <summary>
        /// Enforcement wins on its own; otherwise both flags must hold. For example, Possible=false
        /// and Requested=true gives false, while Enforced=true gives true whatever the other two
        /// are.
        /// </summary>
        public bool AreLiveUpdatesEnabled =>
            AreLiveUpdatesEnforced || (AreLiveUpdatesPossible && AreLiveUpdatesRequested);

        public bool AreGraphicsOverridesEnabled { get; init; }

        public ICadView RenderedView { get; init; }

        public ICadView ReportedView { get; init; }

        public ILiveViewport LiveViewport { get; init; }
    }
}
