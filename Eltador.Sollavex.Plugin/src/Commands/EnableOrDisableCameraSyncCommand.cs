/*
 * Checkbox command that toggles camera sync in the shared rendering state. The provider's state
 * drives the box: SetAvailability runs once in the constructor and again on each
 * CurrentStateChanged, setting IsEnabled, IsChecked and HelpText from that state. A click only
 * flips IsCameraSyncEnabled on the CAD thread, and the box then follows through the change event.
 */
using Eltador.Cad;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class EnableOrDisableCameraSyncCommand : BaseCommand
    {
        private readonly ICadEnvironment _environment;

        private readonly ICurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly ICadDispatcher _cadDispatcher;

        public EnableOrDisableCameraSyncCommand(ICadEnvironment environment, ICurrentRenderingStateProvider currentRenderingStateProvider, ICadDispatcher cadDispatcher)
            : base(SollavexToolIds.EnableOrDisableCameraSyncCommandId, "Eltador_EnableCamerasync", CommandType.Checkbox)
        {
            _environment = environment;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _cadDispatcher = cadDispatcher;

            Title = Localization.Commands.CameraSync_Title;
            IconName = "synch_camera.png";
            FixedHelpText = string.Format(Localization.Commands.CameraSync_HelpText, environment.HostBrandName);

            // The initial state is applied before subscribing, so the box is correct even if no
            // change ever fires.
            SetAvailability(_currentRenderingStateProvider.CurrentState);
            _currentRenderingStateProvider.CurrentStateChanged += OnRenderingStateChanged;
        }

        private void OnRenderingStateChanged(object sender, RenderingStateChangedEventArgs e)
        {
            SetAvailability(e.NewState);
        }

        private void SetAvailability(RenderingState renderingState)
        {
            // Disabled while a capture is running.
            IsEnabled = !renderingState.IsCapturing;

            // HelpText names the action a click would take: disable when sync is on, enable when
            // it is off.
            if (renderingState.IsCameraSyncEnabled)
            {
                HelpText = Localization.Commands.CameraSync_Disable_HelpText;
                IsChecked = true;
            }
            else
            {
                HelpText = string.Format(Localization.Commands.CameraSync_Enable_HelpText, _environment.HostBrandName);
                IsChecked = false;
            }
        }

        protected override async Task ExecuteAsync()
        {
            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                var isCameraSyncEnabled = !_currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled;
                // The with expression copies the state with only IsCameraSyncEnabled changed, and
                // assigning that copy is what reaches the provider.
                _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { IsCameraSyncEnabled = isCameraSyncEnabled };
            });
        }
    }
}
