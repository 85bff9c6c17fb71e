/*
 * Toggle command for live updates. Clicking flips AreLiveUpdatesRequested in the shared rendering
 * state and passes the new value to the live viewport, if one exists. The enabled state, checked
 * mark and help text are recomputed from the running, possible, requested and enforced flags
 * whenever one of the first three changes.
 */
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Async;
using Eltador.Cad;
using Eltador.Localization;
using Task = System.Threading.Tasks.Task;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class EnableOrDisableLiveUpdatesCommand : CommandDefinition
{
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly ISynchronizedEventQueue _eventQueue;

    public EnableOrDisableLiveUpdatesCommand(CurrentRenderingStateProvider renderingStateProvider, ISynchronizedEventQueue eventQueue)
    {
        _renderingStateProvider = renderingStateProvider;
        _eventQueue = eventQueue;
        Title = Localization.Commands.LiveUpdates_Title;
        IconName = IconFilename.LiveUpdates.LightModeFilename;
        IsToggleCommand = true;
        // At construction only IsRunning decides the enabled state. AreLiveUpdatesPossible is
        // first taken into account on the next relevant state change.
        IsEnabled = renderingStateProvider.CurrentState.IsRunning;
        IsChecked = renderingStateProvider.CurrentState.AreLiveUpdatesRequested;
        // Must run after IsEnabled and IsChecked are set, because it chooses the text from them.
        UpdateHelptext(_renderingStateProvider.CurrentState);
        renderingStateProvider.CurrentStateChanged += SetAvailability;
    }

    void SetAvailability(object? sender, RenderingStateChangedEventArgs args)
    {
        var isRunningChanged = args.OldState.IsRunning != args.NewState.IsRunning;
        var areLiveUpdatesRequestedChanged = args.OldState.AreLiveUpdatesRequested != args.NewState.AreLiveUpdatesRequested;
        var areLiveUpdatesPossibleChanged = args.OldState.AreLiveUpdatesPossible != args.NewState.AreLiveUpdatesPossible;

        // A change in AreLiveUpdatesPossible also triggers this branch, so the enabled
        // state follows it.
        if ((isRunningChanged || areLiveUpdatesRequestedChanged || areLiveUpdatesPossibleChanged))
        {
            // Enabled only when the renderer is running and live updates are possible. For
            // example, running true and possible false gives a disabled item.
            IsEnabled = args.NewState.IsRunning && args.NewState.AreLiveUpdatesPossible;
            // A disabled item is never shown as checked. Running true, possible false and
            // requested true gives enabled false and checked false.
            IsChecked = IsEnabled && args.NewState.AreLiveUpdatesRequested;
            UpdateHelptext(args.NewState);
            RaiseCommandChanged();
        }
    }

    private void UpdateHelptext(RenderingState state)
    {
        // An enabled item's help text says what a click would do next. A disabled item's help text
        // explains why, depending on whether live updates are enforced.
        if (IsEnabled)
        {
            HelpText = IsChecked ? Localization.Commands.LiveUpdates_Disable_HelpText : Localization.Commands.LiveUpdates_Enable_HelpText;
        }
        else
        {
            HelpText = state.AreLiveUpdatesEnforced ? Localization.Commands.LiveUpdates_On_AssetPlacement : Localization.Commands.LiveUpdates_HelpText;
        }
    }

    /// <inheritdoc />
    public override Task ExecuteAsync()
    {
        var state = _renderingStateProvider.CurrentState;
        // The new state is read back from the provider on the next line, so the viewport receives
        // the value that was just written.
        _renderingStateProvider.CurrentState = state with { AreLiveUpdatesRequested = !state.AreLiveUpdatesRequested };
        // state is the value captured before the write, so it is that state's viewport that gets
        // the new flag. With no viewport, the call is skipped.
        state.LiveViewport?.SetAreLiveUpdatesRequested(_eventQueue, _renderingStateProvider.CurrentState.AreLiveUpdatesRequested);
        return Task.FromResult(0);
    }
}
