using JetBrains.Annotations;


namespace Eltador.Sollavex.Plugin
{
    using RenderQueue;

    /// <summary>
    /// Provides a snapshot of the <see cref="AppState"/> with regards to rendering.
    /// </summary>
    [UsedImplicitly]
    public sealed record RenderingState
    {
        /// <summary>Indicates whether a rendering session exists.</summary>
        [UsedImplicitly]
        public bool IsRunning { get; init; }

        /// <summary>Indicates whether the renderer is capturing a rendering so that a new rendering cannot be started.</summary>
        [UsedImplicitly]
        public bool IsCapturing { get; init; }

        /// <summary>Indicates whether the rendered 3D view will synchronize with the current camera.</summary>
        [UsedImplicitly]
        public bool IsCameraSyncEnabled { get; init; }

        /// <summary>Indicates whether Live Updates are disabled outside of VWXEltadorPlugin.</summary>
        [UsedImplicitly]
        public bool AreLiveUpdatesPausedBySollavex { get; init; }

        /// <summary>Indicates whether Live Updates are disabled outside of VWXEltadorPlugin but can possibly be recovered through the "Update" menu item.</summary>
        [UsedImplicitly]
        public bool AreLiveUpdatesPausedBySollavexButRecoverable { get; init; }

        /// <summary>Indicates whether updates are possible to the current rendering session.</summary>
        [UsedImplicitly]
        public bool AreLiveUpdatesPossible { get; init; }

        /// <summary>Indicates whether updates to the current rendering session are enforced when the scene is changed.</summary>
        [UsedImplicitly]
        public bool AreLiveUpdatesRequested { get; init; }

        /// <summary>Indicates whether updates to the current rendering session are enabled.</summary>
        [UsedImplicitly]
        public bool AreLiveUpdatesEnforced { get; init; }

        /// <summary>Provides the <see cref="ISollavexDocument"/> associated with the currently running rendering.</summary>
        [UsedImplicitly]
        public RenderQueue.Models.TessellationQuality TessellationQuality { get; init; }

        [UsedImplicitly]
        public ISollavexDocument? RenderedDocument { get; init; }

        /// <summary>Provides the currently running rendering as <see cref="ISollavexRenderingSession"/>.</summary>
        [UsedImplicitly]
        public ISollavexRenderingSession? Session { get; init; }

        /// <summary>Provides the current <see cref="IRenderQueue"/>.</summary>
        [UsedImplicitly]
        public IRenderQueue? ActiveRenderQueue { get; init; }
    }
}
