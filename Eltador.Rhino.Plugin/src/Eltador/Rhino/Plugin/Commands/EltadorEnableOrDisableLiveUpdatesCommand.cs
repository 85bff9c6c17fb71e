/*
 * Toggles whether live updates are requested, stores the new rendering state, passes the flag to
 * the live viewport if there is one, and prints whether updates are now on or off.
 */
namespace Eltador.Rhino.Plugin.Commands;

using Plugin.Rendering;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorEnableOrDisableLiveUpdatesCommand : BaseCommand
{
    private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;

    public EltadorEnableOrDisableLiveUpdatesCommand(CurrentRenderingStateProvider currentRenderingStateProvider)
    {
        _currentRenderingStateProvider = currentRenderingStateProvider;
    }

    public override string EnglishName => nameof(EltadorEnableOrDisableLiveUpdatesCommand);

    protected override Result RunCore(RhinoDoc doc, RunMode mode)
    {
        RenderingState state = _currentRenderingStateProvider.CurrentState;
        RenderingState newState = state with
        {
            AreLiveUpdatesRequested = !state.AreLiveUpdatesRequested
        };
        _currentRenderingStateProvider.CurrentState = newState;

        // With no live viewport, the flag is kept only in the stored state.
        newState.LiveViewport?.SetAreLiveUpdatesRequested(newState.AreLiveUpdatesRequested);
        RhinoApp.WriteLine(newState.AreLiveUpdatesRequested
            ? Localization.Commands.LiveUpdates_SwitchedOn
            : Localization.Commands.LiveUpdates_SwitchedOff);

        return Result.Success;
    }
}
