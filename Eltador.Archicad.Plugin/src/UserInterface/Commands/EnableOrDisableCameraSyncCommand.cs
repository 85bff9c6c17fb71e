/*
 * Toggle command for camera sync. Clicking flips IsCameraSyncEnabled in the shared rendering
 * state. The checked mark and help text follow that flag through CurrentStateChanged, and the
 * enabled state follows whether a document is active.
 */
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Async;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Localization;
using Task = System.Threading.Tasks.Task;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class EnableOrDisableCameraSyncCommand : CommandDefinition
{
    private readonly CurrentRenderingStateProvider _renderingStateProvider;

    public EnableOrDisableCameraSyncCommand(
        CurrentRenderingStateProvider renderingStateProvider,
        IArchicadDocuments documents)
    {
        _renderingStateProvider = renderingStateProvider;
        Title = Localization.Commands.CameraSync_Title;
        Prompt = string.Format(Localization.Commands.CameraSync_HelpText, Constants.Archicad.BrandName);
        IconName = IconFilename.CameraSync.LightModeFilename;
        IsToggleCommand = true;
        // The starting checked state is read from the current rendering state, so it is already
        // correct before any change event.
        IsChecked = _renderingStateProvider.CurrentState.IsCameraSyncEnabled;
        UpdateHelptext();
        renderingStateProvider.CurrentStateChanged += SetAvailability;
        // The state is only re-evaluated when the active document changes. Until then IsEnabled
        // keeps the base default of true.
        documents.ActiveDocumentChanging += (_, _) => UpdateEnabledState(documents);
    }

    private void SetAvailability(object? sender, RenderingStateChangedEventArgs args)
    {
        // Reacts only when the camera sync flag itself changes. Other state changes raise no UI
        // refresh.
        if (args.OldState.IsCameraSyncEnabled != args.NewState.IsCameraSyncEnabled)
        {
            IsChecked = args.NewState.IsCameraSyncEnabled;
            UpdateHelptext();
            RaiseCommandChanged();
        }
    }

    private void UpdateHelptext()
    {
        // Reads IsChecked, so it must run after IsChecked is set: checked shows the disable text,
        // and unchecked shows the enable text with the brand name.
        HelpText = IsChecked
            ? Localization.Commands.CameraSync_Disable_HelpText
            : string.Format(Localization.Commands.CameraSync_Enable_HelpText, Constants.Archicad.BrandName);
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        var state = _renderingStateProvider.CurrentState;
        // Writes a non-destructive copy with only the flag inverted. IsChecked is not touched
        // here, because it is updated by SetAvailability.
        _renderingStateProvider.CurrentState = state with { IsCameraSyncEnabled = !state.IsCameraSyncEnabled };
        // Work is synchronous, so an already-completed task is returned.
        return Task.FromResult(0);
    }
}
