/*
 * Keeps CanCreateView current and creates host views from a viewport snapshot. The constructor
 * hooks one handler to both the camera projection state and the renderer's active document
 * observer; each change asks the views service again whether a view can be made for the current
 * document and projection, and publishes the answer through SetProperty. CreateViewAsync takes the
 * snapshot from CaptureCurrentViewport, which returns null here and may be overridden, or builds
 * one from the given camera and date.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Gui.WindowManagement;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;

namespace Eltador.Gui.ViewManagement
{
    /// <summary>
    /// Creates native views in the CAD from the renderer's camera. Whether a view can be created is
    /// asked of the CAD again whenever the renderer's document or projection changes.
    /// </summary>
    public abstract class ProxyNativeViewManagerBase : ObservableObject, INativeViewCreator, INativeViewEditor
    {
        private readonly ICadViews _views;
        private readonly MainWindowManager _mainWindowManager;
        private readonly IEltadorCameraProjectionState _cameraProjectionState;
        private readonly ICadEnvironment _environment;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly ILogger _logger;
        /// <summary>
        /// Stays false until the first change notification arrives, because the constructor does
        /// not run a check itself.
        /// </summary>
        private bool _canCreateView;

        protected ProxyNativeViewManagerBase(ICadViews views, MainWindowManager mainWindowManager,
            IEltadorCameraProjectionState cameraProjectionState, ICadEnvironment environment,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver, ICadDocuments documents, ILogger logger)
        {
            _views = views;
            _mainWindowManager = mainWindowManager;
            _cameraProjectionState = cameraProjectionState;
            _environment = environment;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _logger = logger;
            // The handler ignores the event arguments, so a change to any property of either
            // source starts a fresh check.
            _cameraProjectionState.PropertyChanged += OnCreationContextChanged;
            _rendererActiveDocumentObserver.PropertyChanged += OnCreationContextChanged;
        }

        public bool CadSupportsApiViewCreation => true;

        public bool CanCreateView
        {
            get => _canCreateView;
            private set => SetProperty(ref _canCreateView, value);
        }

        public Task<ViewNameValidationResult> ValidateViewNameAsync(string name) => _views.ValidateViewNameAsync(name);

        /// <summary>
        /// The captured viewport is used where there is one; otherwise the given camera and date
        /// make the view of the renderer's document. The host window is disabled meanwhile.
        /// </summary>
        public async Task CreateViewAsync(string viewName, EltadorAPI.CameraParams camera, EltadorAPI.TimeData date)
        {
            // The fallback snapshot takes the renderer's active document as it is at this moment,
            // which may be null.
            var snapshot = CaptureCurrentViewport() ?? new ViewportSnapshot
            {
                Document = _rendererActiveDocumentObserver.Source,
                Camera = CameraConverter.FromCameraParams(camera),
                SunPosition = SunPositionConverter.FromTimeData(date),
            };

            // The using block disposes the scope even when view creation throws, so the host
            // window is enabled again either way.
            using (_mainWindowManager.BeginDisableScope("View creation in " + _environment.HostCad))
            {
                await _views.CreateViewAsync(snapshot, viewName);
            }
        }

        /// <summary>
        /// Without a live viewport there is nothing to capture: null.
        /// </summary>
        public virtual ViewportSnapshot CaptureCurrentViewport() => null;

        /// <summary>
        /// As an async void event handler, its exceptions cannot reach the raiser of the event, so
        /// they are caught and logged here.
        /// </summary>
        private async void OnCreationContextChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var document = _rendererActiveDocumentObserver.Source;
                // With no document, the && skips the asynchronous call and CanCreateView becomes
                // false.
                CanCreateView = document != null && await _views.CanCreateViewAsync(document, GetProjectionState());
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        private ProjectionState GetProjectionState()
        {
            // Orthographic is checked first, so it wins when both flags are set; with neither flag
            // set the result is Perspective.
            if (_cameraProjectionState.IsInOrthographicMode)
            {
                return ProjectionState.Orthographic;
            }

            return _cameraProjectionState.IsInTwoPointMode ? ProjectionState.TwoPoint : ProjectionState.Perspective;
        }
    }
}
