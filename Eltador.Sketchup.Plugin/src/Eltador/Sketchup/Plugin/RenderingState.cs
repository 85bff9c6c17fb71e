using Eltador.Cad.Documents;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// A snapshot of the rendering as the toolbar and the session see it. A sealed record, so value
    /// equality decides whether <see cref="CurrentRenderingStateProvider"/> raises a change event.
    /// </summary>
    public sealed record RenderingState
    {
        public bool IsRunning { get; init; }
        public bool IsCapturing { get; init; }
        public bool IsCameraSyncEnabled { get; init; }
        public bool AreLiveUpdatesRequested { get; init; }
        public bool AreLiveUpdatesPossible { get; init; }
        public bool AreLiveUpdatesEnforced { get; init; }

        /// <summary>
        /// Enforcement overrides everything; otherwise live updates must be both requested and possible.
        /// </summary>
        public bool AreLiveUpdatesEnabled => AreLiveUpdatesEnforced || (AreLiveUpdatesPossible && AreLiveUpdatesRequested);

        public ICadDocument? RenderedDocument { get; init; }
        public ISynchronizedLiveViewport? LiveViewport { get; init; }
        public SketchupRenderingSession? Session { get; init; }
    }
}
