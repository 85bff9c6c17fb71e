using Eltador.RendererApi;

namespace Eltador.Screenshot
{

    /// <summary>
    /// Keeps the capture safe frame in the state last applied. The state is applied again after the
    /// Eltador process restarts.
    /// </summary>
    public class SafeFrameManager : ObservableObject, ISafeFrameManager
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the last state the capture API accepted, not the last one requested.
        /// </summary>
        private bool _isSafeFrameActive;

        public bool IsSafeFrameActive
        {
            get => _isSafeFrameActive;
            private set => SetProperty(ref _isSafeFrameActive, value);
        }

        public SafeFrameManager(IEltadorInstance eltadorInstance, ILogger logger)
        {
            _eltadorInstance = eltadorInstance;
            // Needed so a frame that was shown can be shown again once a restarted process comes
            // up.
            _eltadorInstance.EltadorStarted += OnEltadorStarted;
            _logger = logger;
        }

        /// <summary>
        /// When the Eltador.exe process has restarted safe frame would be lost, but the last state might be active
        /// in which case we would want to set it active again after the process has restarted. 
        /// </summary>
        private void OnEltadorStarted(object sender, System.EventArgs e)
        {
            if (IsSafeFrameActive)
            {
                ShowSafeFrame();
            }
        }

        public void ShowSafeFrame()
        {
            SetSafeFrameActive(true);
        }

        public void HideSafeFrame()
        {
            SetSafeFrameActive(false);
        }

        private void SetSafeFrameActive(bool isSafeFrameActive)
        {
            using (var scope = _eltadorInstance.BeginApiScope())
            {
                // If no capture API is available, nothing is changed or logged, and
                // IsSafeFrameActive keeps its old value.
                if (!scope.TryGetCaptureApi(out var captureApi))
                {
                    return;
                }

                // Any result other than Success is logged and leaves the stored state unchanged.
                if (captureApi.ShowCaptureSafeFrame(isSafeFrameActive) != EltadorResult.SUCCESS)
                {
                    _logger.LogError(isSafeFrameActive ? "Showing safe frame failed" : "Hiding safe frame failed");
                    return;
                }

                // Updated only after a successful call, so a restart reapplies only a state that
                // had actually taken effect.
                IsSafeFrameActive = isSafeFrameActive;
            }
        }
    }
}
