/*
 * Toggle command that switches camera sync and keeps its checked state, enabled state and help
 * text in step with a shared observable viewer state. The constructor applies the current state
 * and then listens for changes. Executing the command flips the flag on any live viewport directly
 * and also writes it into the observable state.
 */
using Commands = Eltador.Localization.Commands;
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class CameraSyncCommand : CommandBase
    {
        private readonly EnvironmentService environmentService;
        private readonly IObservableValue viewerState;
        public CameraSyncCommand(EnvironmentService environment, IObservableValue state) : base(CommandNames.EnableCamerasyncId, "", CommandKind.Toggle, false)
        {
            environmentService = environment;
            viewerState = state;
            Title = Commands.CameraSync_Title;
            IconName = Commands.CameraSync_IconName;
            // Fixed help text includes the host application's name, formatted once at
            // construction.
            FixedHelpText = string.Format(Commands.CameraSync_HelpText, environment.ApplicationName);

            // Sets the checked, enabled and help-text values before any change event arrives.
            UpdateState(viewerState.Value);

            viewerState.ValueChanged += (sender, e) =>
            {
                // A viewport that appears after sync was toggled never got a SetCameraSyncEnabled
                // call, so it receives the stored flag when it first shows up.
                if (e.OldState.LiveViewport == null && e.NewState.LiveViewport != null)
                {
                    e.NewState.LiveViewport.SetCameraSyncEnabled(e.NewState.IsCameraSyncEnabled);
                }
                UpdateState(e.NewState);
            };
        }

        private void UpdateState(ViewerState state)
        {
            // The toggle is disabled while a capture is in progress.
            IsEnabled = !state.IsCapturing;
            if (state.IsCameraSyncEnabled)
            {
                HelpText = Commands.CameraSync_Disable_HelpText;
                IsChecked = true;
            }
            else
            {
                HelpText = string.Format(Commands.CameraSync_Enable_HelpText, environmentService.ApplicationName);
                IsChecked = false;
            }
        }

        protected override Task ExecuteAsync()
        {
            // The new value inverts the stored flag rather than the viewport's state, so a toggle
            // with no live viewport still records the choice for later.
            var enabled = !viewerState.Value.IsCameraSyncEnabled;
            Viewport liveViewport = viewerState.Value.LiveViewport;
            if (liveViewport != null)
            {
                liveViewport.SetCameraSyncEnabled(enabled);
            }
            viewerState.Subscribe(state =>
            {
                state.IsCameraSyncEnabled = enabled;
            });
            return Task.FromResult(0);
        }
    }
}
