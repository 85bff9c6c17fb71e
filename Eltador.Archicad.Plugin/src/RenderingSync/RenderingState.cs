/*
 * Immutable snapshot of the rendering flags, viewport and session. Because it compares by value, a
 * changed copy counts as a state change.
 */
using Eltador.Cad.RenderingSync;

namespace Eltador.Archicad.Plugin.RenderingSync
{
    public sealed record RenderingState
    {
        public bool IsRunning { get; init; }
        public bool IsCameraSyncEnabled { get; init; }

        public bool AreLiveUpdatesRequested { get; init; }

        public bool AreLiveUpdatesPossible { get; init; }

        public bool AreLiveUpdatesEnforced { get; init; }

        /// <summary>
        /// Enforcement overrides everything; otherwise live updates must be both possible and
        /// requested.
        /// </summary>
        public bool AreLiveUpdatesEnabled => AreLiveUpdatesEnforced || (AreLiveUpdatesPossible && AreLiveUpdatesRequested);

        public ILiveViewport LiveViewport { get; init; }
        public ArchicadRenderingSession Session { get; init; }
    }
}
