using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// A state of the rendering system.
    /// </summary>
    public sealed record RenderingState
    {
        /// <summary>
        /// Backing fields carry the state because the record is immutable; a change is made with a
        /// with-expression, which copies every field into a new instance.
        /// </summary>
        private readonly bool _isRunning;
        private readonly bool _isCapturing;
        private readonly bool _isCameraSyncEnabled;
        private readonly bool _isLiveCameraEnabled;
        private readonly bool _areLiveUpdatesRequested;
        private readonly bool _areLiveUpdatesPossible;
        private readonly bool _areLiveUpdatesEnforced;
        /// <summary>
        /// RenderedView and ReportedView can be different views, and either can be null before
        /// anything has been rendered.
        /// </summary>
        private readonly ICadView? _renderedView;
        private readonly ICadView? _reportedView;
        /// <summary>
        /// LiveViewport is null whenever no live viewport is active, so callers must check it
        /// before use.
        /// </summary>
        private readonly ILiveViewport? _liveViewport;

        /// <summary>
        /// Gets or sets whether the rendering system is running or not.
        /// </summary>
        public bool IsRunning { get => _isRunning; init => _isRunning = value; }

        /// <summary>
        /// Gets or sets whether the rendering system is capturing or not.
        /// </summary>
        public bool IsCapturing { get => _isCapturing; init => _isCapturing = value; }

        /// <summary>
        /// Gets or sets whether the camera sync is enabled or not.
        /// </summary>
        public bool IsCameraSyncEnabled { get => _isCameraSyncEnabled; init => _isCameraSyncEnabled = value; }

        /// <summary>
        /// Gets or sets whether the live camera is enabled or not.
        /// </summary>
        public bool IsLiveCameraEnabled { get => _isLiveCameraEnabled; init => _isLiveCameraEnabled = value; }

        /// <summary>
        /// Gets or sets whether the live updates are requested or not.
        /// </summary>
        public bool AreLiveUpdatesRequested { get => _areLiveUpdatesRequested; init => _areLiveUpdatesRequested = value; }

        /// <summary>
        /// Gets or sets whether the live updates are possible or not.
        /// </summary>
        public bool AreLiveUpdatesPossible { get => _areLiveUpdatesPossible; init => _areLiveUpdatesPossible = value; }

        /// <summary>
        /// Gets or sets whether the live updates are enforced or not.
        /// </summary>
        public bool AreLiveUpdatesEnforced { get => _areLiveUpdatesEnforced; init => _areLiveUpdatesEnforced = value; }

        /// <summary>
        /// Gets whether the live updates are enabled or not.
        /// </summary>
        public bool AreLiveUpdatesEnabled => AreLiveUpdatesEnforced || (AreLiveUpdatesPossible && AreLiveUpdatesRequested);

        /// <summary>
        /// Gets or sets the view being rendered.
        /// </summary>
        public ICadView? RenderedView { get => _renderedView; init => _renderedView = value; }

        /// <summary>
        /// Gets or sets the view which is reported for position updates, etc.
        /// </summary>
        public ICadView? ReportedView { get => _reportedView; init => _reportedView = value; }

        /// <summary>
        /// Gets or sets the active live viewport.
        /// </summary>
        public ILiveViewport? LiveViewport { get => _liveViewport; init => _liveViewport = value; }
    }
}
